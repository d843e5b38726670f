// The maker's ResourceMan field marker: the string field holds an asset path of ResMan, in this folder with this extension.
using UnityEngine;

namespace ResourceMan
{
    public class ResManAssetAttribute : PropertyAttribute
    {
        public string folder;
        public string ext;

        public ResManAssetAttribute(string folder = null, string extension = null)
        {
            this.folder = folder;
            ext = extension;
        }
    }
}
