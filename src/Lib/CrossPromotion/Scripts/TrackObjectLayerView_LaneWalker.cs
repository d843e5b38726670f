/*
 * Edit-mode layer view for V2 lane walkers. GetObjectPosition places the object at its start
 * distance using the walker's total spline offset, converted through this transform. DrawGizmos
 * draws the base gizmos, then the offset curve, then, when the object is directly selected, marker
 * boxes at the activator and start distances.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class LaneWalkerLayerViewV2 : TrackObjectLayerView
{
	// Properties------------------------------------
	public LaneWalkerDataV2 data
	{
		// Typed cast over base.data; data of another type throws.
		get {return (LaneWalkerDataV2)base.data;	}
	}
	
	// Override Functions ---------------------------
	
	//override
	protected override string GetTrackObjectTypeName()
	{
		return "WalkerV2";
	}
	
	//override
	public override System.Type GetExpectedModelType()
	{
		return typeof(LaneWalkerModel);
	}
	
	//override
	public override System.Type GetExpectedCollisionType()
	{
		return typeof(TrackObjectCollision);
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
	
	//override
	public override void Update()
	{
		base.Update();
	}
	
	//override
	public override void GetObjectPosition(out Vector3 pos, out Quaternion rot, out Vector3 scale)
	{
		//totalTransform is under the lane view so use that for the 3D offset too
		data.GetLaneWalkerTotalSplineOffset(data.startDistance, out pos, out rot);
		// The data returns the offset in this transform's local space, so both position and
		// rotation are carried into world space by this transform's matrix.
		pos = transform.localToWorldMatrix.MultiplyPoint(pos);
		rot = (Matrix44_GetRotation.GetRotation(transform.localToWorldMatrix)) * rot;
		
		//object size:
		scale = new Vector3(1, 1, data.CalculateScaleZRelativeToMiderel());
	}
	
	//override
	protected override void DrawGizmos(bool selected)
	{
		base.DrawGizmos(selected);
		
		if(parent == null || parent.refTrack == null || parent.hideGizmos)
			return;

		ICurvyBaked spline = FindCachedLocalSpline();
		if(spline == null)
			return;
		
		// Start is the layer distance plus the start offset, and the activator lies a further
		// computed offset ahead. For example, 100 + (-5) gives 95, and an activator offset of 30
		// gives 125.
		float startDist = data.layerSplineDist + data.startOffset;
		float activatorDistance = startDist + data.CalculateActivatorOffsetFromStart();
		
		Gizmos.color = selected ? Color.blue : new Color(1,1,1,0.25f);
		data.DrawGizmoSplineOffsetCurve(spline, parent.transform.localToWorldMatrix);
		
		Color boundingColour = new Color(0,1,0, 0.1f);
		
		if( selected && this.IsSelectedDirectly() )
		{
			//intersection point gizmo: (possible handle)
			DrawHandle(transform.localToWorldMatrix, selected, transform.up * LaneWalkerDataV2.kDefaultActivatorSize.y * 0.5f, "Intersection");
			
			//activator point gizmo: (possible handle)
			float activatorDist		= spline.DistanceToTF(activatorDistance);
			float startDist2		= spline.DistanceToTF(startDist);
			
			float offset	= 0;
			// A distance beyond either end of the spline keeps its overshoot here. That overshoot
			// is added along the parent's forward axis: with length 200, a distance of 230 gives
			// 30, and -10 gives -10.
			if(activatorDistance < 0)	
				offset = activatorDistance;
			else if(activatorDistance > spline.Length)	
				offset = activatorDistance - spline.Length;
			
			// The activator marker is 15 by 1, and only 0.05 deep in Z.
			Vector3 size = new Vector3(15, 1, 0.05f);
			
			Gizmos.matrix = Matrix4x4.TRS(GetPosition(activatorDist) + 
			                              parent.transform.rotation * new Vector3(0, 0, offset), 
			                              GetRot(activatorDist),
			                              Vector3.one);
			
			Gizmos.color = boundingColour;
			Gizmos.DrawCube(Vector3.zero, size);
			
			Gizmos.color = new Color(0,1,0,0.5f);
			Gizmos.DrawWireCube(Vector3.zero, size);
			
			DrawHandle(Gizmos.matrix, selected, Vector3.up + Vector3.up * size.y * 0.5f, "Activator");
			
			
			//End of walker gizmo: (possible handle)
			
			float offset2	= 0;
			if(startDist < 0)			
				offset2 = startDist;
			else if(startDist > spline.Length)	
				offset2 = startDist - spline.Length;
			
			Gizmos.color = boundingColour;
			Gizmos.matrix = Matrix4x4.TRS(GetPosition(startDist2) + 
			                              parent.transform.rotation * new Vector3(0, 0, offset2), 
			                              GetRot(startDist2),
			                              Vector3.one);
			// The start marker is a narrower, taller box, filled but without the wire outline the
			// activator gets.
			Gizmos.DrawCube(Vector3.zero, new Vector3(1.5f, 10, 0.05f));
			
			DrawHandle(Gizmos.matrix, selected, Vector3.up + Vector3.up * size.y * 0.5f, "Start");
			
			
	}
		
		// Reset so later gizmo drawing isn't left in the last marker's space.
		Gizmos.matrix = Matrix4x4.identity;
	}
	
	public static void DrawHandle(Matrix4x4 mat, bool isSelected, Vector3 offset, string label)
	{
	}
}
