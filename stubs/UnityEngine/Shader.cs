// Stand-in for UnityEngine.Shader (Unity engine): holds the global shader properties set on it; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, object> s_Globals = new Dictionary<string, object>();

        public static void SetGlobalColor(string name, Color value)
        {
            s_Globals[name] = value;
        }

        public static void SetGlobalFloat(string name, float value)
        {
            s_Globals[name] = value;
        }

        // There are no shaders to prepare.
        public static void WarmupAllShaders()
        {
        }
    }
}
