/*
 * Previews a scatter layer that repeats one model along an offset copy of a track spline. It
 * implements the layer-view interface itself rather than deriving from the track object view, and
 * it caches its parent TrackLayer lazily. RefreshData snaps the object onto the named spline and
 * records its offset, its distance and, when a theme is chosen, the model bounds.
 * BuildVisualisation loads the model into a mesh visualiser and fills fixed 1024-entry transform
 * arrays via data.ScatterAlongSpline, whose returned count bounds every draw. Update redraws the
 * meshes each frame, and the gizmo callbacks redraw them as gizmos.
 */
using System;
using UnityEngine;
using ResourceMan;

[ExecuteInEditMode]
public class ScatterSplineLayerView : MonoBehaviour, ITrackObjectLayerView
{
	public ScatterSplineData data;

	[HideInInspector, ResManThemePopup(false)]
	public string themeForBounds;

	/// <summary>
	/// Number of filled entries in the three arrays; DrawVisualisation never reads past it.
	/// </summary>
	private int instances = 0;
	/// <summary>
	/// Preallocated to the same 1024 capacity as the TF buffer in BuildVisualisation.
	/// </summary>
	private Vector3[] positions = new Vector3[1024];
	private Quaternion[] rotations = new Quaternion[1024];
	private Vector3[] localScales = new Vector3[1024];

	public bool allowCustomName;
	/// <summary>
	/// Seeds a new System.Random on every build, so each rebuild starts from the same sequence.
	/// </summary>
	[HideInInspector]
	public int seed;

	protected MeshVisualiser visualiser = new MeshVisualiser();

	[NonSerialized]
	private TrackLayer _parent;
	/// <summary>
	/// A null result is looked up again on each access, so a view placed under a layer later still
	/// finds it.
	/// </summary>
	public TrackLayer parent
	{
		get
		{
			if (_parent == null)
			{
				RefreshParent();
			}
			return _parent;
		}
	}

	public MonoBehaviour viewMonoBehaviour
	{
		get
		{
			return this;
		}
	}

	bool ITrackObjectLayerView.enabled
	{
		get
		{
			return base.enabled;
		}
	}

	GameObject ITrackObjectLayerView.gameObject
	{
		get
		{
			return base.gameObject;
		}
	}

	public void SetData(ITrackObjectData pData)
	{
		data = (ScatterSplineData)pData;
	}

	public void RefreshAll(bool includeVisualisation = true)
	{
		RefreshParent();
		RefreshName();
		RefreshData();

		if (includeVisualisation)
		{
			RefreshVisualisation();
		}
	}

	public void RefreshParent()
	{
		_parent = GetComponentInParent<TrackLayer>();
	}

	protected virtual void RefreshName(bool includeVisualisation = true)
	{
		if (!allowCustomName)
		{
			// Update the track object type name
			if (data != null)
			{
				string name;
				// An empty model path yields the bare "Scatter: " name.
				if (string.IsNullOrEmpty(data.modelPath))
				{
					name = "";
				}
				else
				{
					name = ResourceMan.ResMan.PrettyAssetName(data.modelPath);
				}

				gameObject.name = "Scatter: " + name;
			}
		}
	}

	public void RefreshVisualisation()
	{
		RefreshParent();

		// Remove previous vis
		DestroyVisualisation();

		// Draw new vis
		BuildVisualisation();
		DrawVisualisation(pGizmoMode: false);
	}

	protected virtual void RefreshData()
	{
		{
			Vector3 pos;
			Quaternion rot;
			Vector2 offsetPos;
			float dist;
			if (parent != null &&
				TrackObjectLayerView.CalcTrackObjectSplineOffset(parent, data.splineName, transform.position, transform.rotation, out pos, out rot, out offsetPos, out dist))
			{
				transform.position = pos;
				transform.rotation = rot;
				// When spline offsets are locked, the existing positionOffset is kept, though the
				// transform and spline distance still update.
				if (!TrackObjectLayerView.lockSplineOffsets)
				{
					data.positionOffset = offsetPos;
				}
				data.layerSplineDist = dist;
			}
		}

		transform.localScale = Vector3.one;

		// Bounds are measured in the model prefab's own local space; a failed load logs an error
		// and leaves the stored bounds unchanged.
		if (!string.IsNullOrEmpty(themeForBounds))
		{
			// Immediately calculate the model bounds. This
			// does mean that the data is going to not be very re-usable
			// for other tracks, but pickups don't cross between track
			// themes.
			GameObject vis;
			if (ResourceMan.ResMan.Instance.TryLoadObjectWithTheme<GameObject>(themeForBounds, data.modelPath, out vis))
			{
				MeshFilter[] meshFilters = vis.GetComponentsInChildren<MeshFilter>(true);
				data.modelBounds = GameObject_Bounds.MeshBounds(
					filters: meshFilters,
					boundsTransform: vis.transform.worldToLocalMatrix);
			}
			else
			{
				Debug.LogError("[TrackBuilder] Could not load model in theme in order to calculate and store model bounds. Change ThemeForBounds or ModelPath. model:"
					+ data.modelPath + " theme:" + themeForBounds, data.gameObject);
			}
		}
	}

