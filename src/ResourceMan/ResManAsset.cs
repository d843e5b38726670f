// The maker's ResourceMan asset description: where the asset paths of a field are found (folder, extension, themes).
namespace ResourceMan
{
    public class ResManAsset
    {
        public readonly string folder;
        public readonly string extension;
        public readonly string[] includeThemes;
        public readonly string[] excludeThemes;

        public ResManAsset(string pFolder, string pExtension, string[] pIncludeThemes = null, string[] pExcludeThemes = null)
        {
            folder = pFolder;
            extension = pExtension;
            includeThemes = pIncludeThemes;
            excludeThemes = pExcludeThemes;
        }
    }
}
