/*
 * Drives the in-run HUD for endless play: pickup timer bars, the distance popup, the friend-chase
 * marker, grind combo text, the running grind total and the score multiplier. Initialise fills
 * five AssetPools once, and every pooled GameObject handed out is recorded in _tokenLookup so
 * ReturnTokenToPool can give it back later, whether from tween-finished callbacks, DestroyCarrier
 * or EndGame. ShowMenu must run before the grind methods, because it caches the combo page, the
 * "RailScore" template and the multiplier label they all use. Update is a no-op while the screen
 * is inactive and otherwise pushes controller and UI state into the labels every frame.
 */
using System;
using System.Collections.Generic;
using FullInspector;
using EvneDor.MiderelTrollRace2.FriendChase;
using UnityEngine;

//HUD + Gui Buttons
public class HUDEndlessPage : UISingletonScreen<HUDEndlessPage>
{
	[SerializeField]
	private UILabel m_TotalGrindLabel;

	/// <summary>
	/// Text form of the current grind multiplier; set to "x1" whenever a combo starts or the grind
	/// total is reset.
	/// </summary>
	public string m_grindMultiplierValue = "x1";

	public UIGrid m_leftGrid;

	public UIGrid m_rightGrid;

	public Transform m_leftUI;

	public Transform m_rightUI;

	public Transform m_centerUI;

	public Transform m_grindPanel;

	public Transform m_assetPool;

	public GameObject m_pickupBar;

	public GameObject m_pickupBarSmall;

	public GameObject m_pickupBarNoSkateboards;

	public GameObject m_distancePopup;

	public GameObject m_friendChasePrefab;

	public GameObject m_tokenHUDRef;

	public GameObject m_grindScoreCarrier;

	public GameObject m_subScoreCarrier;

	public Color m_grindManualColour;

	public Color m_grindManualColourUrgent;

	public UIWidget m_tickerWiggle;

	public GameObject m_EveryplayButton;

	public GameObject m_FriendChaseAnchor;

	/// <summary>
	/// Tween group index that CreateTempToast plays on the grind panel.
	/// </summary>
	public int tempAnimTest;

	private GrindComboPage m_GrindComboPage;

    [HideInInspector]
    public FriendChaser _friendChaser;
    
    /// <summary>
    /// Animated running grind total shown in m_TotalGrindLabel; QueueGrindScore adds to it, Update
    /// advances it each frame and the anim-end callbacks and EndGame reset it.
    /// </summary>
    private UIUtil.TimedIntScoreUpdate _grindScoreUpdater = new UIUtil.TimedIntScoreUpdate(0.5f, 0);

    /// <summary>
    /// Animated multiplier count; while it is not complete Update shows its value, afterwards the
    /// controller's real multiplier.
    /// </summary>
    private UIUtil.TimedIntScoreUpdate _scoreMultiplierUpdater = new UIUtil.TimedIntScoreUpdate(3f, 0);
    

    private GameObject _friendChaseInstance;

    /// <summary>
    /// Hidden "RailScore" template under the combo page; carriers are attached to its parent and
    /// use it as their clone, so it must be found in ShowMenu before any carrier spawns.
    /// </summary>
    private Transform _grindScoreCurrent;

	private UILabel _scoreMultiplier;

	/// <summary>
	/// Index of the next combo label slot to fill; GrindComboMultiplier advances it modulo the
	/// label count and GrindComboReset sets it back to 0.
	/// </summary>
	private int m_GrindComboSide;

	/// <summary>
	/// Last "CoolWord" number shown, kept so the next pick differs; -1 means none yet.
	/// </summary>
	private int m_RandLast = -1;

	/// <summary>
	/// Carrier for the rail being ground right now, or null between rails.
	/// </summary>
	private GrindScoreCarrier _currentGrindScoreCarrier;

	/// <summary>
	/// Tween group indices played on m_grindPanel through UIUtil.PlayTweenGroup.
	/// </summary>
	private const int kGrindAnimIn = 0;

	private const int kGrindAnimOut = 1;

	private const int kGrindAnimOutFail = 2;

	private const int kGrindMultiplierPulse = 5;

	private const int kGrindScorePulse = 6;

	//Audio
	[HeaderAttribute("Audio")]
	public AudioClip m_distanceIn;
	
	public AudioClip m_distanceOut;

	//Power Pools
	private AssetPool _pickupPool;

	private AssetPool _pickupPoolSmall;

	private AssetPool _pickupPoolNoSkateboard;

	private AssetPool _grindScoreCarrierPool;

	private AssetPool _subScoreCarrierPool;

    private GameObject _distanceInstance;

	//power vars
	private UISprite noSkateboardSprite;

	private bool m_EndlessHudEnabled = true;

