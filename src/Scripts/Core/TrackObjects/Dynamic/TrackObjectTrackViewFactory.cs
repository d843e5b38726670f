/*
 * Maps each track object data type to the view component type that displays it, and adds that
 * component to a game object. The constructor registers all pairs, and AddViewForData looks up the
 * data's type and calls AddComponent with the result.
 */
using System;
using System.Collections.Generic;

public class TrackObjectTrackViewFactory
{
	private Dictionary<Type, Type> dataTypeMap;

	/// <summary>
	/// Created when the class is first used, so the map is filled before any lookup.
	/// </summary>
	public static TrackObjectTrackViewFactory Instance = new TrackObjectTrackViewFactory();

	public TrackObjectTrackViewFactory()
	{
		dataTypeMap = new Dictionary<Type, Type>();
		AddViewType(typeof(BreakableObjectData), typeof(BreakableObjectTrackView));
		AddViewType(typeof(SidePopperData), typeof(SidePopperTrackView));
		AddViewType(typeof(GrindObjectData), typeof(GrindObjectTrackView));
		AddViewType(typeof(ScatterSplineData), typeof(ScatterSplineTrackView));
		AddViewType(typeof(RespawnTriggerData), typeof(RespawnTriggerTrackView));
		AddViewType(typeof(TriggerObjectData), typeof(TriggerObjectTrackView));
		AddViewType(typeof(PlaceholderPickupData), typeof(PlaceholderPickupTrackView));
		AddViewType(typeof(DeformableObjData), typeof(DeformableObjTrackView));
		AddViewType(typeof(JumpPathData), typeof(JumpPathTrackView));
		AddViewType(typeof(PickupPathData), typeof(PickupPathTrackView));
		AddViewType(typeof(TrackObjectData), typeof(TrackObjectTrackView));
		AddViewType(typeof(LaneWalkerDataV2), typeof(LaneWalkerTrackViewV2));
		AddViewType(typeof(TrainDataV2), typeof(TrainTrackViewV2));
	}

	private void AddViewType(Type pDataType, Type pTrackViewType)
	{
		// Dictionary.Add throws ArgumentException if a data type is registered twice.
		dataTypeMap.Add(pDataType, pTrackViewType);
	}

	public Type ViewTypeForData(ITrackObjectData data)
	{
		// Matches the exact runtime type only; a subclass of a registered data type returns null.
		if (dataTypeMap.TryGetValue(data.GetType(), out var value))
		{
			return value;
		}
		return null;
	}

	public ITrackObjectTrackView AddViewForData(UnityEngine.GameObject target, ITrackObjectData data)
	{
		Type type = ViewTypeForData(data);
		return (ITrackObjectTrackView)target.gameObject.AddComponent(type);
	}
}
