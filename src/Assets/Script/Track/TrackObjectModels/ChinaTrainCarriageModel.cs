/*
 * Animates a dragon on a train carriage. Each view update advances a local timer, rocks dragonRoot
 * with sine waves scaled per axis by rotation, and opens an optional mouth along a curve.
 * OnPlacedInTrack resets the timer and picks a random mouth speed and should run first, otherwise
 * the mouth speed stays zero and the mouth holds its starting pose.
 */
using System;

using UnityEngine;
using Unity;


public class ChinaTrainCarriageModel
	: TrainCarriageModel
{
	[SerializeField]
	Transform dragonRoot;
	[SerializeField]
	Vector3 rotation;
	[Header ("Dragon Mouth (Optional)")]
	[SerializeField]
	Transform dragonMouthRoot;
	[SerializeField]
	AnimationCurve mouthAnim;

	[Header ("Dragon Movement")]
	[SerializeField]
	float frequency = 1f;
	[SerializeField]
	float minMouthRot = -50;
	[SerializeField]
	float maxMouthRot = 35;
	private float randMouthFrequency;

	private float time;
	[Header ("~ Debug ~")]
	[SerializeField]
	int carriageIndex;

	[NonSerialized]
	public static bool testMode = false;


	public override void OnPlacedInTrack (int pCarriageIndex)
	{
		base.OnPlacedInTrack (pCarriageIndex);
		carriageIndex = pCarriageIndex;
		time = 0;
		// Ranges from half to one and a half times frequency; with frequency 1 the mouth runs at
		// 0.5 to 1.5 times the curve rate.
		randMouthFrequency = (frequency * 0.5f + UnityEngine.Random.Range (0.0f, frequency));
	}

	public override void OnViewUpdate ()
	{
		base.OnViewUpdate ();

		RockTheDragon ();
	}

	private void RockTheDragon ()
	{
		float timeOffset = 0;
		// Odd carriages start half a cycle later, so neighbouring carriages rock in opposite
		// directions.
		if ((carriageIndex & 1) == 1) {
			timeOffset = Mathf.PI;
		}

		time += Time.deltaTime;

		// With frequency 1, the Z wave completes two cycles per second and the X wave one; the Z
		// wave also drives the X euler angle.
		float rockZ = Mathf.Sin (frequency * time * 4 * Mathf.PI + timeOffset);
		float rockX = Mathf.Sin (frequency * time * 2 * Mathf.PI + timeOffset);

		Quaternion rock = Quaternion.Euler (rotation.x * rockZ, rotation.y * rockX, rotation.z * rockZ);

		dragonRoot.localRotation = rock;

		if (dragonMouthRoot) {
			float mouth = Mathf.Lerp (minMouthRot, maxMouthRot, mouthAnim.Evaluate (time * randMouthFrequency));

			dragonMouthRoot.localRotation = Quaternion.Euler (mouth, 0, 0);
		}
	}
}