	/// <summary>
	/// Score gap to the chased friend as reported by the chaser, or -1 when no chaser has been
	/// created (tutorial still running).
	/// </summary>
	public int m_FriendScore
	{
		get
		{
			
		    return _friendChaser != null ? _friendChaser.DisplayableScoreDifference : -1;
		}
	}

	/// <summary>
	/// Times of recent skateboard requests, trimmed to the last noSkateboardUpsellTimeWindow
	/// seconds by ShowNoSkateboards.
	/// </summary>
	private List<DateTime> mSkateboardRequestTime = new List<DateTime>();
	/// <summary>
	/// Window in seconds and number of requests within it needed to open the skateboard upsell
	/// popup.
	/// </summary>
	public int noSkateboardUpsellTimeWindow = 10;
	public int noSkateboardUpsellDoubleTapCount = 2;

    protected override string m_ScreenName
    {
        get
        {
            return "HUDInternal";
        }
    }

    //Called when Hud first setup, i.e. the screen is not active.
    public override void ShowMenu()
	{
		base.ShowMenu();
		// The page is looked up from the UI panels if not cached, then replaced by the panel
		// DisplayPanel returns after showing it.
		if (m_GrindComboPage == null)
		{
            m_GrindComboPage = UI.Instance.GetPanel("GrindCombo").GetComponent<GrindComboPage>();
		}
        m_GrindComboPage = DisplayPanel("GrindCombo", true).GetComponent<GrindComboPage>();
        _grindScoreCurrent = Transform_FindInChildren.FindInChildren(m_GrindComboPage.transform, "RailScore");
        _grindScoreCurrent.gameObject.SetActive(false);
        _scoreMultiplier = GetLabel("ManagedLabel ScoreMultiplier");
		_scoreMultiplier.GetComponent<TweenColor>().enabled = false;
		// During the tutorial only the right group is shown and no friend chaser is made;
		// TutorialComplete later shows the other two groups.
		if (!GameController.Instance.tutorialComplete)
		{
			m_leftUI.gameObject.SetActive(false);
			m_centerUI.gameObject.SetActive(false);
			m_rightUI.gameObject.SetActive(true);
		}
		else
		{
			m_leftUI.gameObject.SetActive(true);
			m_centerUI.gameObject.SetActive(true);
			m_rightUI.gameObject.SetActive(true);
			InitFriendChaser();
		}
		// Stops the grind panel's tweens so nothing plays until a combo starts.
		UIUtil.DisableAllTweens(m_grindPanel.gameObject);
	}

	public override void HideMenu()
	{
		base.HideMenu();
		// Detaches any friend-chase marker before the combo page is hidden.
		FriendChaseHideDone();
		m_GrindComboPage.gameObject.SetActive(false);
	}

	// Use this for initialization
	public override void Start()
	{
		base.Start();
	}

	/// <summary>
	/// Must run before any pickup bar, carrier or no-skateboard bar is requested, since those Take
	/// from these pools; the second argument is the count each pool is built with.
	/// </summary>
	public void Initialise()
	{
		//create a bank of component pickup bars
		_pickupPool = new AssetPool(m_pickupBar, 10, m_assetPool);
		PopulateAssetPool(_pickupPool);
		_pickupPoolSmall = new AssetPool(m_pickupBarSmall, 2, m_assetPool);
		PopulateAssetPool(_pickupPoolSmall);
		_pickupPoolNoSkateboard = new AssetPool(m_pickupBarNoSkateboards, 2, m_assetPool);
		PopulateAssetPool(_pickupPoolNoSkateboard);
        _grindScoreCarrierPool = new AssetPool(m_grindScoreCarrier, 5, m_assetPool);
        PopulateAssetPool(_grindScoreCarrierPool);
        _subScoreCarrierPool = new AssetPool(m_subScoreCarrier, 5, m_assetPool);
        PopulateAssetPool(_subScoreCarrierPool);
	}

    private void PopulateAssetPool(AssetPool _pickupPool)
    {
        //Populate the pool of Pickup components
        bool _finished = false;
        // Steps the pool until UpdateInstanceCountNextStep returns false, so the whole pool is
        // built in this one call rather than over several frames.
        while (!_finished)
        {
            _finished = !_pickupPool.UpdateInstanceCountNextStep();
        }
    }

