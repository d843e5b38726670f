/*
 * Previews a side popper, a chain of carriages placed beside the track and laid along
 * data.direction. RefreshData clamps its distances and keeps direction at unit length.
 * BuildVisualisation loads each carriage's model and collision prefab into index-aligned arrays.
 * DrawCarriages lines the carriages up end to end from the point at layerSplineDist, either as
 * meshes or as gizmos. The gizmo pass also draws the yellow start-to-end path and, when selected,
 * the activator trigger box, while CalculateRangeAndOriginFromModel reports the z extent the model
 * covers between the start and end offsets.
 */
using System;
using UnityEngine;

public class SidePopperLayerView : TrackObjectLayerView
{
	// The distance from the Miderel position this is actually going to be visualised as.
	[NonSerialized]
	public float visualiseDistanceFromMiderel = 0;

	/// carriageCollisions are found when building the visualisation.
	private SidePopperCollision[] carriageCollision;
	/// <summary>
	/// Index-aligned with carriageCollision; an entry stays null when its model prefab fails to
	/// load.
	/// </summary>
	private MeshVisualiser[] carriageMeshes;

	/// Data is exposed as SidePopperData from the ExplicitSplineTrackObjectLayerData class.
	public new SidePopperData data
	{
		get { return (SidePopperData)base.data; }
	}

	public override void RefreshName()
	{
		if (data != null)
		{
			string description = "";
			if (data.carriages != null)
			{
				// For example, three carriages name the object "<prefix> 3x Carriage".
				description = data.carriages.Length.ToString() + "x Carriage";
			}

			name = GetLayerPrefixName() + " " + description;
		}
	}

	protected override void RefreshData()
	{
		base.RefreshData();

		// Normalize the direction
		if (data.overrunDistance < 0)
		{
			data.overrunDistance = 0;
		}
		if (data.startDistance < 0)
		{
			data.startDistance = 0;
		}
		// Only renormalised when its length is off by more than 0.01; a zero vector stays zero,
		// which DrawCarriages treats as nothing to draw.
		if (Mathf.Abs(data.direction.magnitude - 1.0f) > 0.01f)
		{
			data.direction.Normalize();
		}
	}

	protected override string GetTrackObjectTypeName()
	{
		return "Side";
	}
	
	public override Type GetExpectedModelType()
	{
		return typeof(SidePopperModel);
	}

	public override Type GetExpectedCollisionType()
	{
		return typeof(SidePopperCollision);
	}

	/// <summary>
	/// Releases each carriage's meshes and drops the collision array, so DrawCarriages skips
	/// drawing until the next build.
	/// </summary>
	public override void DestroyVisualisation()
	{
		if (carriageMeshes != null)
		{
			for (int i = 0; i < carriageMeshes.Length; ++i)
			{
				if (carriageMeshes[i] != null)
				{
					carriageMeshes[i].DestroyMeshes();
				}
			}
		}
		carriageCollision = null;
	}

	public override void BuildVisualisation()
	{
		if (parent != null && data.carriages != null)
		{
			carriageMeshes = new MeshVisualiser[data.carriages.Length];
			carriageCollision = new SidePopperCollision[data.carriages.Length];

			// Build the optional carriage visualiser.
			for (int i = 0; i < data.carriages.Length; ++i)
			{
				ModelCollisionPaths config = data.carriages[i];

				// Build the visualiser
				GameObject modelPrefab = parent.LoadThemedPrefab<GameObject>(config.model);
				// A missing model leaves both entries for this carriage null.
				if (modelPrefab == null)
				{
					continue;
				}
				carriageMeshes[i] = new MeshVisualiser();
				carriageMeshes[i].BuildGameObject(modelPrefab, modelPrefab.transform.worldToLocalMatrix);

				// Find the collision object for this collider.
				GameObject collisionPrefab = parent.LoadThemedPrefab<GameObject>(config.collision);
				carriageCollision[i] = collisionPrefab.GetComponent<SidePopperCollision>();
			}
		}
	}

	protected override void DrawVisualisation()
	{
		DrawCarriages(false);
	}

	private void DrawCarriages(bool gizmoMode)
	{
		// Without a direction there is no axis to lay the carriages along.
		if (data.direction.magnitude == 0)
		{
			return;
		}

		if (parent && parent.refTrack && carriageCollision != null && !string.IsNullOrEmpty(data.splineName))
		{
			// Get trackpos from the distance along miderel's track
			ICurvyBaked localSpline = FindCachedLocalSpline();
			// The carriage chain is anchored at the track point layerSplineDist along the local
			// spline.
			float localTf = localSpline.DistanceToTF(data.layerSplineDist);
			Quaternion trackRot = localSpline.GetOrientationFast(localTf);
			Vector3 trackPos = localSpline.InterpolateFast(localTf);

			// Calculate the position that this objects spline will be at from the miderel spline distance.
			Vector3 objPos;
			Quaternion objRot;
			// Offset for the preview position, visualiseDistanceFromMiderel away from that anchor.
			data.GetSidePopperSplineOffset(visualiseDistanceFromMiderel, out objPos, out objRot);

			// Draw each carriage
			float carriagePos = 0;
			for (int i = 0; i < carriageCollision.Length; i++)
			{
				// The chain stops at the first carriage without collision data, because its length
				// is needed to place the next one.
				if (carriageCollision[i] == null)
				{
					break;
				}

				// Calculate the carriage model position, so it lines up all along the spline.
				if (i > 0)
				{
					// Centres are spaced by half of each neighbour's length, moving backwards
					// along direction. Lengths 4, 6 and 4 put the centres at 0, -5 and -10.
					carriagePos -= 0.5f * (carriageCollision[i - 1].length + carriageCollision[i].length);
				}

				if (carriageMeshes[i] != null)
				{
					// The step along direction is taken in the offset frame and rotated by
					// trackRot together with objPos.
					Vector3 carriageDistance = data.direction * carriagePos;
					Matrix4x4 transMat = parent.transform.localToWorldMatrix * Matrix4x4.TRS(trackPos + trackRot * (objPos + carriageDistance), trackRot * objRot, Vector3.one);
					if (gizmoMode)
					{
						Gizmos.color = new Color(0.0f, 1.0f, 0.0f, 0.1f);
						carriageMeshes[i].DrawGizmos(transMat);
						DrawCollisionGizmos(transMat, carriageCollision[i].gameObject);
					}
					else
					{
						carriageMeshes[i].DrawMeshes(transMat);
					}
				}
			}
		}
	}

