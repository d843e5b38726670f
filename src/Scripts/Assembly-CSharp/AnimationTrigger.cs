/*
 * When any collider enters this object's trigger, cross-fades target to triggerAnim unless that
 * clip is already playing, then queues defaultAnim to follow it.
 */
using UnityEngine;

public class AnimationTrigger : MonoBehaviour
{
	private void OnTriggerEnter(Collider other)
	{
		if (!this.target.IsPlaying(this.triggerAnim))
		{
			this.target.CrossFade(this.triggerAnim, this.fadeLength);
			this.target.PlayQueued(this.defaultAnim);
		}
	}

	public Animation target;

	public string triggerAnim;

	public string defaultAnim;

	public float fadeLength = 1f;
}