	internal void EndGame()
	{
		m_grindPanel.gameObject.SetActive(false);
		m_rightGrid.GetComponent<TweenPosition>().ResetToBeginning();
        
        // The popup may still be waiting for its out-sound; the pending Invoke is cancelled and
        // the popup detached so it does not linger into the next run.
        if (_distanceInstance != null)
        {
            CancelInvoke("DistanceOut");
            _distanceInstance.SetActive(false);
            _distanceInstance.transform.parent = null;
        }

        // Clears both animated counters and the grind label so the next run starts from zero and
        // "x1".
        _scoreMultiplierUpdater.Reset();
		_grindScoreUpdater.Reset();
		m_grindMultiplierValue = "x1";
        m_TotalGrindLabel.text = _grindScoreUpdater.GetCurrentValue().ToString();

		if (_currentGrindScoreCarrier != null)
		{
			ReturnTokenToPool(_currentGrindScoreCarrier.gameObject);
			_currentGrindScoreCarrier = null;
		}
        // Returns every pooled carrier still under the RailScore parent, e.g. sub-score carriers
        // that have not yet returned themselves; the template itself is skipped and children not
        // in _tokenLookup are left alone.
        for(int i =0; i < _grindScoreCurrent.parent.childCount; i++)
        {
            Transform _child = _grindScoreCurrent.parent.GetChild(i);
            if (_child != _grindScoreCurrent &&_tokenLookup.ContainsKey(_child.gameObject))
                ReturnTokenToPool(_child.gameObject);
        }
		// The combo reset runs before HideMenu, which hides the combo page.
		GrindComboReset();        
		HideMenu();
	}

    public void Update()
	{
		if (!IsScreenActive) 
			return;

		if (_friendChaser != null)
		{
            // These UI fields are read here because they are updated in code after the score
            // changes.
            _friendChaser.UpdateProgress((int)UiInstance.m_Score, (int)UiInstance.m_Coins, UiInstance.m_Distance);//Use these because they are updated via code after the score
		}

        if (_currentGrindScoreCarrier != null)
        {
            // Keeps the active carrier's number in step with the controller's running sub-grind
            // score every frame.
            _currentGrindScoreCarrier.m_score = MiderelController.Instance.SubGrindComboScore;
        }
        _grindScoreUpdater.Update();
        _scoreMultiplierUpdater.Update();
        m_TotalGrindLabel.text = _grindScoreUpdater.GetCurrentValue().ToString();

        if (_scoreMultiplierUpdater.IsComplete)
            _scoreMultiplier.text = "x" + MiderelController.Instance.CurrentScoreMultiplier;
        else
            _scoreMultiplier.text = "x" + _scoreMultiplierUpdater.GetCurrentValue();

		if (_friendChaseInstance != null)
		{
            _friendChaseInstance.GetComponent<FriendChaserController>().SetProgress((int)UiInstance.m_Score);
        }

		// Shows the Everyplay button only while a recording is running, toggling it whenever the
		// active state and recording state disagree.
		if (MiderelVideoRecorder.Instance.IsEveryplaySupported && (m_EveryplayButton != null))
		{
			if (m_EveryplayButton.activeInHierarchy)
			{
				if (!MiderelVideoRecorder.Instance.IsRecording)
					m_EveryplayButton.SetActive(false);
			}
			else
			{
				if (MiderelVideoRecorder.Instance.IsRecording)
					m_EveryplayButton.SetActive(true);
			}
		}
	}

	internal void UpdatePickups()
	{
		//set this flag to true and the NGUI grid will sort itself out in the next update
		m_leftGrid.repositionNow = true;
	}
	
	/// <summary>
	/// Removes any SpringPosition on every pickup grid child so UIGrid repositioning is the only
	/// thing moving them.
	/// </summary>
	private void ClearPickupPositionTweens()
	{
		//remove the instant position tweener so that it can live in harmony with NGUI
		for (int i = 0 ; i < m_leftGrid.transform.childCount ; ++i)
		{
			SpringPosition pos = m_leftGrid.GetChild(i).GetComponent<SpringPosition>();
			if (pos != null)
				Destroy(pos);
		}
	}

    /// <summary>
    /// Takes a bar from the pickup pool, registers it for return, resets its tweens and alpha left
    /// over from its last use, then attaches it to the left grid at full progress.
    /// </summary>
    internal PickupBar CreatePickupBar(global::ePickups lPickup, float lTime)
    {
        var token = _pickupPool.Take();
        // Dictionary.Add throws if this GameObject is already registered, so a bar must be
        // returned before it can be taken again.
        _tokenLookup.Add(token.assetGameObject, token);
        //remove the instant position tweener so that it can live in harmony with NGUI
		SpringPosition moveTo = token.assetGameObject.GetComponent<SpringPosition>();
		if (moveTo != null)
			Destroy(moveTo);

        PickupBar pickup = token.GetCachedComponent<PickupBar>();
        pickup.tweenPosition.onFinished.Clear();
        pickup.tweenPosition.ResetToBeginning();
        pickup.tweenAlpha.ResetToBeginning();
        pickup.tweenAlpha.enabled = false;
        pickup.tweenAlpha.gameObject.GetComponent<UIWidget>().alpha = 1f;//reset alpha

        ClearPickupPositionTweens();

		token.assetGameObject.SetActive(true);
		Generic.ObjectAttach(token.assetGameObject.transform, m_leftGrid.transform);
		m_leftGrid.repositionNow = true;

		pickup.progress = 1f;

		//adjust some pickups for sharing sprites etc
		ePickups pickupSprite = (lPickup == ePickups.BoostStart) ? ePickups.Rocket : lPickup;

		UI.Instance.SetSprite(pickup.icon, string.Format("Icon_Graphic_{0}", pickupSprite));

		if (lPickup == ePickups.Skateboard)
		{
			pickup.quantity.text = UI.Instance.m_Skateboards.ToString();//just set them here for safety, as when we leave the screen and return this gets lost
		}
		else 
		{
			pickup.quantity.text = "";
		}

		return pickup;
	}

