// The daily event panel layout with one picture.
using UnityEngine;

namespace DailyEventLayouts
{
    public class DefaultLayout : MonoBehaviour
    {
        public UITexture bodyTexture;

        public void ResetValues()
        {
            if (bodyTexture != null)
            {
                bodyTexture.mainTexture = null;
            }
        }
    }
}
