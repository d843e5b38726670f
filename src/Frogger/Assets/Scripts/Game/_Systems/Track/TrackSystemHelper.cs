/*
 * Static helpers for track asset paths, prefab validation and cutscene clones. The path helpers
 * swap a model suffix for a collision one, mirror left and right tokens in a file name, and read
 * or rewrite a one-digit variation number set between dots. The validators run every IValidatable
 * they find, on a copy or on the objects themselves. They gather every exception instead of
 * stopping and log each failure plus a summary.
 */
using ResourceMan;
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;
using VacuumShaders.CurvedWorld;

using Object = UnityEngine.Object;

public class TrackSystemHelper
{
	/// <summary>
	/// Example: "Props/Car.2.model.prefab" loses ".model.prefab", then the trailing ".2", giving
	/// "Props/Car.collision.prefab". A path without the model extension keeps its ending before the
	/// collision extension is added. Expects at least two characters before the stripped extension.
	/// </summary>
	public static String ConvertModelToCollisionPath(String modelPath)
	{
		if (modelPath == null) return null;

		int end = modelPath.Length;
		if (modelPath.EndsWith(kModelPrefabExtension)) end -= kModelPrefabExtension.Length;
		if (char.IsNumber(modelPath[end-1]) && modelPath[end-2] == '.') end-=2;

		return modelPath.Substring(0,end) + kCollisionPrefabExtension;
	}

	public const float kTypicalLaneWidth = 3.0f;
	public const int kMaxLanes = 5;
	public const float kTypicalTrackWidth = kTypicalLaneWidth * kMaxLanes;

	public static void DrawHandle(Matrix4x4 mat, bool isSelected, Vector3 offset, string label)
	{
	}

	/// <summary>
	/// Splits after the last '/' and keeps the slash on the directory: "a/b/c.prefab" gives "a/b/"
	/// and "c.prefab". With no slash, the directory is empty and the file is the whole path.
	/// </summary>
	public static void SplitFileDirectory(String pPath, out String pDirectory, out String pFile)
	{
		int dirIndex = pPath.LastIndexOf('/');
		if (dirIndex != -1)
		{
			pDirectory = pPath.Substring(0,dirIndex+1);
			pFile = pPath.Substring(dirIndex+1);
		}
		else
		{
			pDirectory = "";
			pFile = pPath;
		}
	}

	/// <summary>
	/// True when the even-index tokens of kMirrorMap get no longer further down the array, as with
	/// the current lengths 4, 4, 4, 1.
	/// </summary>
	private static bool IsMirrorMapOrdered()
	{
		for (int i = 2; i < TrackSystemHelper.kMirrorMap.Length; i+= 2)
		{
			if (TrackSystemHelper.kMirrorMap[i].Length > TrackSystemHelper.kMirrorMap[i-2].Length) return false;
		}
		return true;
	}

	/// <summary>
	/// Rebuilds the file name left to right, replacing each mirror token with its partner and
	/// copying other characters; the directory stays as it is. A token counts only when no letter
	/// touches it on either side, and the first qualifying entry in kMirrorMap order wins. Example:
	/// "Wall_L.model.prefab" becomes "Wall_R.model.prefab", while "Leftover" is unchanged because a
	/// letter follows "Left" and "L". Null or empty input returns false, unchanged.
	/// </summary>
	public static bool TryMirrorAssetPath(String pOriginalPath, out String pMirroredPath)
	{
		if (string.IsNullOrEmpty(pOriginalPath))
		{
			pMirroredPath = pOriginalPath;
			return false;
		}

		String pPathDir;
		String pPathFile;
		SplitFileDirectory(pOriginalPath,out pPathDir,out pPathFile);

		StringBuilder flippedPathFile = new StringBuilder();

		int pathFileStrPos = 0;
		while (pathFileStrPos < pPathFile.Length)
		{
			int mapIndex = -1;
			for (int i = 0; i < TrackSystemHelper.kMirrorMap.Length; i++)
			{
				int offset = 0;
				for (int j = 0; j < TrackSystemHelper.kMirrorMap[i].Length && pathFileStrPos+offset < pPathFile.Length; ++offset, ++j)
				{
					if (pPathFile[pathFileStrPos+offset] != TrackSystemHelper.kMirrorMap[i][offset]) break;
				}

				if (offset == TrackSystemHelper.kMirrorMap[i].Length)
				{
					if (pathFileStrPos-1 >= 0 && char.IsLetter(pPathFile[pathFileStrPos-1]))
					{
						continue;
					}

					if (pathFileStrPos+offset < pPathFile.Length && char.IsLetter(pPathFile[pathFileStrPos+offset]))
					{
						continue;
					}

					mapIndex = i;
					break;
				}
			}


			if (mapIndex != -1)
			{
				int mappedIndex;
				// Tokens are stored in pairs, so an even index maps to the next entry and an odd
				// one to the previous, and the swap works both ways.
				if (mapIndex%2 == 0) mappedIndex = mapIndex+1;
				else mappedIndex = mapIndex-1;

				flippedPathFile.Append(TrackSystemHelper.kMirrorMap[mappedIndex]);
				pathFileStrPos += TrackSystemHelper.kMirrorMap[mapIndex].Length;
			}
			else
			{
				flippedPathFile.Append(pPathFile[pathFileStrPos]);
				pathFileStrPos++;
			}
		}

		pMirroredPath = pPathDir + flippedPathFile.ToString();
		return true;
	}

