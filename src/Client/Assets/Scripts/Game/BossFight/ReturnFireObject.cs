/*
 * Projectile that flies from its starting point to a target, easing with a supplied curve over a
 * set duration while spinning its mesh. On arrival it calls the completion callback, plays an
 * explosion, and clears started two seconds later.
 */
using System;
using UnityEngine;

internal class ReturnFireObject : MonoBehaviour
{
	private float m_Duration = 1f;

	public ParticleSystem m_DustParticleSystem;

	public ParticleSystem m_GroundHitParticleSystem;

	public ParticleSystem m_ExplosionParticleSystem;

	public Animation m_Animation;

	public Transform m_Mesh;

	private Vector3 m_Rotation = Vector3.zero;

	public bool started;

	public GameObject m_CollisionRoot;

	private Vector3 m_StartPos;

	private float m_Timer;

	private AnimationCurve m_AnimationSpeed;

	private Transform m_TargetObj;

	private Action<ReturnFireObject> m_AttackComplete;

	public void StartReturnFire(AnimationCurve lCurve, float lDuration, Transform lTarget, Action<ReturnFireObject> lAttackComplete)
	{
		this.m_GroundHitParticleSystem.Stop();
		this.m_DustParticleSystem.Stop();
		this.m_Animation.Stop();
		// The collision root stays inactive for the whole flight.
		this.m_CollisionRoot.SetActive(false);
		this.m_AnimationSpeed = lCurve;
		this.m_StartPos = base.gameObject.transform.position;
		this.m_Timer = 0f;
		this.m_Duration = lDuration;
		this.m_TargetObj = lTarget;
		this.started = true;
		this.m_AttackComplete = lAttackComplete;
		this.m_Rotation.x = UnityEngine.Random.Range(30f, 50f);
		this.m_Rotation.y = UnityEngine.Random.Range(30f, 50f);
		this.m_Rotation.z = UnityEngine.Random.Range(30f, 50f);
	}

	public void Update()
	{
		// Movement stops once the timer reaches the duration, even though started stays true until
		// End.
		if (this.started && this.m_Timer < this.m_Duration)
		{
			this.m_Timer += Time.deltaTime;
			// The target position is re-read each frame, so the object follows a moving target.
			// Example: duration 2 and timer 1 samples the curve at 0.5.
			base.gameObject.transform.position = Vector3.Lerp(this.m_StartPos, this.m_TargetObj.position, this.m_AnimationSpeed.Evaluate(1f / this.m_Duration * this.m_Timer));
			if (this.m_Timer >= this.m_Duration)
			{
				if (this.m_AttackComplete != null)
				{
					this.m_AttackComplete(this);
				}
				this.m_ExplosionParticleSystem.Play();
				base.Invoke("End", 2f);
			}
			// The mesh's current rotation is applied to the random angle vector, and the result is
			// used as the new Euler angles.
			this.m_Mesh.localRotation = Quaternion.Euler(this.m_Mesh.localRotation * this.m_Rotation);
		}
	}

	public void End()
	{
		this.started = false;
	}
}
