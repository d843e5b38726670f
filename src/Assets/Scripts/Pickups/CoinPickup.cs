/*
 * Coin pickup that registers with PickupManager in Awake and deregisters on destroy. It can swap
 * its coin model for a football model, and each time it is enabled it records its horizontal
 * distance from the world origin.
 */
using UnityEngine;

public class CoinPickup : PickupBase
{
    [Header("~ Setup ~")]
    public Transform coinTransform;
    public MeshRenderer glowRenderer;

    public GameObject coinModel;
    public GameObject footballModel;

    /// <summary>
    /// Static, so every coin shares this value.
    /// </summary>
    public static float rotationSpeed = 180.0f;
    public static float offsetFactor = 10.0f;

    [System.NonSerialized]
    [Header("~Internal~")]
    public Transform glowTrans;
    public float distance;
    public float localRotOffset;

    public override void Awake()
    {
        base.Awake();
        m_CoinPickup = this;

        glowTrans = glowRenderer.transform;
        
        SetFootballMode(false);

        SingletonMonoBehaviour<PickupManager>.Instance.RegisterCoin(this);
    }

    public override void OnDestroy()
    {
        SingletonMonoBehaviour<PickupManager>.Instance.DeregisterCoin(this);
        base.OnDestroy();
    }

    public void SetFootballMode(bool pEnabled)
    {
        coinModel.SetActive(!pEnabled);
        footballModel.SetActive(pEnabled);
    }

    public override void OnEnable()
    {
        base.OnEnable();
        // Measured in the XZ plane only: a coin at (3, 7, 4) gets 5.
        distance = Vector3.Distance(new Vector3(coinTransform.position.x, 0, coinTransform.position.z), Vector3.zero);
    }

    public override void OnDisable()
    {
        base.OnDisable();
    }
}