	/// <summary>
	/// Reads the digit just before ".prefab" when a dot precedes it: "Tree.3.prefab" gives 3.
	/// Anything else, including a non-digit there or the ".N.model.prefab" form, gives -1.
	/// </summary>
	public static int GetModelPathVariation(string pResManPath)
	{
		if (pResManPath == null) return -1;

		int suffixExtensionLength = kPrefabExtension.Length;
		int end = pResManPath.Length - suffixExtensionLength - 1;
		if (end-1 >= 0 && pResManPath[end-1] == '.')
		{
			int variation = (short)pResManPath[end] - (short)'0';

			if (variation < 0) return -1;
			if (variation > TrackSystemHelper.kMaxModelVariations-1) return -1;

			return variation;
		}
		else return -1;
	}

	public static int GetAssetPathVariation(string pModelPath)
	{
		int variationPos = GetAssetPathVariationPos(pModelPath);
		if (variationPos == -1) return -1;

		return (int)(pModelPath[variationPos] - '0');
	}

	/// <summary>
	/// Scans backwards for the rightmost ".digit." run and returns the digit's index, so
	/// "Car.2.model.prefab" gives 4. Gives -1 for null or when no such run exists.
	/// </summary>
	public static int GetAssetPathVariationPos(string pModelPath)
	{
		if (pModelPath == null) return -1;

		int end = pModelPath.Length;
		while ((end -= 1) >= 3) // 3 to at least enough to move index past the extension
		{
			if(pModelPath[end] == '.' && char.IsNumber(pModelPath[end-1]) && pModelPath[end-2] == '.')
			{
				return end-1;
			}
		}

		return -1;
	}

	/// <summary>
	/// Overwrites the single digit with pVariation's text, so "Car.2.model.prefab" with 7 becomes
	/// "Car.7.model.prefab". Values outside 0 to 9 insert more than one character and are not found
	/// again as a variation. Returns false, with the path unchanged, when the path has no
	/// variation.
	/// </summary>
	public static bool SetAssetPathVariation(String pSrcResManPath, int pVariation, out String pDestResManPath)
	{
		int variationPos = GetAssetPathVariationPos(pSrcResManPath);
		if (variationPos == -1)
		{
			pDestResManPath = pSrcResManPath;
			return false;
		}

		pDestResManPath = pSrcResManPath.Substring(0,variationPos) + pVariation.ToString() + pSrcResManPath.Substring(variationPos+1);

		return true;
	}

