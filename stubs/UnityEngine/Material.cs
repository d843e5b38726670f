// Stand-in for UnityEngine.Material (Unity engine): holds its colour, main texture and the properties set on it; it is not drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;
        public Vector2 mainTextureOffset;
        public Vector2 mainTextureScale = Vector2.one;
        // Replaced, never changed in place, so a copy made by Instantiate stays apart.
        private Dictionary<string, object> m_Properties = new Dictionary<string, object>();

        private void Set(string pName, object pValue)
        {
            m_Properties = new Dictionary<string, object>(m_Properties) { [pName] = pValue };
        }

        public void SetColor(string name, Color value)
        {
            if (name == "_Color")
            {
                color = value;
                return;
            }
            Set(name, value);
        }

        public void SetFloat(string name, float value)
        {
            Set(name, value);
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            if (name == "_MainTex")
            {
                mainTextureOffset = value;
                return;
            }
            Set(name + "_ST", value);
        }
    }
}
