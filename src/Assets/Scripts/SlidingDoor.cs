/*
 * Animates a two-part door. Entering the trigger while armed starts the timer. Each frame, the top
 * moves up and the bottom moves down from the top's closed height by travel × anim(time × speed).
 */
using UnityEngine;

[RequireComponent (typeof(BoxCollider))]
public class SlidingDoor : MonoBehaviour, IAssetTokenMessages {
	private enum State { Armed, Animating }
	
	public AudioClip sfx;
	
	public AnimationCurve anim = new AnimationCurve();
	public float speed = 1.0f;
	public float travel = 5.0f;
	public Transform top;
	public Transform bottom;
	public float time;
	
	private State state;
	
	private float topClosedY;
	
	void Awake () {
		topClosedY = top.localPosition.y;
	}
	
	void OnTriggerEnter (Collider other) {
		if(state == State.Armed)
			Trigger();
	}
	
	void Update() {
		if(state == State.Animating) {
			time += Time.deltaTime;
		}
		
		// This runs even while armed, so both halves always match the curve at the current time.
		var move = this.travel * this.anim.Evaluate(time * this.speed);
		top.localPosition = new Vector3(top.localPosition.x, topClosedY + move, top.localPosition.z);
		bottom.localPosition = new Vector3(bottom.localPosition.x, topClosedY - move, bottom.localPosition.z);
	}
	
	public void Reset () {
		state = State.Armed;
		time = 0;
		// Applies the time-0 pose immediately instead of waiting for the next frame.
		this.Update();
	}
	
	public void Trigger() {
		state = State.Animating;
		if(sfx != null && SingletonMonoBehaviour<AudioPoolManager>.Instance) {
			SingletonMonoBehaviour<AudioPoolManager>.Instance.PlayClip(sfx, 1.0f, false, 1.0f);
		}
	}


    public void OnTakenFromPool()
    {
        Reset();
    }

    public void OnReturnToPool()
    {
    }
}
