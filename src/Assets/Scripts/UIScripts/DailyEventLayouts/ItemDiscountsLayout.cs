// The daily event panel layout with a row of items.
using UnityEngine;

namespace DailyEventLayouts
{
    public class ItemDiscountsLayout : MonoBehaviour
    {
        public UITexture[] layoutTextures;
        public UISprite[] layoutSprites;

        public void ResetValues()
        {
            for (int i = 0; i < layoutTextures.Length; i++)
            {
                layoutTextures[i].mainTexture = null;
            }
        }
    }
}
