/*
 * Adds a second fog layer to the curved-world global controller and pushes its color, density,
 * start and end to global shader properties once, at Start. After changing these fields at
 * runtime, call UpdateVars again, because nothing else refreshes the shader values.
 */
using UnityEngine;
using VacuumShaders.CurvedWorld;

public class MiderelCurvedWorldController : CurvedWorld_GlobalController
{
    [HideInInspector]
    public Color _Fog_2_Color_GLOBAL;

    [HideInInspector]
    public float _Fog_2_Density_GLOBAL;

    [HideInInspector]
    public float _Fog_2_Start_GLOBAL;

    [HideInInspector]
    public float _Fog_2_End_GLOBAL;

    // Use this for initialization
    void Start()
    {
        UpdateVars();
    }

    public void UpdateVars()
    {
        Shader.SetGlobalColor("HCW_FOG2_COLOR", _Fog_2_Color_GLOBAL);
        Shader.SetGlobalFloat("HCW_FOG2_DENSITY", _Fog_2_Density_GLOBAL);
        Shader.SetGlobalFloat("HCW_FOG2_START", _Fog_2_Start_GLOBAL);
        Shader.SetGlobalFloat("HCW_FOG2_END", _Fog_2_End_GLOBAL);
    }
}