	/// <summary>
	/// Validates every loaded ResMan asset, optionally limited to one theme and to paths starting
	/// with pPathPrefix. It skips paths without a dot, non-GameObjects and prefabs with no
	/// IValidatable.
	/// </summary>
	public static void ValidateResManResources(String pPathPrefix = null, String pTheme = null)
	{
		float startTime = Time.realtimeSinceStartup;

		String[] themes = ResMan.Instance.GetListOfLoadedThemes();
		int checkCount = 0;
		List<Exception> validationExceptions = new List<Exception>();
		List<Object> validationObjects = new List<Object>();
		List<string> themesChecked = new List<string>();

		for (int i = 0; i < themes.Length; i += 1)
		{
			if (pTheme != null && pTheme != themes[i]) continue;

			string[] paths;
			if (ResMan.Instance.TryGetLoadedThemeFiles(themes[i], out paths))
			{
				for (int j = 0; j < paths.Length; j += 1)
				{
					if (!paths[j].Contains(".")) continue;

					if (pPathPrefix != null && !paths[j].StartsWith(pPathPrefix)) continue;

					var srcObject = ResMan.Instance.LoadObjectWithTheme<UnityEngine.Object>(themes[i], paths[j]);
					UnityEngine.GameObject srcGameObject = srcObject as UnityEngine.GameObject;
					if (srcGameObject == null) continue;

					var validatables = srcGameObject.GetInterfacesInChildren<ValidationUtility.IValidatable>(true);
					if (validatables.Length == 0) continue;

					UnityEngine.GameObject srcGameObjectInstance;
					// A ValidationException from instantiation is recorded against the prefab, and
					// the asset is skipped without being counted as checked. Other exceptions from
					// Instantiate are not caught here.
					try
					{
						srcGameObjectInstance = Object.Instantiate(srcGameObject);
					}
					catch (ValidationException e)
					{
						validationExceptions.Add(e);
						validationObjects.Add(srcGameObject);
						continue;
					}

					// Validatables are looked up again on the instance so RunValidation runs on
					// the copy, not on the loaded prefab.
					validatables = srcGameObjectInstance.GetInterfacesInChildren<ValidationUtility.IValidatable>(true);
					for (int k = 0; k < validatables.Length; k++)
					{
						try
						{
							validatables[k].RunValidation();
						}
						catch (Exception e)
						{
							validationExceptions.Add(e);
							validationObjects.Add(srcObject);
						}
					}

					// Destroy cannot be used outside play mode, so edit-mode runs use
					// DestroyImmediate.
					if (UnityEngine.Application.isEditor && !UnityEngine.Application.isPlaying)
					{
						UnityEngine.Object.DestroyImmediate(srcGameObjectInstance);
					}
					else
					{
						UnityEngine.Object.Destroy(srcGameObjectInstance);
					}

					checkCount++;

					if (!themesChecked.Contains(themes[i])) themesChecked.Add(themes[i]);
				}
			}
		}

		UnityEngine.Resources.UnloadUnusedAssets();

		float elapsedTime = Time.realtimeSinceStartup - startTime;

		// Failures and objects are added together, so each index pairs an exception with the
		// object passed as log context.
		for (int i = 0; i < validationExceptions.Count; i++)
		{
			Debug.LogError("[Validation] Failed: " + validationExceptions[i].Message, validationObjects[i]);
		}

		string exceptionsRaised = "";
		for (int i = 0; i < themesChecked.Count; i++)
		{
			exceptionsRaised += themesChecked[i] + ", ";
		}

		String message = string.Format("[Validation] {0} in {1} seconds. Exceptions raised: {2} Objects checked: {3} Themes Checked: ({4}) {5}",
		                               (validationExceptions.Count == 0) ? "Succeeded" : "Failed",
		                               elapsedTime.ToString("f2"),
		                               validationExceptions.Count,
		                               checkCount,
			themesChecked.Count, exceptionsRaised);
		if (!string.IsNullOrEmpty(pPathPrefix)) message += " Root: " + pPathPrefix;
		if (validationExceptions.Count == 0) Debug.Log(message);
		else Debug.LogError(message);
	}

	/// <summary>
	/// Runs the same checks on a given list. With pInstantiateFirst false, RunValidation runs on
	/// the objects themselves and nothing is destroyed. pQuiet hides the summary only when nothing
	/// failed; each failure is logged regardless.
	/// </summary>
	public static void ValidateObjects<T>(IList<T> pObjects, bool pInstantiateFirst, bool pQuiet) where T:Object
	{
		float startTime = Time.realtimeSinceStartup;

		List<Exception> validationExceptions = new List<Exception>();
		List<Object> validationObjects = new List<Object>();
		int checkCount = 0;

		for (int i = 0; i < pObjects.Count; i += 1)
		{
			UnityEngine.Object srcObject = pObjects[i];

			UnityEngine.GameObject srcGameObject = srcObject as UnityEngine.GameObject;
			if (srcGameObject == null) continue;

			var validatables = srcGameObject.GetInterfacesInChildren<ValidationUtility.IValidatable>(true);
			if (validatables.Length == 0) continue;

			UnityEngine.GameObject srcGameObjectInstance;
			if (pInstantiateFirst)
				srcGameObjectInstance = Object.Instantiate(srcGameObject);
			else
				srcGameObjectInstance = srcGameObject;

			validatables = srcGameObjectInstance.GetInterfacesInChildren<ValidationUtility.IValidatable>(true);
			for (int k = 0; k < validatables.Length; k++)
			{
				try
				{
					validatables[k].RunValidation();
				}
				catch (Exception e)
				{
					validationExceptions.Add(e);
					validationObjects.Add(srcObject);
				}
			}

			if (pInstantiateFirst)
			{
				if (UnityEngine.Application.isEditor && !UnityEngine.Application.isPlaying)
				{
					UnityEngine.Object.DestroyImmediate(srcGameObjectInstance);
				}
				else
				{
					UnityEngine.Object.Destroy(srcGameObjectInstance);
				}
			}

			checkCount++;
		}

		UnityEngine.Resources.UnloadUnusedAssets();

		float elapsedTime = Time.realtimeSinceStartup - startTime;

		for (int i = 0; i < validationExceptions.Count; i++)
		{
			Debug.LogError("[Validation] Failed: " + validationExceptions[i].Message, validationObjects[i]);
		}

		if (!pQuiet || validationExceptions.Count > 0)
		{
			String message = string.Format("[Validation] Complete in {0} seconds. Exceptions raised: {1} Objects checked: {2} ",
			                               elapsedTime.ToString("f2"),
			                               validationExceptions.Count,
			                               checkCount);
			if (validationExceptions.Count == 0) Debug.Log(message);
			else Debug.LogError(message);
		}
	}

