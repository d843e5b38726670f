/*
 * Previews a pickup path layer in the editor. RefreshData walks a zone of the layer's local
 * spline, starting at pathData.layerSplineDist and running for pathData.zoneLength. For each
 * pickup slot, spaced by pathData.spacing, it stores a parent-relative position and rotation,
 * shifted by the path's pickup offset at that distance. BuildVisualisation loads the sample pickup
 * model and writes a thin square tube mesh over the same zone, once following the pickup offset
 * and once on the bare spline. DrawVisualisation and DrawGizmos place the pickup mesh at every
 * stored slot and draw the tube under the parent's local-to-world matrix, so the slot lists must
 * be filled before anything shows.
 */
using Curvy;
using UnityEngine;
using System.Collections.Generic;

public class PickupPathLayerView : TrackObjectLayerView
{
	/// <summary>
	/// Holds both tube lines in one mesh; DestroyVisualisation clears it without releasing it, and
	/// BuildVisualisation refills it.
	/// </summary>
	private Mesh lineVisualisation;
	/// <summary>
	/// Built once from the model prefab and drawn at every slot in targetLayerPos.
	/// </summary>
	private MeshVisualiser pickupVisualiser;

	/// Calculated values used to draw the visualisation
	[HideInInspector]
	public List<Vector3> targetLayerPos;
	/// <summary>
	/// Index-aligned with targetLayerPos; UpdateTargetPositions replaces both lists together, and
	/// both are expressed relative to the parent layer.
	/// </summary>
	[HideInInspector]
	public List<Quaternion> targetLayerRot;

	/// The data object associated with this view.
	public new PickupPathData pathData
	{
		get { return (PickupPathData)data; }
	}

	protected override string GetTrackObjectTypeName()
	{
		// Sky pickups report a separate type name.
		if (pathData.skyPickup)
		{
			return "PathSky";
		}

		return "Path";
	}
	
	public override System.Type GetExpectedModelType()
	{
		return null;
	}

