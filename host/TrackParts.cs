// The game scene's parts for the track and its pickups: the speed's ramp, the pickups that PickupManager knows and the boxes
// that gather them with the troll, the HUD's pickup bars and distance popup, the start boost's panel, the outfit and board powers.
using System.Linq;
using UnityEngine;

public static partial class Program
{
    static partial void TrackParts(GameObject pUIRoot)
    {
        // One theme transition, which lays no track of its own, between zones of 200 metres.
        EndlessTrackController lTrack = GameObject.Find("EndlessTrackReference").GetComponent<EndlessTrackController>();
        lTrack.transitionOrder = new[] { lTrack.gameObject.AddComponent<EndlessTransitionCriteria>() };
        lTrack.transitionDimensions = new[] { new TransitionDimensions { exitZoneLength = 200f } };
        // The speed rises from its least to its most over the ramp's time.
        Set(lTrack.timeSpeedCurve, "_timeSpeedCurve", Curve(0f, 1f));
        // The troll's moves: across a lane, faster as he speeds up; up to the sky coins' height on a flight; the arcs of a coin jump
        // and of a jump in the sky.
        MiderelController lMiderel = GameObject.Find("Miderel").GetComponent<MiderelController>();
        (lMiderel.m_LaneChangePositionCurve, lMiderel.m_SwitchLaneVelocityCurve, lMiderel.m_SkyCoins_Curve) = (Curve(0f, 1f), Curve(0f, 1f), Curve(0f, 1f));
        (lMiderel.m_CoinJumpArc, lMiderel.m_SkyCoinsJumpArc) = (Curve(0f, 1f, 0f), Curve(0f, 1f, 0f));
        // Every kind of pickup: the coin; the pickups that a track's placeholder lays (model and tag named after the kind), collected
        // or timed; the start boost, which its button gives; the invincibility that a board's power gives while it is ridden.
        PickupManager lPickups = GameObject.Find("PickupManager").GetComponent<PickupManager>();
        Pickup lCoin = new Pickup { m_Name = "Coin", m_Type = ePickups.Coin, m_Value = 1, m_PlaceholderPickupData = new PlaceholderPickupMgr.PickupData(),
            m_AudioOnPickedUp = new AudioPoolClip { m_Clip = new AudioClip() } };
        Set(lPickups, "m_Pickups", new[] { lCoin, Kind("CoinRing", ePickups.CointRing), Kind("Gem", ePickups.Gem, true), Kind("Token", ePickups.Token, true),
            Kind("LetterPickup", ePickups.LetterPickup, true), Kind("MysteryBox", ePickups.MysteryBox, true), Kind("GiftDice", ePickups.GiftDice, true),
            Kind("Skateboard", ePickups.Skateboard, true, 5f), Kind("Magnet", ePickups.Magnet, false, 10f), Kind("CoinMultiplier", ePickups.CoinMultiplier, false, 10f),
            Kind("ScoreMultiplier", ePickups.ScoreMultiplier, false, 10f), Kind("Rocket", ePickups.Rocket, false, 5f), Kind("DoubleJump", ePickups.DoubleJump, false, 10f),
            Kind("CoinJump", ePickups.CoinJump, false, 2f), Kind("CoinBag", ePickups.CoinBag), Kind("BoostStart", ePickups.BoostStart, false, 5f),
            new Pickup { m_Name = "Pickup_InvincibilitySkateboard", m_Type = ePickups.Gem, m_Flags = Pickup.eFlags.SkateboardPowerup, m_Duration = 5f, m_PlaceholderPickupData = new PlaceholderPickupMgr.PickupData() } });
        lPickups.CoinBagUpgrades = new[] { 50, 100, 150, 200, 250, 300 };
        lPickups.m_PickupCollection.parent = lPickups.m_MagnetTransform.parent = lPickups.m_DoubleJumpTransform.parent = lMiderel.m_MiderelTransform;
        // The HUD's bar for a running pickup (and for the boards when there are none): an icon, a dial and a count on a tweened
        // child; the distance popup: a label on a tweened child.
        HUDEndlessPage lHud = pUIRoot.GetComponentInChildren<HUDEndlessPage>(true);
        foreach (GameObject lBar in new[] { lHud.m_pickupBar, lHud.m_pickupBarSmall, lHud.m_pickupBarNoSkateboards })
        {
            PickupBar lPickupBar = lBar.AddComponent<PickupBar>();
            GameObject lTweened = Child(lBar, "Tween", typeof(TweenPosition)).gameObject;
            lPickupBar.tweenPosition = lTweened.GetComponent<TweenPosition>();
            lPickupBar.icon = (UISprite)Child(lTweened, "Sprite Icon", typeof(UISprite));
            lPickupBar.tweenAlpha = lPickupBar.icon.gameObject.AddComponent<TweenAlpha>();
            lPickupBar.quantity = (UILabel)Child(lTweened, "Quantity", typeof(UILabel));
            Set(lPickupBar, "progressBar", Child(lTweened, "Progress", typeof(UISprite)));
            Set(lPickupBar, "_dialPivot", Child(lTweened, "Dial", typeof(UIWidget)));
            lBar.SetActive(false);
        }
        Child(Child(lHud.m_distancePopup, "Tween", typeof(TweenPosition)).gameObject, "Label", typeof(UILabel));
        lHud.m_distancePopup.SetActive(false);
        // The grind's counters: the scores that fly from the rail's score to the total, back to their pool at its end; the combo's
        // words; the grind panel's way out, after a score's flight, with the total added to the score (dropped on a fail); the
        // friend panel that makes way for them.
        foreach (GameObject lCarrier in new[] { lHud.m_grindScoreCarrier, lHud.m_subScoreCarrier })
        {
            UILabel lText = lCarrier.AddComponent<UILabel>();
            lCarrier.AddComponent<Rigidbody2D>();
            TweenPosition lFlight = lCarrier.AddComponent<TweenPosition>();
            lCarrier.AddComponent<TweenScale>();
            lCarrier.AddComponent<TweenRotation>();
            GrindScoreCarrier lScore = lCarrier.AddComponent<GrindScoreCarrier>();
            lFlight.onFinished.Add(new EventDelegate(lScore, "AnimCompleteCallback"));
            // The label shows the score that it carries.
            PropertyBinding lBinding = lCarrier.AddComponent<PropertyBinding>();
            (lBinding.source, lBinding.target) = (new PropertyReference(lScore, "m_score"), new PropertyReference(lText, "text"));
            lCarrier.SetActive(false);
        }
        foreach ((int lGroup, string lEnd) in new[] { (1, "GrindSuccessAnimEnd"), (2, "GrindFailAnimEnd") })
        {
            TweenPosition lOut = lHud.m_grindPanel.gameObject.AddComponent<TweenPosition>();
            (lOut.tweenGroup, lOut.delay) = (lGroup, 1f);
            lOut.onFinished.Add(new EventDelegate(lHud, lEnd));
        }
        lHud.m_FriendChaseAnchor.AddComponent<TweenPosition>();
        // The friend to chase that the panel shows: his distance, picture and dial, and the tweened child that hides him.
        Widgets(lHud.m_friendChasePrefab.AddComponent<FriendChaserController>());
        Child(lHud.m_friendChasePrefab, "Transform", typeof(TweenPosition));
        UI lUI = pUIRoot.GetComponentInChildren<UI>();
        GrindComboPage lCombos = pUIRoot.GetComponentInChildren<GrindComboPage>(true);
        lUI.m_GrindComboLabel = Enumerable.Range(0, 8).Select(i => (UILabel)Child(lCombos.gameObject, "Combo" + i, typeof(UILabel))).ToArray();
        lCombos.grindCombos = lUI.m_GrindComboLabel.Select(lLabel => lLabel.gameObject).ToArray();
        // The main camera, whose culling a flight changes.
        lUI.m_MainCameraGO = GameObject.Find("Main Camera");
        // The start boost's panel on the HUD, its buttons and gauges.
        BoostStartUIController lBoostStart = (BoostStartUIController)Child(lHud.transform.Find("HUDInternal").gameObject, "BoostStartUIController", typeof(BoostStartUIController));
        lBoostStart.m_tableLayout = lBoostStart.gameObject.AddComponent<UITable>();
        Children(lBoostStart.gameObject, "BoostStart", "ScoreBoost");
        Children(lBoostStart.transform.Find("BoostStart").gameObject, "WatchVideo", "Label BoostStarts");
        GameObject lGauge = Child(pUIRoot, "BoostStartGauge", typeof(UIPanel)).gameObject;
        GameObject[] lGauges = Enumerable.Range(1, 3).Select(i => Child(lGauge, "Gauge" + i, typeof(UIWidget)).gameObject).ToArray();
        foreach (GameObject lFilled in lGauges)
        {
            Child(lFilled, "Fill", typeof(TweenScale));
        }
        Set(lBoostStart, "m_BoostStartGuages", lGauges);
        // The powers of outfits and boards, named after their store items.
        OutfitPowerManager lPowers = GameObject.Find("OutfitPowerManager").GetComponent<OutfitPowerManager>();
        lPowers.m_OutfitPowers = new System.Collections.Generic.List<OutfitPowerManager.OutfitPower> { Power("MiderelCharacter_Cool_Torso", eOutfitPower.MagnetTimer, 10),
            Power("MiderelCharacter_Cool_Headgear_Upgrade1", eOutfitPower.WingSuitTimer, 10) };
        lPowers.m_SkateboardPowers = new System.Collections.Generic.List<OutfitPowerManager.SkateboardPower> {
            new OutfitPowerManager.SkateboardPower("Skateboard01_Upgrade0", 0) { m_PowerType = eSkateboardPower.Invincibility },
            new OutfitPowerManager.SkateboardPower("Skateboard01_Upgrade1", 1) { m_PowerType = eSkateboardPower.JumpHeight } };
    }

    // A kind of pickup that a placeholder lays, collected when met or running for its time.
    private static Pickup Kind(string pName, ePickups pType, bool pCollect = false, float pDuration = 0f)
    {
        return new Pickup { m_Name = "Pickup_" + pName, m_Type = pType, m_Flags = Pickup.eFlags.PlaceholderPickup, m_Collect = pCollect, m_Duration = pDuration, m_UpgradeDuration = pDuration / 4f,
            m_PlaceholderPickupData = new PlaceholderPickupMgr.PickupData { identifier = pName, type = pType, unaffectedByGlobalInterval = true, modelPath = pType == ePickups.BoostStart ? null : "Prefabs/Pickups/" + pName + ".prefab" } };
    }

    // A curve through the values, evenly spread over the times 0 to 1.
    private static AnimationCurve Curve(params float[] pValues)
    {
        return new AnimationCurve(pValues.Select((lValue, i) => new Keyframe(i / (pValues.Length - 1f), lValue)).ToArray());
    }

    private static OutfitPowerManager.OutfitPower Power(string pItem, eOutfitPower pType, int pValue)
    {
        return new OutfitPowerManager.OutfitPower(pItem) { m_PowerType = pType, m_Value = pValue };
    }
}
