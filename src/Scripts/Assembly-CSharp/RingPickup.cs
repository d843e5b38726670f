/*
 * Treats a ring of child CoinPickups as one pickup. On enable, the coins are put back into the
 * ring layout and flagged IgnoredByPickup. Once the ring is collected, the flag is cleared and the
 * ring spins faster while each active coin is attracted toward the Miderel transform. Every frame,
 * the coins are also scaled by their distance from that transform through scaleCurve.
 */
using UnityEngine;

public class RingPickup : PickupBase
{
	public override void Awake()
	{
		base.Awake();
		this.coins = base.gameObject.GetComponentsInChildren<CoinPickup>(true);
		this.coinTrans = new Transform[this.coins.Length];
		this.localCoinPositions = new Vector3[this.coins.Length];
		for (int i = 0; i < this.coins.Length; i++)
		{
			this.coinTrans[i] = this.coins[i].transform;
			// Positions are kept in the ring's local space, so ResetCoinPositions can restore the
			// layout wherever the ring has since moved.
			this.localCoinPositions[i] = this.m_Transform.InverseTransformPoint(this.coinTrans[i].position);
		}
	}

	public void ResetCoinPositions()
	{
		for (int i = 0; i < this.coins.Length; i++)
		{
			this.coinTrans[i].position = this.m_Transform.TransformPoint(this.localCoinPositions[i]);
			// Coins are shown again with the flag set, so they stay in the IgnoredByPickup state
			// until OnPickup clears it.
			this.coins[i].m_BehaviourFlags |= PickupBase.eBehaviour.IgnoredByPickup;
			this.coins[i].gameObject.SetActive(true);
		}
	}

	public override void OnEnable()
	{
		base.OnEnable();
		this.ResetCoinPositions();
		this.isPickedUp = false;
	}

	public override void OnDisable()
	{
		// OnPickup has already run the base disable, so after a pickup it is skipped here rather
		// than run a second time.
		if (!this.isPickedUp)
		{
			base.OnDisable();
		}
	}

	public void ArrangeChildCoins()
	{
		CoinPickup[] childCoins = base.transform.GetComponentsInChildren<CoinPickup>(true);
		for (int i = 0; i < childCoins.Length; i++)
		{
			childCoins[i].name = "Coin " + i;
			childCoins[i].localRotOffset = (float)i * 180f / (float)childCoins.Length;
			// Example with 4 coins: coin 1 gets localRotOffset 45 and an angle of -90°, so it is
			// placed at (1.5, 0, 0), while coin 0 sits at (0, 1.5, 0) on the same 1.5-radius
			// circle.
			float angle = -Mathf.Deg2Rad * (360f * (float)i / (float)childCoins.Length);
			childCoins[i].transform.localPosition = new Vector3(-Mathf.Sin(angle) * 1.5f, Mathf.Cos(angle) * 1.5f, 0f);
		}
	}

	public override void OnPickup()
	{
		base.OnPickup();
		this.isPickedUp = true;
		for (int i = 0; i < this.coins.Length; i++)
		{
			// Clearing the flag frees each coin from the IgnoredByPickup state so it can be
			// attracted and collected individually.
			this.coins[i].m_BehaviourFlags &= ~PickupBase.eBehaviour.IgnoredByPickup;
		}
		base.OnDisable();
	}

	private void Update()
	{
		float num = this.rotateSpeed;
		if (this.isPickedUp)
		{
			num *= this.pickedUpRotateFactor;
		}
		this.coinRoot.Rotate(0f, 0f, -num * MiderelController.Instance.DrivingVelocityDelta / MiderelController.Instance.m_MaxVelocity);
		float t = (MiderelController.Instance.m_MiderelTransform.position - this.m_Transform.position).magnitude;
		// Gives 1 up to maxScaleDistance+scaleTransitionDistance and falls to 0 over the next
		// scaleTransitionDistance. For example, with 10 and 5, a distance of 17.5 gives 0.5.
		float num2 = 1f - Mathf.Clamp01((t - (this.maxScaleDistance + this.scaleTransitionDistance)) / this.scaleTransitionDistance);
		float num3 = this.scaleCurve.Evaluate(num2);
		Vector3 localScale = new Vector3(num3, num3, num3);
		for (int i = 0; i < this.coins.Length; i++)
		{
			this.coins[i].m_Transform.localScale = localScale;
			if (this.isPickedUp && this.coins[i].gameObject.activeSelf)
			{
				this.coins[i].Attract(MiderelController.Instance.m_MiderelTransform.position, this.pickupMagnetStrength);
			}
			// Each coin's world rotation is set to the ring's own rotation every frame.
			this.coinTrans[i].rotation = this.m_Transform.rotation;
		}
	}

	public float maxScaleDistance;

	public float scaleTransitionDistance;

	public AnimationCurve scaleCurve;

	public Transform coinRoot;

	public float rotateSpeed;

	public float pickupMagnetStrength = 150f;

	public float pickedUpRotateFactor = 4f;

	private CoinPickup[] coins;

	private Transform[] coinTrans;

	private Vector3[] localCoinPositions;

	private bool isPickedUp;
}