	public override System.Type GetExpectedCollisionType()
	{
		return null;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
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

	public override void Update()
	{
		base.Update();
	}

	protected override void RefreshData()
	{
		base.RefreshData();

		// Slots are only recomputed when both a parent layer and its cached local spline exist;
		// otherwise the previous lists stay as they are.
		if (parent != null)
		{
			var cachedSpline = FindCachedLocalSpline();
			if (cachedSpline != null)
			{
				UpdateTargetPositions(transform, cachedSpline, parent.transform.localToWorldMatrix);
			}
		}
	}

	private void UpdateTargetPositions(Transform targetTransform, ICurvyBaked spline, Matrix4x4 splineTransform)
	{
		// Fresh lists each time, so a refresh never keeps slots from an earlier zone.
		targetLayerPos = new List<Vector3>();
		targetLayerRot = new List<Quaternion>();

		// Calculate the per-pickup transform in spline space.
		float pickupDist = pathData.layerSplineDist;
		// Distance from the zone start, passed to GetPickupSplineOffset so the offset is measured
		// from the first pickup rather than from the spline start.
		float pickupOffsetDist = 0.0f;
		// The zone is clamped to the spline end. Example: layerSplineDist 10, zoneLength 5 and
		// spacing 2 on a 100-long spline give slots at 10, 12 and 14, with offset distances 0, 2
		// and 4; 16 passes endDist 15.
		float endDist = Mathf.Min(spline.Length, pickupDist + pathData.zoneLength);
		while (pickupDist <= endDist)
		{
			float ts = spline.DistanceToTF(pickupDist);
			
			// Find the pickup position in spline space then world space.
			Vector3 trackPos = spline.InterpolateFast(ts);
			// Spline-space point to world space via splineTransform, then into the parent's local
			// space, matching the parent matrix that DrawVisualisation multiplies back on.
			trackPos = splineTransform.MultiplyPoint(trackPos);
			trackPos = parent.transform.InverseTransformPoint(trackPos);

			// Find the rotation of the pickup.
			Quaternion trackRot = (Quaternion.Inverse(parent.transform.rotation) * 
				Matrix44_GetRotation.GetRotation(splineTransform) * spline.GetOrientationFast(ts));

			// Offset the pickup by the pickup config.
			Vector3 pickupOffset;
			Quaternion pickupRotOffset;
			// The offset is expressed in the track frame, so it is rotated by trackRot before
			// being added.
			pathData.GetPickupSplineOffset(pickupOffsetDist, out pickupOffset, out pickupRotOffset);

			// Apply the pickup offset to the position
			Vector3 worldPos = trackPos + trackRot * pickupOffset;
			targetLayerPos.Add(worldPos);
			targetLayerRot.Add(trackRot * pickupRotOffset);

			pickupOffsetDist += pathData.spacing;
			pickupDist += pathData.spacing;

			// A spacing below 0.1 stops after the first slot, so zero or negative spacing yields
			// exactly one pickup instead of a loop that never advances.
			if (pathData.spacing < 0.1f)
			{
				break;
			}
		}
	}

	public override void GetObjectPosition(out Vector3 pos, out Quaternion rot, out Vector3 scale)
	{
		Vector3 offsetPos;
		Quaternion offsetRot;
		// Uses the offset at distance 0, the same one the first slot gets, applied through this
		// object's own transform.
		pathData.GetPickupSplineOffset(0.0f, out offsetPos, out offsetRot);
		pos = transform.localToWorldMatrix.MultiplyPoint(offsetPos);

		// Calculate new rotation
		rot = Matrix44_GetRotation.GetRotation(transform.localToWorldMatrix) * offsetRot;
		scale = Vector3.one;
	}

	public override void DestroyVisualisation()
	{
		base.DestroyVisualisation();

		if (lineVisualisation != null)
		{
			lineVisualisation.Clear();
		}

		if (pickupVisualiser != null)
		{
			pickupVisualiser.DestroyMeshes();
		}
	}

	public override void BuildVisualisation()
	{
		// Get the local spline
		ICurvyBaked localSpline = FindCachedLocalSpline();
		if (localSpline == null)
		{
			return;
		}
		if (parent == null)
		{
			return;
		}

		// Calculate the start & end of the visualisation.
		float visStartTf = localSpline.DistanceToTF(pathData.layerSplineDist);
		// Both tube lines span the same TF range as the pickup zone.
		float visEndTf = localSpline.DistanceToTF(pathData.layerSplineDist + pathData.zoneLength);

		// Draw the fake spline path.
		if (lineVisualisation == null)
		{
			lineVisualisation = new Mesh();
		}
		// UpdateLineVisualisation appends to the mesh's existing contents, so these two calls put
		// both lines into one mesh. The offset line gets five samples per started metre and the
		// bare spline line two; for example, zoneLength 3.2 rounds up to 4, giving 20 and 8
		// samples.
		UpdateLineVisualisation(lineVisualisation, localSpline, parent.transform.localToWorldMatrix, visStartTf, visEndTf, Mathf.CeilToInt(pathData.zoneLength) * 5 /* samplesPerMetre */, 0.05f, true);
		UpdateLineVisualisation(lineVisualisation, localSpline, parent.transform.localToWorldMatrix, visStartTf, visEndTf, Mathf.CeilToInt(pathData.zoneLength) * 2 /* samplesPerMetre */, 0.05f, false);

		// Draw the sample pickup
		GameObject vis = GetModelPrefab();
		if (vis != null)
		{
			if (pickupVisualiser == null)
			{
				pickupVisualiser = new MeshVisualiser();
			}
			// The prefab's world-to-local matrix puts the model in its own local space, so each
			// draw can place it with the slot matrix alone.
			pickupVisualiser.BuildGameObject(vis, vis.transform.worldToLocalMatrix);
		}
	}

	protected override void DrawVisualisation()
	{
		base.DrawVisualisation();

		if (targetLayerPos == null || parent == null)
		{
			return;
		}

		if (pickupVisualiser != null)
		{
			for (int i = 0; i < targetLayerPos.Count; i++)
			{
				// Slots are parent-relative, so the parent's local-to-world matrix turns them into
				// world placements.
				Matrix4x4 transMat = parent.transform.localToWorldMatrix * Matrix4x4.TRS(targetLayerPos[i], targetLayerRot[i], Vector3.one);
				pickupVisualiser.DrawMeshes(transMat);
			}
		}

		if (lineVisualisation != null)
		{
			DrawMesh(lineVisualisation, parent.transform.localToWorldMatrix);
		}
	}

	protected override void DrawGizmos(bool selected)
	{
		base.DrawGizmos(selected);

		if (pickupVisualiser == null)
		{
			return;
		}
		if (parent == null || targetLayerPos == null)
		{
			return;
		}


		for (int i = 0; i < targetLayerPos.Count; i++)
		{
			Matrix4x4 transMat = parent.transform.localToWorldMatrix * Matrix4x4.TRS(targetLayerPos[i], targetLayerRot[i], Vector3.one);
			pickupVisualiser.DrawGizmos(transMat);
		}
	}

	private void DrawMesh(Mesh mesh, Matrix4x4 transform)
	{
		for (int i = 0; i < mesh.subMeshCount; ++i)
		{
			// Each submesh is drawn with a null material on layer 0; Graphics.DrawMesh only
			// submits for the current frame, so this has to run every frame the line should be
			// visible.
			Graphics.DrawMesh(mesh, transform, null, 0, null, i);
		}
	}

	/// <summary>
	/// Helper function to update a spline visualisation (e.g. for a particle system or wall.)
	/// </summary>
	private void UpdateLineVisualisation(Mesh mesh, ICurvyBaked spline,
		Matrix4x4 splineTransform, float startTf, float endTf, int samples, float width, bool useOffset)
	{
		// Zero samples, for example a zoneLength of 0 or less, leaves the mesh untouched; the loop
		// below divides by samples.
		if (samples == 0)
		{
			return;
		}

		List<Vector3> verts = new List<Vector3>();
		List<int> tris = new List<int>();
		List<Vector3> norms = new List<Vector3>();
		// Existing vertices, normals and submesh 0 triangles are kept and new geometry is appended
		// after them, so new indices start at the current vertex count.
		verts.AddRange(mesh.vertices);
		norms.AddRange(mesh.normals);
		if (mesh.vertexCount > 0)
		{
			tris.AddRange(mesh.GetTriangles(0));
		}
		
		// We also need normals for each vertex but since we're doing this point by point that can be easily calculated afterwards.
		Vector3[] offsets = new Vector3[]
		{
			new Vector3(-width/2, -width/2, 0),
			new Vector3(-width/2, width/2, 0),
			new Vector3(width/2, width/2, 0),
			new Vector3(width/2, -width/2, 0),
		};
		// Ring indices of the previous sample, used to stitch the side walls; null for the first
		// ring.
		int[] prevLayerVerts = null;

		// Spline distance at start TF
		float startDistance = spline.TFToDistance(startTf);

		// Draw the percentage samples, recording polys as we go.
		for (int i = 0; i <= samples; i++)
		{
			// Samples are evenly spaced in TF, not in distance. With 20 samples, sample 5 sits a
			// quarter of the way from startTf to endTf, and 21 rings are produced in total.
			float tf = (((endTf - startTf) * ((float)i / samples)) + startTf);
			float distance = spline.TFToDistance(tf);
			// Spline point into world space, then into the parent's local space, since
			// DrawVisualisation draws the mesh with the parent's local-to-world matrix.
			Vector3 trackPos = ((parent.transform.worldToLocalMatrix * splineTransform).MultiplyPoint(spline.InterpolateFast(tf)));
			Quaternion trackRot = (Matrix44_GetRotation.GetRotation(parent.transform.worldToLocalMatrix) *
				Matrix44_GetRotation.GetRotation(splineTransform) * spline.GetOrientationFast(tf));

			// Calculate offset.
			Vector3 pickupOffset;
			Quaternion pickupRotOffset;

			if (useOffset)
			{
				// The offset distance is measured from the zone start, the same origin
				// UpdateTargetPositions uses, so the offset line runs through the pickups.
				pathData.GetPickupSplineOffset(distance - startDistance, out pickupOffset, out pickupRotOffset);
			}
			else
			{
				pickupOffset = Vector3.zero;
				pickupRotOffset = Quaternion.identity;
			}

			// Apply offset.
			Vector3[] splineVertexes = new Vector3[4];
			int[] splineVertexInds = new int[4];
			for (int j = 0; j < 4; ++j)
			{
				// The corner offsets form a width-by-width square in the track's cross-section
				// plane, and the pickup offset shifts the whole square.
				splineVertexes[j] = trackPos + trackRot * (offsets[j] + pickupOffset);
				splineVertexInds[j] = verts.Count;
				verts.Add(splineVertexes[j]);
				norms.Add(new Vector3(0, 0, 1));
			}

			// Create 4 columns of triangles.
			// From the last column to the current column.
			tris.Add(splineVertexInds[2]);
			tris.Add(splineVertexInds[1]);
			tris.Add(splineVertexInds[0]);
			tris.Add(splineVertexInds[0]);
			tris.Add(splineVertexInds[3]);
			tris.Add(splineVertexInds[2]);

			// Every ring gets a capping quad; from the second ring on, four walls join it to the
			// previous ring. 20 samples give 84 vertices and 21*2 + 20*8 = 202 triangles per line.
			if (prevLayerVerts != null)
			{
				// Left sided wall.
				tris.Add(splineVertexInds[1]);
				tris.Add(prevLayerVerts[1]);
				tris.Add(prevLayerVerts[0]);
				tris.Add(splineVertexInds[0]);
				tris.Add(splineVertexInds[1]);
				tris.Add(prevLayerVerts[0]);

				// Right sided wall
				tris.Add(splineVertexInds[2]);
				tris.Add(prevLayerVerts[3]);
				tris.Add(prevLayerVerts[2]);
				tris.Add(splineVertexInds[2]);
				tris.Add(splineVertexInds[3]);
				tris.Add(prevLayerVerts[3]);

				// Top wall
				tris.Add(splineVertexInds[1]);
				tris.Add(prevLayerVerts[2]);
				tris.Add(prevLayerVerts[1]);
				tris.Add(splineVertexInds[1]);
				tris.Add(splineVertexInds[2]);
				tris.Add(prevLayerVerts[2]);

				// Bottom wall
				tris.Add(splineVertexInds[0]);
				tris.Add(prevLayerVerts[0]);
				tris.Add(prevLayerVerts[3]);
				tris.Add(splineVertexInds[3]);
				tris.Add(splineVertexInds[0]);
				tris.Add(prevLayerVerts[3]);
			}

			prevLayerVerts = splineVertexInds;
		}

		// Write to the mesh.
		mesh.vertices = verts.ToArray();
		mesh.SetTriangles(tris.ToArray(), 0);
		mesh.normals = norms.ToArray();
		// The placeholder normals added per vertex are replaced here.
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		mesh.Optimize();
	}
}
