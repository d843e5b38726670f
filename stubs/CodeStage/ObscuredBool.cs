// Replacement for CodeStage Anti-Cheat Toolkit (outside code, not served): does the real work.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    // Holds a plain bool (no obfuscation); logic goes through the bool conversions.
    [Serializable]
    public struct ObscuredBool
    {
        private bool value;

        private ObscuredBool(bool value)
        {
            this.value = value;
        }

        public static implicit operator ObscuredBool(bool value)
        {
            return new ObscuredBool(value);
        }

        public static implicit operator bool(ObscuredBool obscured)
        {
            return obscured.value;
        }

        public override string ToString()
        {
            return value.ToString();
        }
    }
}
