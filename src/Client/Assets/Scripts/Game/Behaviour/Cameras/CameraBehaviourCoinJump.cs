/*
 * Follow camera whose height is replaced, after the base follow pass, by base height plus an arc
 * curve scaled by the coin jump height, sampled at the elapsed fraction of the active CoinJump
 * pickup.
 */
using UnityEngine;

public class CameraBehaviourCoinJump : CameraBehaviourFollow
{
    public AnimationCurve m_CoinJumpCameraArc;

	public override void InternalUpdate()
	{
		base.InternalUpdate ();

        PickupManager.PickupHandler ph = SingletonMonoBehaviour<PickupManager>.Instance.GetActivePickupHandler(ePickups.CoinJump);

        float coinJumpAlpha = 1.0f;
        // Without an active pickup, the arc is sampled at its end, 1.
        if (ph != null)
        {
            coinJumpAlpha = (ph.Duration - ph.TimeLeft) / ph.Duration;
        }

        position.y = height + (m_CoinJumpCameraArc.Evaluate(coinJumpAlpha) * SingletonMonoBehaviour<MiderelController>.Instance.m_CoinJumpHeight);
	}
}
