/*
 * Defines trigger placement data for the track as a TrackObjectData subclass. Its static factories
 * each create a new GameObject, attach this component and set layer 14, and most of them also set
 * a tag, name or box size for one kind of trigger zone. Triggers are never destroyed when a boost
 * ends, and mirroring also rewrites the trigger name.
 */
using UnityEngine;

#region TriggerObjectData:TrackObjectData

public class TriggerObjectData : TrackObjectData
{
	[HideInInspector] public int layer;
	public string triggerName;
	[HideInInspector] public string tag;
	/// <summary>
	/// Starts at the shared 20 by 50 by 0.1 default; factories that need another shape replace it
	/// with a new vector.
	/// </summary>
	[HideInInspector] public Vector3 size = kDefaultTriggerSize;
	public static Vector3 kDefaultTriggerSize = new Vector3 (20f, 50, .1f);

	public override bool destroyOnBoostEnd
	{
		get
		{
			return false;
		}
	}

	public static TriggerObjectData CreateDefault ()
	{
		var o = new GameObject ("Trigger UNNAMED");
		var data = o.AddComponent<TriggerObjectData> ();
		data.layer = 14;
		return data;
	}

	public static TriggerObjectData CreateTutorialZone ()
	{
		var o = new GameObject ("Tutorial UNNAMED");
		var data = o.AddComponent<TriggerObjectData> ();
		data.layer = 14;
		data.tag = "Trigger_Tutorial";
		return data;
	}

	public static TriggerObjectData CreateSkateboardWarning ()
	{
		var o = new GameObject ("GrindAlert UNNAMED");
		var data = o.AddComponent<TriggerObjectData> ();
		data.layer = 14;
		data.tag = "Trigger_GrindRail";
		return data;
	}

	public static TriggerObjectData CreateKnocker (bool pMoveLeft)
	{
		var o = new GameObject ("GrindAlert UNNAMED");
		var data = o.AddComponent<TriggerObjectData> ();
		data.layer = 14;
		data.tag = "Trigger_Knocker";
		data.triggerName = "Knocker " + (pMoveLeft ? "Left" : "Right");
		// A knocker box is 3 wide, keeps the default height of 50 and is 0.5 deep.
		data.size = new UnityEngine.Vector3 (3, kDefaultTriggerSize.y, .5f);
		return data;
	}

	public static TriggerObjectData CreateTunnelEnterExit (bool pIsEntrance)
	{
		var o = new GameObject ("GrindAlert UNNAMED");
		var data = o.AddComponent<TriggerObjectData> ();
		data.layer = 14;
		data.tag = "Trigger_Tunnel";
		data.triggerName = "TriggerTunnel" + (pIsEntrance ? "Enter" : "Exit");
		// An entrance is 10 by 4 by 4 and an exit is 10 by 4 by 1.
		data.size = new UnityEngine.Vector3 (10, 4f, (pIsEntrance ? 4 : 1));
		// Lifts the box by half its 4-unit height, 2 units, so it rises from the spline instead of
		// being centred on it.
		data.splineOffsetPos = new UnityEngine.Vector2 (0, data.size.y / 2);
		return data;
	}

	public override void MirrorAboutSpline ()
	{
		base.MirrorAboutSpline ();

		// After the base mirrors the placement, the name is passed through the helper's asset-path
		// mirroring and overwritten with whatever it outputs.
		TrackSystemHelper.TryMirrorAssetPath (triggerName, out triggerName);
	}
}
#endregion
