// Replacement for CodeStage Anti-Cheat Toolkit (outside code, not served): does the real work.
using System;
using System.Globalization;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    // Holds a plain int (no obfuscation); arithmetic and comparisons go through the int conversions.
    [Serializable]
    public struct ObscuredInt
    {
        private int value;

        private ObscuredInt(int value)
        {
            this.value = value;
        }

        public static implicit operator ObscuredInt(int value)
        {
            return new ObscuredInt(value);
        }

        public static implicit operator int(ObscuredInt obscured)
        {
            return obscured.value;
        }

        public static ObscuredInt operator ++(ObscuredInt obscured)
        {
            return new ObscuredInt(obscured.value + 1);
        }

        public static ObscuredInt operator --(ObscuredInt obscured)
        {
            return new ObscuredInt(obscured.value - 1);
        }

        public override string ToString()
        {
            return value.ToString(CultureInfo.CurrentCulture);
        }
    }
}