	/// <summary>
	/// Runs as an onFinished callback of a bar's position tween; UITweener.current is that tween
	/// and its parent is the pooled root that gets returned.
	/// </summary>
	public void PickupBarOutComplete()
	{
        
        var _uiTweener = UITweener.current;
        _uiTweener.ResetToBeginning();
        // Unhooks itself so the next use of this pooled bar does not fire the callback twice.
        _uiTweener.RemoveOnFinished(new EventDelegate(PickupBarOutComplete));

        //we have to reset the alpha after the animation otherwise ngui will overwrite the png alpha
        TweenAlpha tweenAlpha = UITweener.current.transform.parent.gameObject.GetComponentInChildren<TweenAlpha>();
        
        if (tweenAlpha != null)
        {
            tweenAlpha.ResetToBeginning();
            tweenAlpha.enabled = false;
            tweenAlpha.GetComponent<UIWidget>().alpha = 1f;//reset alpha
        }
        //return the token to the pool
        ReturnTokenToPool(UITweener.current.transform.parent.gameObject);
		ClearPickupPositionTweens();
		m_leftGrid.repositionNow = true;
	}

	public void CreateTempToast()
	{
		UIUtil.PlayTweenGroup(m_grindPanel.gameObject, tempAnimTest);
	}

	/// <summary>
	/// Reuses one popup instance for every call; the label shows the distance cut down to whole
	/// metres, e.g. 1234.9 gives 1234.
	/// </summary>
	internal void ShowDistance(float lDistance)
	{
        if (_distanceInstance == null)
        {
            _distanceInstance = Instantiate(m_distancePopup) as GameObject;
        }
		var _label = Transform_FindInChildren.FindInChildren(_distanceInstance.transform, "Label").GetComponent<UILabel>();
		_label.text = string.Format(LocalisationManager.Instance.GetLocalisation("X_Metres"), (int)lDistance);
		TweenPosition[] tweens = _distanceInstance.transform.GetChild(0).GetComponents<TweenPosition>();
		// The hide callback is tied to the last TweenPosition on the popup's first child, and it
		// detaches the popup when that tween finishes.
		tweens[tweens.Length - 1].AddOnFinished(new EventDelegate.Callback(DistanceAnimFinished));

		Generic.ObjectAttach(_distanceInstance.transform, m_rightGrid.transform);
		_distanceInstance.SetActive(true);
		m_rightGrid.repositionNow = true;
		AudioPoolManager.Instance.PlayClip(m_distanceIn, 1f, false, 1f);

		// The out-sound plays two seconds after the in-sound; EndGame cancels it if the run ends
		// first.
		Invoke("DistanceOut", 2f);
	}

	void DistanceOut()
	{
		AudioPoolManager.Instance.PlayClip(m_distanceOut, 1f, false, 1f);
	}

	void DistanceAnimFinished()
	{
        _distanceInstance.SetActive(false);
        _distanceInstance.transform.parent = null;
	}

	private void InitFriendChaser()
	{
	    // An active friend challenge gives a challenge-specific chaser, otherwise a plain one;
	    // both report show and hide requests through the events wired below.
	    _friendChaser = ChallengeManager.Instance.ActiveFriendChallenge != null ? new FriendChallengeChaser(ChallengeManager.Instance.ActiveFriendChallenge) : new FriendChaser();
	    _friendChaser.OnShouldHideFriendChase += FriendChaseHideCallback;
		_friendChaser.OnShouldShowFriendChase += FriendChaseShowCallback;
		_friendChaser.UpdateProgress(0, 0, 0);
	}

