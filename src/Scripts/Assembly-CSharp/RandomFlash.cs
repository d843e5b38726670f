/*
 * Shows target briefly at random intervals, waiting between minTime and maxTime before each flash.
 * The countdown goes negative while target is shown and is re-rolled once it passes -duration.
 */
using System;
using UnityEngine;

public class RandomFlash : MonoBehaviour
{
	public void OnEnable()
	{
		this.countdown = UnityEngine.Random.Range(this.minTime, this.maxTime);
	}

	public void Update()
	{
		this.countdown -= Time.deltaTime;
		this.target.SetActive(this.countdown < 0f);
		if (this.countdown < -this.duration)
		{
			this.countdown = UnityEngine.Random.Range(this.minTime, this.maxTime);
		}
	}

	public GameObject target;

	public float minTime = 1f;

	public float maxTime = 3f;

	public float duration = 0.1f;

	private float countdown;
}