	/// <summary>
	/// Returns true whenever a TrackObjectCollision sits on the collider's object or an ancestor,
	/// even if its cutscene type is None.
	/// </summary>
	public static bool TryGetCutsceneType(Collider pCollider, out eCollisionCutsceneType pCutsceneType)
	{
		TrackObjectCollision testCutsceneInfo = pCollider.gameObject.GetComponentInParent<TrackObjectCollision>();
		if (testCutsceneInfo == null)
		{
			pCutsceneType = eCollisionCutsceneType.None;
			return false;
		}

		pCutsceneType = testCutsceneInfo.cutsceneInfo.type;
		return true;
	}

	/// <summary>
	/// Gives null and None when no TrackObjectCollision is above the collider or its type is None.
	/// Otherwise it clones the whole track object above the marker, which it expects to exist, then
	/// detaches the clone and poses it from the marker and the target.
	/// </summary>
	public static ITrackObjectTrackView TryCreateCutsceneObject(Collider pCollider, Vector3 pTargetWorldPos, Quaternion pTargetWorldRotation, out eCollisionCutsceneType pCutsceneType)
	{
		TrackObjectCollision testCutsceneInfo = pCollider.gameObject.GetComponentInParent<TrackObjectCollision>();
		if (testCutsceneInfo == null || testCutsceneInfo.cutsceneInfo.type == eCollisionCutsceneType.None)
		{
			pCutsceneType = eCollisionCutsceneType.None;
			return null;
		}

		ITrackObjectTrackView parentTrackObjView = testCutsceneInfo.gameObject.GetInterfaceInParent<ITrackObjectTrackView>();

		// Grab a clone
		ITrackObjectTrackView cutsceneObject = Object.Instantiate(parentTrackObjView.gameObject).GetInterface<ITrackObjectTrackView>();

		pCutsceneType = testCutsceneInfo.cutsceneInfo.type;

		// Move to just below this marker
		cutsceneObject.transform.parent = null;

		// The marker's pose in the owning track object's local space; its inverse is combined with
		// the target pose, and column 3 gives the position.
		Matrix4x4 markerStartToPoolObj = parentTrackObjView.transform.worldToLocalMatrix * testCutsceneInfo.cutsceneInfo.marker.localToWorldMatrix;
		Matrix4x4 targetWorldSpaceToPoolObj = markerStartToPoolObj.inverse * Matrix4x4.TRS(pTargetWorldPos,pTargetWorldRotation,Vector3.one);
		cutsceneObject.transform.position = targetWorldSpaceToPoolObj.GetColumn(3);
		cutsceneObject.transform.rotation = targetWorldSpaceToPoolObj.GetRotation();

		return cutsceneObject;
	}

	public static UnityEngine.Object TryGetPrefab(UnityEngine.Object pSceneObj)
	{
		return pSceneObj;
	}

	/// <summary>
	/// Returns the object's name rather than a file path, or null for a missing object.
	/// </summary>
	public static String TryGetPrefabPath(UnityEngine.Object pGameObject)
	{
		if ( pGameObject == null ) return null;
		return pGameObject.name;
	}

	/// <summary>
	/// Partner tokens in even/odd index pairs; their order sets which matching token
	/// TryMirrorAssetPath tries first.
	/// </summary>
	public static string[] kMirrorMap = new[]{"Left","Right","left","right","LEFT","RIGHT","L","R"};
	/// <summary>
	/// A variation number is one character, so it runs from 0 to 9.
	/// </summary>
	public const int kMaxModelVariations = 10;

	// **** Track Editor Stuff ****
	public static bool hideTrackGizmos = false;
	private const string kModelPrefabExtension = ".model.prefab";
	private const string kCollisionPrefabExtension = ".collision.prefab";
	private const string kPrefabExtension = ".prefab";
}
