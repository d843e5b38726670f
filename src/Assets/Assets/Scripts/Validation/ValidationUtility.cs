/*
 * Checks a GameObject hierarchy and throws ValidationException, with the object as context, when
 * problems are found. CheckMissingMeshes gathers every MeshFilter and SkinnedMeshRenderer below
 * the object, inactive ones included, whose shared mesh is absent or empty, then reports their
 * count and names in one exception. CheckMissingMonobehvaiours collects object names through the
 * recursive CalculateMissingMonobehvaiours and throws with a numbered list.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

public class ValidationUtility
{
	public static void CheckMissingMeshes(GameObject pGameObj)
	{
		StringBuilder missingStringBuilder = new StringBuilder();
		int missingCount = 0;

		MeshFilter[] meshFilters = pGameObj.GetComponentsInChildren<MeshFilter>(true);
		for(int nextRenderer = 0; nextRenderer < meshFilters.Length; nextRenderer++)
		{
			// A null mesh and a mesh with zero vertices both count. Each name is appended with a
			// trailing ", ".
			if (meshFilters[nextRenderer].sharedMesh == null
				|| meshFilters[nextRenderer].sharedMesh.vertexCount == 0)
			{
				missingStringBuilder.Append(meshFilters[nextRenderer].name + ", ");
				missingCount += 1;
			}
		}
		
		SkinnedMeshRenderer[] skinnedMeshRenderers = pGameObj.GetComponentsInChildren<SkinnedMeshRenderer>(true);
		for(int nextRenderer = 0; nextRenderer < skinnedMeshRenderers.Length; nextRenderer++)
		{
			if (skinnedMeshRenderers[nextRenderer].sharedMesh == null 
				|| skinnedMeshRenderers[nextRenderer].sharedMesh.vertexCount == 0)
			{
				missingStringBuilder.Append(skinnedMeshRenderers[nextRenderer].name + ", ");
				missingCount += 1;
			}
		}
		
		if (missingCount > 0)
		{
			// Both start null, so the checks below always fall back to pGameObj and its name.
			UnityEngine.Object context = null;
			string gameobjname = null;

			if (context == null)
			{
				context = pGameObj;
			}

			if (String.IsNullOrEmpty(gameobjname))
			{
				gameobjname = pGameObj.name;
			}

			throw new ValidationException(string.Format("[Art] Missing meshes: {0} on model: {1}. This can occur when an FBX is re-exported and the layers in Lightwave have changed or been renamed. Missing Meshes:\n{2}", missingCount, gameobjname, missingStringBuilder), context);
		}
	}

	public static void CheckMissingMonobehvaiours(GameObject pGameObject)
	{
		List<string> missingstuff = new List<string>();
		CalculateMissingMonobehvaiours(pGameObject, ref missingstuff);
		if ( missingstuff.Count > 0 )
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < missingstuff.Count; ++i)
			{
				// The "d3" format pads the index, so entry 0 for an object named Wheel reads "
				// 000.Wheel".
				sb.Append( " " + i.ToString("d3") + "." + missingstuff[i] + "\n");
			}
			
			throw new ValidationException( string.Format("Found {0} missing components in GameObject: {1} All missing:{2}", missingstuff.Count, pGameObject.name, sb), pGameObject );
		}
	}
	
	/// <summary>
	/// Walks depth-first, adding a parent's name before visiting its children.
	/// </summary>
	public static void CalculateMissingMonobehvaiours(GameObject pGameObject, ref List<string> pMissing)
	{
		Component[] comps = pGameObject.GetComponents<Component>();
		
		int missingcount = 0;
		foreach (Component comp in comps)
		{
			// A null entry in GetComponents marks a component slot whose script could not be
			// loaded.
			if (comp == null)
			{
				missingcount++;
			}
		}
		
		if (missingcount > 0)
		{
			// Each object is added once, however many of its components are missing.
			pMissing.Add(pGameObject.name);
		}
		
		Transform ourtransform = pGameObject.transform;
		for (int nextchild = 0; nextchild < ourtransform.childCount; ++nextchild)
		{
			CalculateMissingMonobehvaiours( ourtransform.GetChild(nextchild).gameObject, ref pMissing);
		}
	}

	public interface IValidatable
	{
		void RunValidation();
	}

}