	/// <summary>
	/// Destroys any previous marker so only one exists, builds a new one from the friend's score
	/// and the current score, and keeps it inactive until it is parked on the anchor.
	/// </summary>
	public void FriendChaseShowCallback(FriendChaseScore lFriendChaseScore)
	{
		if (_friendChaseInstance != null)
		{
			DestroyImmediate(_friendChaseInstance);
			_friendChaseInstance = null;
		}

	
		//set the parent to the right ui grid
		_friendChaseInstance = Instantiate(m_friendChasePrefab) as GameObject;
		FriendChaserController lChaser = _friendChaseInstance.GetComponent<FriendChaserController>();
		_friendChaseInstance.gameObject.SetActive(false);
		lChaser.Init(lFriendChaseScore.Score, (int)UiInstance.m_Score);
		FriendChaseShowReadyCallback();
	}

	public void FriendChaseShowReadyCallback()
	{
		Generic.ObjectAttach(_friendChaseInstance.transform, m_FriendChaseAnchor.transform);
		m_rightGrid.Reposition();
		_friendChaseInstance.gameObject.SetActive(true);
	}	

	/// <summary>
	/// Plays the marker's slide in reverse and detaches it through FriendChaseHideDone when that
	/// finishes; nothing happens if no marker exists.
	/// </summary>
	public void FriendChaseHideCallback()
	{
		if (_friendChaseInstance == null)
			return;

		TweenPosition lTweenPosition = _friendChaseInstance.transform.Find("Transform").GetComponent<TweenPosition>();
		lTweenPosition.PlayReverse();
		lTweenPosition.AddOnFinished(FriendChaseHideDone);
	}

	private void FriendChaseHideDone()
	{
		if (_friendChaseInstance != null)
		{
			_friendChaseInstance.gameObject.SetActive(false);
			_friendChaseInstance.transform.parent = null;

			// Unhooks this callback so the next reverse play does not run it again.
			_friendChaseInstance.transform.Find("Transform").GetComponent<TweenPosition>().RemoveOnFinished(new EventDelegate(FriendChaseHideDone));
		}
	}

	/// <summary>
	/// Clears old combo labels, shows the grind panel with its intro tweens and slides the right
	/// grid and friend anchor in at once; GrindComboEnd reverses the anchor after a 0.7 s delay.
	/// </summary>
	public void GrindComboStart()
	{
		GrindComboReset();
		m_grindMultiplierValue = "x1";
		m_grindPanel.gameObject.SetActive(true);
		UIUtil.PlayTweenGroup(m_grindPanel.gameObject, kGrindAnimIn);

		m_rightGrid.GetComponent<TweenPosition>().PlayForward();

		//lerp panel in
		TweenPosition tween = m_FriendChaseAnchor.GetComponent<TweenPosition>();
		tween.delay = 0f;
		tween.PlayForward();


	}

	/// <summary>
	/// Returns the existing carrier if a rail is already tracked, otherwise takes a fresh one
	/// seeded with the current sub-grind distance; returns null if there is no carrier and no
	/// RailScore template.
	/// </summary>
	private GrindScoreCarrier SpawnGrindScore()
	{
		if (_currentGrindScoreCarrier == null && _grindScoreCurrent != null)
		{

			//pick a carrier out of the pool
		    var token = _grindScoreCarrierPool.Take();
            _tokenLookup.Add(token.assetGameObject, token);
			GameObject carrier = token.assetGameObject;
		    carrier.SetActive(true);
			Generic.ObjectAttach(carrier.transform, _grindScoreCurrent.parent);
			GrindScoreCarrier carry = carrier.GetComponent<GrindScoreCarrier>();
			carry.m_clone = _grindScoreCurrent;
			carry.m_target = m_TotalGrindLabel.transform;
            carry.m_score = UI.Instance.m_SubGrindDistance;
            carry.ResetPhysics();

			return carrier.GetComponent<GrindScoreCarrier>();
		}
		return _currentGrindScoreCarrier;
	}

    /// <summary>
    /// Each call takes a new carrier from the sub-score pool that stays registered in _tokenLookup
    /// until returned, for example through DestroyCarrier or EndGame.
    /// </summary>
    public void SpawnSubScore(int lScore)
    {
        if (_grindScoreCurrent != null)
        {
            var token = _subScoreCarrierPool.Take();
            _tokenLookup.Add(token.assetGameObject, token);

            GameObject carrier = token.assetGameObject;
            carrier.SetActive(true);
            Generic.ObjectAttach(carrier.transform, _grindScoreCurrent.parent);
            GrindScoreCarrier carry = carrier.GetComponent<GrindScoreCarrier>();
            carry.m_clone = _grindScoreCurrent;
            carry.m_target = m_TotalGrindLabel.transform;
            carry.m_score = lScore;
            carry.ResetPhysics();
            carry.SpotScore();
        }
    }

