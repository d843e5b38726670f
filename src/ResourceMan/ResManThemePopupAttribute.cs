// The maker's ResourceMan field marker: the string field holds theme names, picked from the loaded themes (or from the theme enum's names).
using UnityEngine;

namespace ResourceMan
{
    public class ResManThemePopupAttribute : PropertyAttribute
    {
        public readonly bool generateByEnumName;

        public ResManThemePopupAttribute(bool generateByEnumName)
        {
            this.generateByEnumName = generateByEnumName;
        }
    }
}