	protected virtual void OnDestroy()
	{
		DestroyVisualisation();
	}

	private void Update()
	{
		DrawVisualisation(pGizmoMode: false);
	}

	private void DestroyVisualisation()
	{
		if (visualiser != null)
		{
			visualiser.DestroyMeshes();
			// Reset so DrawVisualisation draws nothing until the next build refills the arrays.
			instances = 0;
		}
	}

	public virtual GameObject LoadModelPrefab()
	{
		if (parent == null)
		{
			return null;
		}

		return parent.LoadThemedPrefab<GameObject>(data.modelPath);
	}

	private void BuildVisualisation()
	{
		if (parent == null)
		{
			return;
		}

		// Add the main model.
		GameObject vis = LoadModelPrefab();

		// If the model path is defined, build
		if (vis)
		{
			Matrix4x4 defaultTransform = vis.transform.worldToLocalMatrix;
			visualiser.BuildGameObject(vis, defaultTransform);
		}

		// Add mesh instancing.
		ICurvyBaked localSpline = parent.FindCachedLocalSpline(data.splineName);
		// Without the named spline the model is loaded but no instances are placed, so nothing is
		// drawn.
		if (localSpline == null)
		{
			return;
		}

		// Actually position the models along the spline.
		ICurvyBaked adjustedSpline = data.GetOffsetSpline(localSpline);
		const int kMaxScatterTfs = 1024;
		float[] tfPositions = new float[kMaxScatterTfs];
		// The scatter covers the whole offset spline, from distance 0 to its length.
		instances = data.ScatterAlongSpline(ref positions, ref rotations, ref localScales, ref tfPositions, adjustedSpline, 0, adjustedSpline.Length, new System.Random(seed));
	}

	private void DrawVisualisation(bool pGizmoMode)
	{
		if (parent == null)
		{
			return;
		}

		Matrix4x4 matrix = parent.transform.localToWorldMatrix;
		// Instance transforms are parent-relative and are turned into world matrices with the
		// parent's local-to-world matrix.
		for (int i = 0; i < instances; i++)
		{
			Matrix4x4 modelMatrix = matrix * Matrix4x4.TRS(positions[i], rotations[i], localScales[i]);

			if (pGizmoMode)
			{
				visualiser.DrawGizmos(modelMatrix);
			}
			else
			{
				visualiser.DrawMeshes(modelMatrix);
			}
		}
	}

	public bool IsConfigActive()
	{
		if (parent.configurationCount == 0)
		{
			return true;
		}
		// With no configurations every object is active. Otherwise one of the parent's visualised
		// configs must overlap activeConfigs and the quality bit must be set; for example, quality
		// 2 needs bit value 4 in activeQualityFlags.
		return ((parent.visualisationConfigMask & data.activeConfigs) != 0) && ((1 << ((int)parent.visualisationQuality)) & (int)data.activeQualityFlags) != 0;
	}

	private bool ShouldDrawGizmos()
	{
		if (parent == null || parent.refTrack == null || visualiser == null || parent.hideGizmos || !IsConfigActive())
		{
			return false;
		}
		return true;
	}

	protected virtual void OnDrawGizmos()
	{
		if (ShouldDrawGizmos())
		{
			DrawGizmos(false);
		}
	}

	protected virtual void OnDrawGizmosSelected()
	{
		if (ShouldDrawGizmos())
		{
			DrawGizmos(true);
		}
	}

	protected virtual void DrawGizmos(bool selected)
	{
		if (TrackSystemHelper.hideTrackGizmos)
		{
			return;
		}

		Color color;
		// Unselected scatter gizmos use zero alpha, and selected ones a faint blue.
		if (selected)
		{
			color = new Color(0.0f, 0.0f, 1.0f, 0.1f);
		}
		else
		{
			color = new Color(0.0f, 0.0f, 1.0f, 0.0f);
		}

		Gizmos.color = color;

		DrawVisualisation(pGizmoMode: true);
	}

	public void CalculateRangeAndOriginFromModel(GameObject model, out float min, out float max)
	{
		TrackObjectLayerView.CalculateRangeAndOriginFromModel(model, data.splineOffsetPos, Quaternion.Euler(data.rotationOffset), Vector3.one, out min, out max);
	}
}