	public void GrindComboEnd(bool lFail)
	{
		if(lFail)
			UIUtil.PlayTweenGroup(m_grindPanel.gameObject, kGrindAnimOutFail);
		else
			UIUtil.PlayTweenGroup(m_grindPanel.gameObject, kGrindAnimOut);

		if (_currentGrindScoreCarrier != null)
		{
			_currentGrindScoreCarrier.FinishAnimation();
			_currentGrindScoreCarrier = null;
		}	

		//lerp panel out
		TweenPosition tween = m_FriendChaseAnchor.GetComponent<TweenPosition>();
		tween.delay = 0.7f;
		tween.PlayReverse();
	}

	/// <summary>
	/// Multipliers of 2 or more fill the next label slot and move the slot on; every fifth
	/// multiplier also fills a second slot with a random cool word; a multiplier of 1 always uses
	/// slot 7 for the "Grind" text.
	/// </summary>
	public void GrindComboMultiplier(int lMultiplier)
	{
		if (lMultiplier >= 2)
		{
			m_grindMultiplierValue = string.Format("x{0}", lMultiplier.ToString());
			UIUtil.PlayTweenGroup(m_grindPanel.gameObject, kGrindMultiplierPulse);
            UI.Instance.m_GrindComboLabel[m_GrindComboSide].text = string.Format("x{0}", lMultiplier.ToString());
            // Colour blend weight is multiplier divided by m_ComboColorScale, clamped by
            // Color.Lerp to 0..1; with a scale of 10 a multiplier of 5 sits halfway between start
            // and end colours.
            UI.Instance.m_GrindComboLabel[m_GrindComboSide].gradientBottom = Color.Lerp(UI.Instance.m_ComboStartColor, UI.Instance.m_ComboEndColor, (1f / (float)UI.Instance.m_ComboColorScale) * lMultiplier);
            UI.Instance.m_GrindComboLabel[m_GrindComboSide].color = Color.Lerp(UI.Instance.m_ComboStartColor, UI.Instance.m_ComboEndColor, (1f / (float)UI.Instance.m_ComboColorScale) * lMultiplier);
            m_GrindComboPage.grindCombos[m_GrindComboSide].SetActive(true);
            // Wraps round the labels, e.g. with 8 labels slot 7 is followed by slot 0, so older
            // slots get overwritten.
            m_GrindComboSide = ((m_GrindComboSide + 1) % UI.Instance.m_GrindComboLabel.Length);

			if (lMultiplier % 5 == 0)
			{
				int _randNext = m_RandLast;
				// Random.Range with ints excludes the upper bound, giving 1 to 10; the loop
				// repeats until it differs from the previous word, and on the first pick (-1) it
				// runs once.
				while(_randNext == m_RandLast)
				{
				    _randNext = UnityEngine.Random.Range(1, 11);
				}
                m_RandLast = _randNext;
                UI.Instance.m_GrindComboLabel[m_GrindComboSide].text = LocalisationManager.Instance.GetLocalisation(string.Format("CoolWord{0}", _randNext)).ToUpper();
                UI.Instance.m_GrindComboLabel[m_GrindComboSide].gradientBottom = Color.Lerp(UI.Instance.m_ComboStartColor, UI.Instance.m_ComboEndColor, (1f / (float)UI.Instance.m_ComboColorScale) * lMultiplier);
                UI.Instance.m_GrindComboLabel[m_GrindComboSide].color = Color.Lerp(UI.Instance.m_ComboStartColor, UI.Instance.m_ComboEndColor, (1f / (float)UI.Instance.m_ComboColorScale) * lMultiplier);
                m_GrindComboPage.grindCombos[m_GrindComboSide].SetActive(true);
                m_GrindComboSide = ((m_GrindComboSide + 1) % UI.Instance.m_GrindComboLabel.Length);
			}
		}
		else if (lMultiplier == 1)
		{
			//Its a grind!
			UI.Instance.m_GrindComboLabel[7].text = LocalisationManager.Instance.GetLocalisation("Grind");
            UI.Instance.m_GrindComboLabel[7].gradientBottom = UI.Instance.m_ComboStartColor;
            UI.Instance.m_GrindComboLabel[7].color = UI.Instance.m_ComboStartColor;
            m_GrindComboPage.grindCombos[7].SetActive(true);
		}
	}

	private void GrindComboReset()
	{
		m_GrindComboSide = 0;
        UI.Instance.m_GrindDistance = 0;
		// Hides one combo object per label, so grindCombos must have at least as many entries as
		// m_GrindComboLabel.
		for (int i = 0 ; i < UI.Instance.m_GrindComboLabel.Length; ++i)
		{
            m_GrindComboPage.grindCombos[i].SetActive(false);
		}

		//Grind manual
		UISprite sprite = GetSprite("ManagedSprite GrindManual");
		sprite.fillAmount = 1f;
		sprite.color = m_grindManualColour;
		// Full progress gives Lerp(24,114,1) = 114, clamped to 83, the same angle
		// GrindManualProgress gives at progress 1.
		m_tickerWiggle.transform.localEulerAngles = new Vector3(0f, 0f, Mathf.Min(Mathf.Lerp(24f, 114f, 1f), 83f));//83 is the max western value we can allow
	}

