/*
 * Obsolete layer view for grind objects. It expects GrindObjectModel and GrindObjectCollision and
 * routes both gizmo callbacks through DrawGizmos with a selected flag.
 */
using UnityEngine;

/// <summary>
/// Grind object.
/// </summary>
[System.Obsolete()]
public class GrindObjectLayerView : TrackObjectLayerView
{
	// Properties------------------------------------
	private GrindObjectData data
	{
		// Hides base.data behind a typed cast, so data of another type throws on every access.
		get {return (GrindObjectData)base.data;	}
	}
	
	// Override Functions ---------------------------
	//override
	protected override string GetTrackObjectTypeName()
	{
		// A null or empty contiguousGroup changes the returned name, so the missing value shows
		// wherever this type name is used.
		if(string.IsNullOrEmpty(data.contiguousGroup))
		{
			return "Grind (No contiguousGroup!)";
		}else
		{
			return "Grind";
		}
	}
	
	//override
	public override System.Type GetExpectedModelType()
	{
		return typeof(GrindObjectModel);
	}
	
	//override
	public override System.Type GetExpectedCollisionType()
	{
		return typeof(GrindObjectCollision);
	}
	
	//override
	public override void Update()
	{
		base.Update();
	}
	
	//override
	protected override void Awake()
	{
		base.Awake();
	}
	
	//override
	protected override void OnDrawGizmos()
	{
		this.DrawGizmos(false);
	}
	
	//override
	protected override void OnDrawGizmosSelected()
	{
		this.DrawGizmos(true);
	}
	
	//override
	protected override void OnDestroy()
	{
		base.OnDestroy();
	}
}