	public override void GetObjectPosition(out Vector3 pos, out Quaternion rot, out Vector3 scale)
	{
		Vector3 offsetPos;
		Quaternion offsetRot;
		// Offset at the zero position, applied through this object's own transform.
		data.GetSidePopperSplineOffset(Vector2.zero, out offsetPos, out offsetRot);
		pos = transform.localToWorldMatrix.MultiplyPoint(offsetPos);

		// Calculate new rotation
		rot = Matrix44_GetRotation.GetRotation(transform.localToWorldMatrix) * offsetRot;
		scale = new Vector3(1.0f, 1.0f, 1.0f);
	}

	public override void CalculateRangeAndOriginFromModel(GameObject model, out float min, out float max)
	{
		MeshFilter[] meshFilters = model.GetComponentsInChildren<MeshFilter>(true);
		if (meshFilters.Length > 0)
		{
			// The model faces along direction; a zero direction falls back to no rotation.
			Quaternion rot = data.direction.magnitude > 0 ? 
				Quaternion.LookRotation(data.direction) : 
				Quaternion.identity;

			// Calc the start and the end bounds to understand the model bounds at each portal.
			Matrix4x4 startMat = Matrix4x4.TRS(data.startOffset + (Vector3)data.splineOffsetPos, rot * Quaternion.Euler(data.splineOffsetRot), Vector3.one);
			Matrix4x4 endMat = Matrix4x4.TRS(data.endOffset + (Vector3)data.splineOffsetPos, rot * Quaternion.Euler(data.splineOffsetRot), Vector3.one);
			Bounds startBounds = GameObject_Bounds.MeshBounds(meshFilters, startMat * model.transform.worldToLocalMatrix);
			Bounds endBounds = GameObject_Bounds.MeshBounds(meshFilters, endMat * model.transform.worldToLocalMatrix);

			// Which was the higher and the lower?
			startBounds.Encapsulate(endBounds);
			// Both bounds are merged, so min and max cover the model at either end whichever lies
			// further along z.
			min = startBounds.min.z;
			max = startBounds.max.z;
		}
		else
		{
			// A model with no mesh filters has an empty range.
			min = 0;
			max = 0;
		}
	}

	protected override void DrawGizmos(bool selected)
	{
		base.DrawGizmos(selected);

		// Draw boxes to visualise start & end.
		DrawCarriages(true);

		// calc start points
		Vector3 startPos;
		Vector3 endPos;
		Quaternion startRot;
		data.GetSidePopperSplineOffset(data.startOffset, out startPos, out startRot);
		Quaternion endRot;
		data.GetSidePopperSplineOffset(data.endOffset, out endPos, out endRot);

		// Lifted one unit before transforming, so the ray sits above the track.
		startPos = transform.localToWorldMatrix.MultiplyPoint(startPos + Vector3.up);
		endPos = transform.localToWorldMatrix.MultiplyPoint(endPos + Vector3.up);

		startRot = Matrix44_GetRotation.GetRotation(transform.localToWorldMatrix) * startRot;
		endRot = Matrix44_GetRotation.GetRotation(transform.localToWorldMatrix) * endRot;
		
		Gizmos.color = Color.yellow;
		Gizmos.DrawRay(startPos, endPos - startPos);


		if (selected)
		{
			ICurvyBaked localSpline = parent.FindCachedLocalSpline(data.splineName);
			// The activator box sits GetActivatorDistance before layerSplineDist; a negative
			// result is drawn orange, otherwise green.
			float activatorDistance = data.layerSplineDist - data.GetActivatorDistance();

			float localActivatorTf = localSpline.DistanceToTF(activatorDistance);
			Vector3 pos = localSpline.Interpolate(localActivatorTf);
			Quaternion rot = localSpline.GetOrientationFast(localActivatorTf);

			Color col;
			if (activatorDistance < 0)
			{
				col = new Color(1.0f, 0.6f, 0.0f);
			}
			else
			{
				col = Color.green;
			}

			// The gizmo matrix places the cube in the spline's frame at that point, under the
			// parent layer.
			Gizmos.matrix = parent.transform.localToWorldMatrix * Matrix4x4.TRS(pos, rot, Vector3.one);
			Gizmos.color = new Color(col.r, col.g, col.b, 1.0f);
			Gizmos.DrawWireCube(Vector3.zero, TriggerObjectData.kDefaultTriggerSize);
			Gizmos.color = new Color(col.r, col.g, col.b, 0.1f);
			Gizmos.DrawCube(Vector3.zero, TriggerObjectData.kDefaultTriggerSize);
		}
	}

	protected override void Awake()
	{
		base.Awake();
	}

	protected override void OnDrawGizmos()
	{
		base.OnDrawGizmos();
	}

	protected override void OnDrawGizmosSelected()
	{
		base.OnDrawGizmosSelected();
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
	}

	public override void Update()
	{
		base.Update();
	}
}