	/// <summary>
	/// Sets the manual meter fill and turns it urgent below 0.25; the ticker angle is 24 at
	/// progress 0, 69 at 0.5 and stays at the 83 cap from about 0.66 upward.
	/// </summary>
	public void GrindManualProgress(float lProgress)
	{
		UISprite sprite = GetSprite("ManagedSprite GrindManual");
		sprite.fillAmount = lProgress;
		sprite.color = lProgress < 0.25f ? m_grindManualColourUrgent : m_grindManualColour;
		m_tickerWiggle.transform.localEulerAngles = new Vector3(0f, 0f, Mathf.Min(Mathf.Lerp(24f, 114f, lProgress), 83f));//83 is the max western value we can allow
	}

	public void GrindNewRail()
	{
		//Grinding Display
		_currentGrindScoreCarrier = SpawnGrindScore();
	}

	public void GrindReset()
	{
	}

	public void GrindManualEnabled(bool lState)
	{
	}

	public void GrindEnd()
	{
		if (_currentGrindScoreCarrier == null)
			return;
		_currentGrindScoreCarrier.FinishAnimation();
		_currentGrindScoreCarrier = null;
	}

	/// <summary>
	/// Adds to the animated total rather than the score; the points reach the score only in
	/// GrindSuccessAnimEnd.
	/// </summary>
	public void QueueGrindScore(int lSubScore)
	{
		_grindScoreUpdater.IncrementScore(lSubScore);
		UIUtil.PlayTweenGroup(m_grindPanel.gameObject, kGrindScorePulse);
	}

	public void QueueSpotScore(int lSubScore)
	{
		UI.Instance.AddScore(lSubScore);
	}

	public void TutorialComplete()
	{
		m_leftUI.gameObject.SetActive(true);
		m_centerUI.gameObject.SetActive(true);
		m_rightUI.gameObject.SetActive(true);
	}

	/// <summary>
	/// Banks the value the grind updater reports into the score, then clears it and pulses the
	/// score label.
	/// </summary>
	public void GrindSuccessAnimEnd()
	{
        UI.Instance.AddScore(_grindScoreUpdater.GetCurrentValue());
		_grindScoreUpdater.Reset();
		m_grindMultiplierValue = "x1";
		m_TotalGrindLabel.text = _grindScoreUpdater.GetCurrentValue().ToString();
		UIUtil.PlayTweenGroup(GetLabel("ManagedLabel HUDScore").gameObject, 0);
	}

	/// <summary>
	/// On a failed grind the total is cleared without being added to the score.
	/// </summary>
	public void GrindFailAnimEnd()
	{
        _grindScoreUpdater.Reset();
		m_grindMultiplierValue = "x1";
        m_TotalGrindLabel.text = _grindScoreUpdater.GetCurrentValue().ToString();
	}

	public void GrindMultiplierAnimDone()
	{
	}

	public void GrindComboMeterOffScreenCallback()
	{
		m_rightGrid.GetComponent<TweenPosition>().PlayReverse();
	}

	/// <summary>
	/// Seeds the updater with the controller's current multiplier before both are raised, so the
	/// label counts from the old value, e.g. x3 up to x5 when i is 2, and Update switches to the
	/// real value once the count is complete.
	/// </summary>
	public void AddToScoreMultiplier(int i)
	{
        _scoreMultiplierUpdater.SetCurrentScore(MiderelController.Instance.CurrentScoreMultiplier);
        MiderelController.Instance.IncrementSessionScoreMultiplier(i);

	    _scoreMultiplierUpdater.IncrementScore(i);
        var _col = _scoreMultiplier.GetComponent<TweenColor>();
        _col.PlayForward();
    }

