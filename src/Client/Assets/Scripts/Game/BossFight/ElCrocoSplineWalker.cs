/*
 * Spline walker that plays a run cycle and, after travelling a random 15 to 30 units, switches
 * once to a roll-in followed by a queued roll cycle.
 */
using UnityEngine;

public class ElCrocoSplineWalker : SplineWalkerController {

	enum EAnimStates
	{
		Running,
		Rolling
	}
	private EAnimStates animState = EAnimStates.Running;

	private float m_DistanceChange = 0;
	public override void Initialise(TrackRefSpline pSpline, float pSplineDistance, float pMaxDistance, System.Action<SplineWalkerController> pOnMaxDistanceReached)
	{
		base.Initialise(pSpline, pSplineDistance, pMaxDistance, pOnMaxDistanceReached);

		animState = EAnimStates.Running;

		model.GetComponent<Animation>().Play("Elcroco_RunCycle");

		// The switch distance is rerolled on every Initialise, so pooled walkers stay varied.
		m_DistanceChange = Random.Range(15.0f, 30.0f);
	}
	public override void Update()
	{
		base.Update();

		// The state only returns to Running through Initialise, so the roll starts once per run.
		if(animState == EAnimStates.Running)
		{
			if(totalDistanceTravelled > m_DistanceChange)
			{
				animState = EAnimStates.Rolling;
				model.GetComponent<Animation>().Play("Elcroco_RollIn");
				model.GetComponent<Animation>().PlayQueued("Elcroco_RollCycle");
			}
		}
	}
}
