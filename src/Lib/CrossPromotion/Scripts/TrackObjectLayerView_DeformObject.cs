/*
 * Layer view for deformable track objects that reads its data as DeformableObjData and names
 * itself "DeformObj". Every other override forwards to the base class, except the two gizmo
 * callbacks, which both go through DrawGizmos with a selected flag.
 */
using UnityEngine;

public class DeformableObjLayerView : TrackObjectLayerView
{
	// Properties------------------------------------
	private DeformableObjData deformData
	{
		// A hard cast, so data of any other type throws InvalidCastException.
		get {return (DeformableObjData)data;	}
	}

	// Override Functions ---------------------------
	//override
	protected override string GetTrackObjectTypeName()
	{
		return "DeformObj";
	}

	public override void BuildVisualisation()
	{
		base.BuildVisualisation();
	}
	
	//override
	protected override void DrawVisualisation()
	{
		base.DrawVisualisation();
	}
	
	//override
	protected override void DrawGizmos(bool selected)
	{
		base.DrawGizmos(selected);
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
