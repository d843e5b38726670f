// The maker's ResourceMan theme context: the themes searched for an asset, the last one first.
using System;

namespace ResourceMan
{
    [Serializable]
    public class Context
    {
        public string[] themes = new string[0];

        public int count
        {
            get { return themes == null ? 0 : themes.Length; }
        }

        public string this[int pIndex]
        {
            get { return themes[pIndex]; }
        }

        // Two contexts that search the same themes in the same order are one context.
        public override bool Equals(object pOther)
        {
            Context lOther = pOther as Context;
            if (lOther == null || lOther.count != count)
            {
                return false;
            }
            for (int i = 0; i < count; i++)
            {
                if (themes[i] != lOther.themes[i])
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public override string ToString()
        {
            return themes == null ? "" : string.Join(", ", themes);
        }
    }
}
