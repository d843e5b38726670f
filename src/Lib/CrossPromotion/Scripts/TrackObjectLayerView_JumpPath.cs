/// <summary>
/// Jump path layer view.
/// </summary>
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Samples the jump arc along the local spline at a preview velocity. Each sample is drawn with the
/// object mesh, a coin pickup mesh or the placeholder pickup mesh, and gizmo lines show the arc
/// over the full velocity range.
/// </summary>
public class JumpPathLayerView : TrackObjectLayerView
{
	// Properties------------------------------------
	public JumpPathData jumpData
	{
		get { return (JumpPathData)data; }
	}
	
	/// <summary>
	/// Shared by all jump views: 0 means the controller's minimum velocity and 1 its maximum. For
	/// example, 0.5 with min 10 and max 30 gives 20.
	/// </summary>
	public static float viewVelocityPercentage = 0.5f;
	/// <summary>
	/// Upgrade level passed to GetCoinJumpPickup when choosing which coin mesh each preview sample
	/// shows.
	/// </summary>
	public static int viewCoinJumpUpgradeLevel = 0;
	
	public static float viewVelocity
	{
		get { return Mathf.Lerp(MiderelController.GetInstanceOrPrefab().m_MinVelocity, MiderelController.GetInstanceOrPrefab().m_MaxVelocity, viewVelocityPercentage); }
	}
	
	// Override Functions ---------------------------
	//override
	protected override string GetTrackObjectTypeName()
	{
		// Null data, or a jump type not listed here, falls back to "Jump".
		if(jumpData!=null)
		{
			switch(jumpData.jumpType)
			{
			case JumpPathData.eJumpType.Standard:	return "Jump";
			case JumpPathData.eJumpType.BoostJump:	return "JumpBoost";
			case JumpPathData.eJumpType.SkyJump:	return "JumpSky";
			}
		}
		
		return "Jump";
	}

	
	//override
	protected override void OnDestroy()
	{
		base.OnDestroy();
	}
	
	
	//override
	protected override void Awake()
	{
		base.Awake();
	}
	
	//override
	protected override void OnDrawGizmos()
	{
		base.OnDrawGizmos();
	}
	
	//override
	protected override void OnDrawGizmosSelected()
	{
		base.OnDrawGizmosSelected();
	}
	
	//override
	public override void Update()
	{
		base.Update();
	}
	
	//override
	public override void DestroyVisualisation()
	{
		// Each cached pickup visualiser is destroyed and the cache emptied, so the next
		// BuildVisualisation reloads every path. The placeholder visualiser object is kept and
		// only its meshes are destroyed.
		base.DestroyVisualisation();
		
		if(pickupVisualisers != null)
		{
			foreach(KeyValuePair<string, MeshVisualiser> kvp in pickupVisualisers)
				kvp.Value.DestroyMeshes();
			
			pickupVisualisers.Clear();
		}
		
		if(placeholderPickupVisualiser != null)
			placeholderPickupVisualiser.DestroyMeshes();
	}
	
	//override
	public override void BuildVisualisation()
	{
		base.BuildVisualisation();

		if(pickupVisualisers == null)
			pickupVisualisers = new Dictionary<string, MeshVisualiser>();

		// With no parent, no themed prefab can be loaded, so the whole upgrade loop is skipped.
		// The placeholder visualiser below is still created.
		if(parent)
		foreach(PickupManager.CoinJumpUpgrade upgrade in PickupManager.GetInstanceOrPrefab().m_CoinJumpUpgrades)
		{
			foreach(string pickupPath in upgrade.m_Pickups.Select(level => level.m_PickupPath))
			{
				// Each path is loaded at most once per cache lifetime, and a path shared by
				// several upgrade levels reuses one visualiser.
				if(!pickupVisualisers.ContainsKey(pickupPath))
				{
					GameObject pickupObject = parent.LoadThemedPrefab<GameObject>(pickupPath);
					if(pickupObject == null)
					{
						Debug.LogError("Couldn't load pickup:"+pickupPath, this.gameObject);
						// A failed load is logged and left out of the cache, so the next build
						// tries it again.
						continue;
					}
					
					MeshVisualiser pickupVisualiser = new MeshVisualiser();
					pickupVisualiser.BuildGameObject(pickupObject, pickupObject.transform.worldToLocalMatrix);
					pickupVisualisers.Add(pickupPath, pickupVisualiser);
				}
			}
		}
		
		if(placeholderPickupVisualiser == null)
			placeholderPickupVisualiser = new MeshVisualiser();
		
		
		if(!parent) return;
		
		// The fallback placeholder, if set, comes first, followed by the data's placeholder list.
		List<string> placeholders = new List<string>();
		if(!string.IsNullOrEmpty(jumpData.fallbackPlaceholderPickup))
			placeholders.Add(jumpData.fallbackPlaceholderPickup);
		
		placeholders.AddRange(jumpData.placeholderPickups);
		
		PlaceholderPickupLayerView.BuildPlaceholderPickupMeshVisualiser(placeholderPickupVisualiser, parent, placeholders );
	}

	/// <summary>
	/// Drawn only at the final sample of a boost jump.
	/// </summary>
	private MeshVisualiser placeholderPickupVisualiser;

	/// <summary>
	/// Keyed by pickup prefab path, the same strings GetCoinJumpPickup returns when drawing.
	/// </summary>
	private Dictionary<string, MeshVisualiser> pickupVisualisers;
	
	//override
	protected override void DrawVisualisation()
	{
		this.DrawJumpVisualisation(true);
	}
	
