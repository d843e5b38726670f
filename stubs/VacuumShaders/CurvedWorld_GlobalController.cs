// Stand-in for VacuumShaders.CurvedWorld.CurvedWorld_GlobalController (Curved World): holds the bend and fog values that its shaders would read; nothing renders.
using UnityEngine;

namespace VacuumShaders.CurvedWorld
{
    public class CurvedWorld_GlobalController : MonoBehaviour
    {
        public bool bIsDisabled;
        public float _V_CW_X_Bend_Size_GLOBAL;
        public float _V_CW_Y_Bend_Size_GLOBAL;
        public bool enableFog;
        public Color _V_CW_Fog_Color_GLOBAL;
        public float _V_CW_Fog_Density_GLOBAL;
        public float _V_CW_Fog_Start_GLOBAL;
        public float _V_CW_Fog_End_GLOBAL;
    }
}
