/*
 * Follow camera that adds random per-axis jitter for shakeDuration seconds after BeginUse, then
 * hands back to returnBehaviour once the controller is not mid-transition.
 */
using UnityEngine;

public class CameraBehaviourFollowShake : CameraBehaviourFollow
{
    public Vector3 shakeIntensity = Vector3.zero;
    public float shakeDuration = 0;
    [Range(0.0f, 0.9f)]
    public float shakeFullIntensityFraction = 0.0f;

    float time;

	public override void InternalUpdate()
	{
		base.InternalUpdate();

        if (inUse)
        {
            if (time < shakeDuration)
            {
                // The shake does not advance while the game is paused by time scale.
                if (Time.timeScale > 0.0f)
                {
                    float startFadeTime = shakeDuration * shakeFullIntensityFraction;
                    // Example: duration 2 and fraction 0.5 give full intensity for 1 s, then a
                    // linear fade to 0 at 2 s.
                    float fadeMul = (time < startFadeTime) ? 1.0f : 1.0f - ((time - startFadeTime) / (shakeDuration - startFadeTime));
                    Vector3 intenseShake =  new Vector3(Random.Range(-shakeIntensity.x, shakeIntensity.x), Random.Range(-shakeIntensity.y, shakeIntensity.y), Random.Range(-shakeIntensity.z, shakeIntensity.z));
                    position += intenseShake * fadeMul;

                    time += Time.deltaTime;
                }
            }
            else
            {
                // Waiting for the transition to end keeps the hand-back from interrupting a blend
                // already in progress.
                if (returnBehaviour != null && !controller.InTransition)
                {
                    ApplyReturnBehaviour();
                }
            }
        }
	}

    public override void BeginUse()
    {
        base.BeginUse();
        time = 0;
    }
}