	/// <summary>
	/// The same sample-to-mesh choice serves both modes: true draws meshes, false draws gizmos
	/// using whatever Gizmos colour the caller set.
	/// </summary>
	private void DrawJumpVisualisation(bool drawMeshNotGizmo)
	{
		if(parent == null || parent.refTrack == null)
			return;
			
		
		ICurvyBaked spline = FindCachedLocalSpline();
		if(spline == null)
			return;
		
		
		float jumpVelocity;
		
		// Sky jumps preview at rocket boost speed. The others use the same interpolation as
		// viewVelocity.
		if(jumpData.jumpType == JumpPathData.eJumpType.SkyJump)
			jumpVelocity = MiderelController.GetInstanceOrPrefab().m_RocketBoostSpeed;
		else
			jumpVelocity = Mathf.Lerp(MiderelController.GetInstanceOrPrefab().m_MinVelocity, MiderelController.GetInstanceOrPrefab().m_MaxVelocity, viewVelocityPercentage);
		
		
		List<Vector3>		positions	= new List<Vector3>();
		List<Quaternion>	rotations	= new List<Quaternion>();
		
		jumpData.CalcSplineJumpPositions(ref positions, ref rotations, jumpVelocity, spline, 0, float.MaxValue, 1.0f);
		
		int size = positions.Count;
		for(int i = 0; i < size; ++i)
		{
			// Samples are in the parent's local space, the same space DrawGizmos uses for its
			// lines, so the parent's localToWorldMatrix is applied to each.
			Matrix4x4 mat = parent.transform.localToWorldMatrix * Matrix4x4.TRS(positions[i], rotations[i], Vector3.one);
			
			MeshVisualiser meshVis = null;
			// For boost jumps the last sample gets the placeholder and the second-last gets
			// nothing. Only earlier samples get coins: with 5 samples, indices 0 to 2 get coins
			// and 4 gets the placeholder. Non-boost jumps draw the object mesh at every sample.
			if( jumpData.jumpType == JumpPathData.eJumpType.BoostJump && i == size - 1 )
				meshVis = placeholderPickupVisualiser;
			
			if( jumpData.jumpType != JumpPathData.eJumpType.BoostJump )
				meshVis = this.visualiser;
			
			//jump pick
			else if(i < size - 2) // last 2 positions are boost placeholders and we want an offset to coins
			{
				// Divides by the full sample count minus one, so coins never reach 1.0. With 5
				// samples, index 2 gives 2 / 4 = 0.5.
				float normalisedPerc = i / (positions.Count - 0 - 1.0f);
				string itemPath = PickupManager.GetInstanceOrPrefab().GetCoinJumpPickup(viewCoinJumpUpgradeLevel, normalisedPerc);
				
				// The returned path must already be cached by BuildVisualisation; an absent key
				// throws KeyNotFoundException.
				meshVis = pickupVisualisers[itemPath];
			}
			
			if(meshVis != null)
			{
				if(drawMeshNotGizmo)
					meshVis.DrawMeshes(mat);
				else
					meshVis.DrawGizmos(mat);
			}
		}
	}


	//override
	protected override void DrawGizmos(bool selected)
	{
		if(parent == null || parent.refTrack == null || parent.hideGizmos)
			return;
	
		ICurvyBaked spline = FindCachedLocalSpline();
		if(spline == null)
			return;
		
		
		List<Vector3>		positions	= new List<Vector3>();
		List<Quaternion>	orientations = new List<Quaternion>();

		// Sky jumps show one green line at rocket speed. Other jumps show green at minimum, red at
		// maximum and grey at the preview velocity.
		if( jumpData.jumpType == JumpPathData.eJumpType.SkyJump )
		{
			Gizmos.matrix 	= parent.transform.localToWorldMatrix;
			Gizmos.color 	= Color.green;
			jumpData.CalcSplineJumpPositions(ref positions, ref orientations, MiderelController.GetInstanceOrPrefab().m_RocketBoostSpeed, spline, 0, spline.Length, 1.0f);
			TrackLayer.GizmosDrawLine(positions);
		}
		else
		{
			float jumpVelocityMin = MiderelController.GetInstanceOrPrefab().m_MinVelocity;
			float jumpVelocityMax = MiderelController.GetInstanceOrPrefab().m_MaxVelocity;
			
			Gizmos.matrix 	= parent.transform.localToWorldMatrix;
			Gizmos.color 	= Color.green;
			jumpData.CalcSplineJumpPositions(ref positions, ref orientations, jumpVelocityMin, spline, 0, spline.Length, 1.0f);
			TrackLayer.GizmosDrawLine(positions);
			
			Gizmos.color = Color.red;
			jumpData.CalcSplineJumpPositions(ref positions, ref orientations, jumpVelocityMax, spline, 0, spline.Length, 1.0f);
			TrackLayer.GizmosDrawLine(positions);
			
			Gizmos.color = Color.grey;
			jumpData.CalcSplineJumpPositions(ref positions, ref orientations, Mathf.Lerp(jumpVelocityMin, jumpVelocityMax, viewVelocityPercentage), spline, 0, spline.Length, 1.0f);
			TrackLayer.GizmosDrawLine(positions);
			
		
			// Identity is restored after the three parent-space lines.
			Gizmos.matrix = Matrix4x4.identity;
		}
		
		// Half-opaque blue when selected and nearly invisible otherwise, applied to the per-sample
		// gizmo pass below.
		Gizmos.color = selected ? new Color(0,0,1,0.5f) : new Color(0,0,1,0.01f);
		this.DrawJumpVisualisation(false);
		
		// Pooling range gizmos appear only when this object itself, not an ancestor, is selected.
		if(selected && this.IsSelectedDirectly())
		{
			this.DrawPoolingRangeGizmos();
		}
	}
}
