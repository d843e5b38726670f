/*
 * Maps each track object data type to the view component that displays it. The shared Instance is
 * built when the class loads. AddViewForData looks up the data's exact runtime type, adds that
 * component to the target and hands it the data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TrackObjectLayerViewFactory
{
    /// <summary>
    /// Keys are exact data types; a data subclass without its own entry is not matched through its
    /// base.
    /// </summary>
    private Dictionary<Type, Type> dataTypeMap;

    public static TrackObjectLayerViewFactory Instance = new TrackObjectLayerViewFactory();

    public TrackObjectLayerViewFactory()
    {
        dataTypeMap = new Dictionary<Type, Type>();

        // data layer -> layer view
        AddViewType(typeof (BreakableObjectData), typeof (BreakableObjectLayerView));

        AddViewType(typeof(SidePopperData), typeof(SidePopperLayerView));

        AddViewType(typeof(GrindObjectData), typeof(GrindObjectLayerView));

        AddViewType(typeof(ScatterSplineData), typeof(ScatterSplineLayerView));

        AddViewType(typeof (RespawnTriggerData), typeof (RespawnTriggerLayerView));

        AddViewType(typeof (TrackObjectData), typeof (TrackObjectLayerView));

        AddViewType(typeof (PlaceholderPickupData), typeof (PlaceholderPickupLayerView));

        AddViewType(typeof (DeformableObjData), typeof (DeformableObjLayerView));

        AddViewType(typeof(JumpPathData), typeof(JumpPathLayerView));

        AddViewType(typeof (PickupPathData), typeof (PickupPathLayerView));

        AddViewType(typeof (TriggerObjectData), typeof (TriggerObjectLayerView));

        AddViewType(typeof (LaneWalkerDataV2), typeof (LaneWalkerLayerViewV2));

        AddViewType(typeof(TrainDataV2), typeof (TrainLayerViewV2));
    }

    private void AddViewType(Type pDataType, Type pTrackViewType)
    {
        // Dictionary.Add throws on a duplicate key, so each data type can be registered only once.
        dataTypeMap.Add(pDataType, pTrackViewType);
    }

    public Type ViewTypeForData(ITrackObjectData data)
    {
        Type t;
        // GetType gives the runtime type, so only exact registrations match; unknown types return
        // null.
        if (dataTypeMap.TryGetValue(data.GetType(), out t))
        {
            return t;
        }
        return null;
    }

    public ITrackObjectLayerView AddViewForData(GameObject target, ITrackObjectData data)
    {
        var viewType = ViewTypeForData(data);
        // The added component must implement ITrackObjectLayerView, or this cast throws.
        var viewDrawer = (ITrackObjectLayerView) target.gameObject.AddComponent(viewType);
        viewDrawer.SetData(data);
        return viewDrawer;
    }
}