    /// <summary>
    /// Logs each request and drops entries older than the window; with a 10 s window and a count of
    /// 2, taps at 0 s and 4 s open the upsell, while taps 12 s apart do not.
    /// </summary>
    internal void ShowNoSkateboards()
    {
        mSkateboardRequestTime.Add(FuzzNetTime.UtcNow);

        mSkateboardRequestTime.RemoveAll(x => x <  FuzzNetTime.UtcNow.AddSeconds(-noSkateboardUpsellTimeWindow));
        

        if (mSkateboardRequestTime.Count >= noSkateboardUpsellDoubleTapCount)
        {
            DisplayNoSkateboardsPopup();
        }

        // Only one no-skateboard bar is shown at a time; later requests within its two seconds are
        // still counted above but make no new bar.
        if (noSkateboardSprite != null)
			return;
	    var _token = _pickupPoolNoSkateboard.Take();
        _tokenLookup.Add(_token.assetGameObject, _token);
        //create a new prefab, or pull from the cache the new no-skateboard bar
        GameObject _go = _token.assetGameObject;
		_go.SetActive(true);

		//remove the position tweener so NGUI can take over
		SpringPosition moveTo = _go.GetComponent<SpringPosition>();
		if (moveTo != null)
			Destroy(moveTo);

		ClearPickupPositionTweens();
		Generic.ObjectAttach(_go.transform, m_leftGrid.transform);
		m_leftGrid.repositionNow = true;

		//set the init state of the pickup
		UISprite circle = Transform_FindInChildren.FindInChildren(_go.transform, "Progress").GetComponent<UISprite>();
		circle.fillAmount = 0f;
		UISprite icon = Transform_FindInChildren.FindInChildren(_go.transform, "Sprite Icon").GetComponent<UISprite>();
        UI.Instance.SetSprite(icon, "Icon_Graphic_Skateboard");
		UILabel quant = Transform_FindInChildren.FindInChildren(_go.transform, "Quantity").GetComponent<UILabel>();
		quant.text = UI.Instance.m_Skateboards.ToString();

		//and set it all going
		TweenPosition postween = _go.transform.GetComponentInChildren<TweenPosition>();
        // Playing forward then resetting puts the reused tween back at its start state before it
        // is enabled.
        postween.PlayForward();//reset for new instance
        postween.ResetToBeginning();
        postween.enabled = true;
		TweenAlpha alphatween = _go.transform.GetComponentInChildren<TweenAlpha>();
        alphatween.PlayForward();//reset for new instance
        alphatween.ResetToBeginning();//start animation state
        alphatween.enabled = true;

		noSkateboardSprite = circle;
		// After two seconds RemoveNoSkateboard slides the bar out and returns it to the pool.
		Invoke("RemoveNoSkateboard", 2f);
    }

    private void DisplayNoSkateboardsPopup()
    {
        UISingletonScreen<SkateboardUpsellPopup>.Instance.ShowMenuWhenReady();
    }

    void RemoveNoSkateboard()
	{
		// The progress sprite's parent holds the slide tween; reversing it hooks
		// PickupBarOutComplete, which returns the bar to the pool, and clearing the field allows a
		// new bar.
		TweenPosition lPosition = noSkateboardSprite.transform.parent.GetComponent<TweenPosition>();
		lPosition.AddOnFinished(PickupBarOutComplete);
		lPosition.PlayReverse();
		lPosition.ResetToBeginning();
        lPosition.enabled = true;
		noSkateboardSprite = null;

	}

    internal void DestroyCarrier(GameObject gameObject)
    {
        ReturnTokenToPool(gameObject);
    }

    private Dictionary<GameObject, AssetToken> _tokenLookup = new Dictionary<GameObject, AssetToken>(); 
    /// <summary>
    /// Returns the token for a registered GameObject and forgets it; a GameObject that is not a
    /// registered pool root only logs an error.
    /// </summary>
    private void ReturnTokenToPool(GameObject gameObject)
    {
        if(_tokenLookup.ContainsKey(gameObject))
        {
            _tokenLookup[gameObject].Return();
            _tokenLookup.Remove(gameObject);
            return;
        }
        Debug.LogError("This should not error!! Was the gameobject the root of the pooled prefab? Or Has the gameobject already been returned? See Robin ");
    }

    /// <summary>
    /// Keys are copied to an array first because ReturnTokenToPool removes entries, and changing a
    /// Dictionary while enumerating it throws.
    /// </summary>
    public void ReturnAllTokensToPool()
    {
        var _arr = new GameObject[_tokenLookup.Count];

        int _index = 0;
        foreach (KeyValuePair<GameObject, AssetToken> _pair in _tokenLookup)
        {
            _arr[_index++] = _pair.Key;
        }
        for (_index = 0; _index < _arr.Length; _index++)
        {
            ReturnTokenToPool(_arr[_index]);
        }
    }

    private class AssetTokenLookup
    {
        public AssetToken token;
        public AssetPool pool;
    }

    public void ButtonPause()
    {
        UISingletonScreen<PauseMenu>.Instance.ShowMenu();
    }

    /// <summary>
    /// Opens the pause menu before the base back handling runs.
    /// </summary>
    protected override void BackButton()
    {
        ButtonPause();
		base.BackButton();
    }

	/// <summary>
	/// Turns player controls off and prepares the purchase tutorial screen.
	/// </summary>
	public void LockControls()
	{
        MiderelController.Instance.ControlState = MiderelController.eControlState.Off;
        UISingletonScreen<PurchaseTutorial>.Instance.SetupTutorialUI();
	}
    
}
