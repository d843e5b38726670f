/*
 * Lazily created singleton that builds paths to pre-cached text files, grouped by client build
 * type, and loads them through Resources. Overloads without a build type use
 * Network.NetworkInitialiser.ClientBuildType.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using FullInspector;
using EvneDor;
using DG.Tweening;

public class CacheManager {

    private static CacheManager _Instance;
    public static CacheManager Instance
    {
        get
        {
            if (_Instance == null)
            {
                _Instance = new CacheManager();
            }

            return _Instance;
        }
    }

    public string[] clientBuildTypes = new string[] {
        "Unity5",
        "china"
    };

    public TextAsset LoadCachedFile(string fileName)
    {
        // A missing asset gives null; an asset that is not a TextAsset makes the cast throw.
        return (TextAsset)Resources.Load(GetFileResourcePath(Network.NetworkInitialiser.ClientBuildType, fileName));
    }

    public TextAsset LoadCachedFile(string clientBuildType, string fileName)
    {
        return (TextAsset)Resources.Load(GetFileResourcePath(clientBuildType, fileName));
    }

    public string GetFileResourcePath(string fileName)
    {
        return GetFileResourcePath(Network.NetworkInitialiser.ClientBuildType, fileName);
    }

    public string GetFileResourcePath(string clientBuildType, string fileName)
    {
        // Path relative to a Resources folder, e.g. build type china and file shop give
        // PreCache/china/shop.
        return "PreCache/" + clientBuildType + "/" + fileName;
    }

    public string GetFileDataPath(string fileName)
    {
        return GetFileDataPath(Network.NetworkInitialiser.ClientBuildType, fileName);
    }

    public string GetFileDataPath(string clientBuildType, string fileName)
    {
        // Absolute path under the project's data folder; the part below Resources matches
        // GetFileResourcePath, so both point at the same asset.
        return Application.dataPath + "/PreCached/Resources/PreCache/" + clientBuildType + "/" + fileName;
    }
}
