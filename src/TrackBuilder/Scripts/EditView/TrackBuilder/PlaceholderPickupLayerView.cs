/*
 * Previews a placeholder pickup layer. It loads the fallback model followed by each valid pickup
 * model through the parent layer's themed prefabs and stacks them in one mesh visualiser, one unit
 * apart vertically. RefreshName lists the valid models' file names after the layer prefix.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlaceholderPickupLayerView : TrackObjectLayerView
{
	new public PlaceholderPickupData data
	{
		get { return (PlaceholderPickupData)base.data; }
	}

	protected override void Awake()
	{
		base.Awake();
	}

	public override void Update()
	{
		base.Update();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}
	
	protected override void OnDrawGizmos()
	{
		base.OnDrawGizmos();
	}

	protected override void OnDrawGizmosSelected()
	{
		base.OnDrawGizmosSelected();
	}

	protected override string GetTrackObjectTypeName()
	{
		return "Placeholder";
	}

	public override Type GetExpectedModelType()
	{
		return null;
	}

	public override Type GetExpectedCollisionType()
	{
		return null;
	}

	public override void RefreshName()
	{
		if (data != null)
		{
			// Each path is cut to its last segment without extension, so "Pickups/Coin.prefab"
			// becomes "Coin"; empty entries still add a separating space.
			string validModels = GetLayerPrefixName() + " ";
			for (int i = 0; i < data.validPickupModels.Count; i++)
			{
				string pathLeaf = data.validPickupModels[i];
				if (!String.IsNullOrEmpty(pathLeaf))
				{
					if (pathLeaf.LastIndexOf('/') != -1)
					{
						pathLeaf = pathLeaf.Substring(pathLeaf.LastIndexOf('/') + 1);
					}
					if (pathLeaf.LastIndexOf('.') != -1)
					{
						pathLeaf = pathLeaf.Substring(0, pathLeaf.LastIndexOf('.'));
					}
				}

				validModels += pathLeaf + " ";
			}
			name = validModels;
		}
	}


	public override void BuildVisualisation()
	{
		// Nothing is built without a parent or at least one valid model; the fallback alone is not
		// enough.
		if (parent != null && data.validPickupModels != null && data.validPickupModels.Count > 0)
		{
			List<string> fallbackPrefabPaths = new List<string>();
			// The fallback takes index 0, so it sits at height 0 and the valid models start at
			// height 1.
			fallbackPrefabPaths.Add(data.fallbackPickupModel);
			fallbackPrefabPaths.AddRange(data.validPickupModels);

			BuildPlaceholderPickupMeshVisualiser(visualiser, parent, fallbackPrefabPaths);
		}
	}

	public static void BuildPlaceholderPickupMeshVisualiser(MeshVisualiser visualiser, TrackLayer parentLayer, List<string> visPaths)
	{
		if (visualiser == null)
		{
			return;
		}

		for (int i = 0; i < visPaths.Count; i++)
		{
			if (!String.IsNullOrEmpty(visPaths[i]))
			{
				GameObject pickup = parentLayer.LoadThemedPrefab<GameObject>(visPaths[i]);

				// Skipped entries keep their index, so a missing model leaves a one-unit gap in
				// the stack.
				if (pickup == null || pickup.GetComponentsInChildren<MeshFilter>(true).Length == 0)
				{
					// Invalid model - skip it
					continue;
				}

				// Position and visualise the pickup.
				Vector3 wantedPosition = new Vector3(0, (float)i, 0); // distance
				Quaternion rot = Quaternion.identity;

				visualiser.BuildGameObject(pickup, Matrix4x4.TRS(wantedPosition, rot, Vector3.one)
					* pickup.transform.worldToLocalMatrix);
			}
		}
	}

}
