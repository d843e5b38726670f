/*
 * Obsolete grind view that adds a group-name prefix constant, a null iData, and gizmo drawing
 * keyed to selection.
 */
using System;

[Obsolete]
public class GrindObjectTrackView : TrackObjectTrackView
{
	public const string kGrindGroupPrefix = "Grind:";

	public ITrackObjectData iData => null;

	protected override void Awake()
	{
		base.Awake();
	}

	protected override void OnDrawGizmos()
	{
		DrawGizmos(false);
	}

	protected override void OnDrawGizmosSelected()
	{
		DrawGizmos(true);
	}
}
