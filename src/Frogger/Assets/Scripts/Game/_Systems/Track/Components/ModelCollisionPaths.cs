using UnityEngine;
using ResourceMan;
#if UNITY_EDITOR
using UnityEditor;
#endif

[System.Serializable]
public class ModelCollisionPaths
{
	public string model;
	public string collision;
}

public class ModelCollisionPathsAttrib : PropertyAttribute
{
	public ResManAsset modelAttrib {
		get;
		private set;
	}
	public ResManAsset collisionAttrib {
		get;
		private set;
	}
	public bool keepCollisionInSync {
		get;
		private set;
	}

	public ModelCollisionPathsAttrib(bool keepCollisionInSync = true, string prefix = null, string modelSuffix=".model.prefab", string collisionSuffix=".collision.prefab", string[] includeThemes = null, string[] excludeThemes = null)
	{
		this.keepCollisionInSync = keepCollisionInSync;
		modelAttrib = new ResManAsset (prefix,modelSuffix,includeThemes,excludeThemes);
		collisionAttrib = new ResManAsset (prefix,collisionSuffix,includeThemes,excludeThemes);
	}
}
