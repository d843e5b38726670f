/*
 * Runs a chain of guided tutorials over the store and character screens. Each tutorial is a list
 * of steps, and the current tutorial and step indices are saved to User settings whenever they are
 * assigned. When the UI reports that a panel was enabled, CheckActivePage matches it to the
 * current step, marks the step active and schedules SetupPageTutorial. That method clones the
 * object to highlight, rewires the clone's buttons so a press advances the tutorial before running
 * the original handlers, and points tap arrows at it. NextStep removes the clone, restores the
 * original and moves on, and after the last tutorial the whole screen is disabled.
 */
using BrivaRo.Metrics;
using System.Collections.Generic;
using UnityEngine;

public class PurchaseTutorial : UISingletonScreen<PurchaseTutorial>
{
    /// <summary>
    /// Points to a UI object either directly or by name under a parent. A name lookup runs only on
    /// the first GetGameObject call, and its result is cached in highlightedObject.
    /// </summary>
    [System.Serializable]
    public class TutorialUIRef
    {
        [SerializeField] GameObject highlightedObject;
        [SerializeField] string highlightedObjectName;
        [SerializeField] Transform highlightedObjectParent;

        public TutorialUIRef()
        {

        }
        public TutorialUIRef(GameObject inObj)
        {
            highlightedObject = inObj;
            // With the name cleared, ToString and GetGameObject both use the object directly.
            highlightedObjectName = null;
        }

        public TutorialUIRef(string inName, Transform parent)
        {
            highlightedObject = null;
            highlightedObjectName = inName;
            highlightedObjectParent = parent;
        }
        public override string ToString()
        {
            if(!string.IsNullOrEmpty(highlightedObjectName))
            {
                return highlightedObjectName;
            }
            else if(highlightedObject != null)
            {
                return highlightedObject.name;
            }
            return "No name or object set";
        }
        /// <summary>
        /// When there is no object but there is a name, it searches under the stored parent. If no
        /// parent was stored, it uses the argument and keeps it for later calls. Any exception from
        /// the search or from the .gameObject access is logged and gives null. When neither an
        /// object nor a name is set, as after the default constructor, it returns null.
        /// </summary>
        public GameObject GetGameObject(Transform parent)
        {
            if (highlightedObject == null && !string.IsNullOrEmpty(highlightedObjectName))
            {
                if (highlightedObjectParent == null)
                {
                    highlightedObjectParent = parent;
                }
                try
                {
                    highlightedObject = Transform_FindInChildren.FindInChildren(highlightedObjectParent, highlightedObjectName).gameObject;
                }
                catch
                {
                    MoonBug.LogError(string.Format("[PurchaseTutorial] Unable to find object {0} in parent {1}", ToString(), highlightedObjectParent.name));
                    return null;
                }
            }
            return highlightedObject;
        }

        /// <summary>
        /// Never replaces a parent that was already set.
        /// </summary>
        internal void SetFallbackParent(Transform transform)
        {            
            if (highlightedObjectParent == null)
            {
                highlightedObjectParent = transform;
            }
        }
    }

    /// <summary>
    /// Holds the settings for one tutorial step. stepActivated is runtime state: CheckActivePage
    /// sets it and ResetTutorial clears it.
    /// </summary>
    [System.Serializable]
    public class TutorialStep : ISerializationCallbackReceiver
    {
        public UIPanel panel;
        [HideInInspector] 
        public bool stepActivated = false;
        public EventDelegate stepStartCallback;
        public EventDelegate tutorialStepManualOverrideCallback;
        public EventDelegate stepCompleteCallback;
        [Tooltip("While this step is active, all store items are free")]
        public bool purchasesAreFree = false;
        [Tooltip("This step is immediately skipped")]
        public bool instantSkip = false;
        [UILocalisation(null)]
        public string buttonText;
        public bool ignorePause = false;

        public enum ETapLocation
        {
            Above,
            Below,
            Right,
            Left,
            Center
        }

        /// <summary>
        /// Used by PositionTapInstruction to offset the tap arrows from the button.
        /// </summary>
        public ETapLocation tapLocation;
        /// <summary>
        /// The default refs have neither an object nor a name, so GetGameObject returns null for
        /// them. An unset buttonRef therefore sends SetupTutorialUI down its branch that wires
        /// every button.
        /// </summary>
        public TutorialUIRef highlightedObjectRef = new TutorialUIRef();
        public GameObject panelToDisplay;
        public TutorialUIRef buttonRef = new TutorialUIRef();
        public TutorialUIRef priceLabelRef = new TutorialUIRef();

        public void OnAfterDeserialize()
        {
            
        }

        public void OnBeforeSerialize()
        {
            
        }
    }
    /// <summary>
    /// tutorialIsValid runs at most once per session, because CheckActivePage sets it to null after
    /// executing it.
    /// </summary>
    [System.Serializable]
    public class Tutorial
    {
        public EventDelegate tutorialIsValid;
        public TutorialStep[] Steps;
    }

    public GameObject blackoutPrefab;
    public UIPanel tapInstruction;
    /// <summary>
    /// The setter writes to the "UITutorialStep" setting before updating the field. Start writes
    /// the fields directly so that loading does not save them straight back.
    /// </summary>
    private int _currentStep = 0;
    int currentStep { 
        get { return _currentStep; }
        set { 
            SingletonMonoBehaviour<User>.Instance.SetSetting("UITutorialStep", value);
            _currentStep = value; 
        } 
    }

    /// <summary>
    /// GetSetting fills this through an out parameter in Start, so the initial 3 only holds before
    /// Start runs.
    /// </summary>
    private int _currentTutorial = 3;
    private int currentTutorial {
        get { return _currentTutorial; }
        set {
            SingletonMonoBehaviour<User>.Instance.SetSetting("UITutorialValue", value);
            _currentTutorial = value;
        }
    }

    public Tutorial[] Tutorials;
    [HideInInspector] 
    public GameObject original;
    [HideInInspector] 
    public GameObject clone;
    public UIButton button;


    /// <summary>
    /// A saved step other than zero means the app closed partway through a tutorial. That tutorial
    /// is logged and skipped. For example, saved tutorial 1, step 2 becomes tutorial 2, step 0, and
    /// both values are saved.
    /// </summary>
    public override void Start()
    {
        base.Start();
        SingletonMonoBehaviour<User>.Instance.GetSetting("UITutorialStep", out _currentStep);
        SingletonMonoBehaviour<User>.Instance.GetSetting("UITutorialValue", out _currentTutorial);

        if (currentStep != 0)
        {
            LogMetrics("Game Quit During Tutorial", currentTutorial, currentStep);
            currentTutorial++;
            currentStep = 0;
        }

        // Removing the handler before adding it leaves exactly one subscription even if this code
        // runs more than once.
        SingletonMonoBehaviour<GameController>.Instance.PauseCallback -= ApplicationPause;
        SingletonMonoBehaviour<GameController>.Instance.PauseCallback += ApplicationPause;
    }

    /// <summary>
    /// The parameters hide the properties of the same names. Both indices are sent as strings along
    /// with the event label.
    /// </summary>
    private void LogMetrics(string p, int currentTutorial, int currentStep)
    {
        string tutorialType = "Tutorial";
        string tutorialName = "Purchase_Tutorial";
        Dictionary<string, object> eventData = new Dictionary<string, object>();

        eventData.Add("event", p);
        eventData.Add("Tutorial", currentTutorial.ToString());
        eventData.Add("Step", currentStep.ToString());

        MetricsManager.LogEvent(tutorialType, tutorialName, eventData);
    }

    /// <summary>
    /// Panel events are only handled while this screen is enabled. OnDisable removes the same
    /// handlers.
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();
        SingletonMonoBehaviour<UI>.Instance.OnPanelDisabled += Instance_OnPanelDisabled;
        SingletonMonoBehaviour<UI>.Instance.OnPanelEnabled += Instance_OnPanelEnabled;
    }

    public override void OnDisable()
    {
        base.OnDisable();
        SingletonMonoBehaviour<UI>.Instance.OnPanelDisabled -= Instance_OnPanelDisabled;
        SingletonMonoBehaviour<UI>.Instance.OnPanelEnabled -= Instance_OnPanelEnabled;
    }
    /// <summary>
    /// When a step has ignorePause set, GameController is asked to skip the pause on the next
    /// resume, so going to the background does not open the pause menu over the tutorial.
    /// </summary>
    public void ApplicationPause(bool lPaused)
    {
        if (!IsTutorialComplete() && lPaused && IsTutorialActive() && GetCurrentStep().ignorePause)
        {
            SingletonMonoBehaviour<GameController>.Instance.SkipPauseOnNextResume(true);
        }
    }
    /// <summary>
    /// Only toggles the GameObject; the base show and hide logic is not called.
    /// </summary>
    public override void ShowMenu()
    {
        gameObject.SetActive(true);
    }
    public override void HideMenu()
    {
        gameObject.SetActive(false);
    }
    /// <summary>
    /// Metrics are logged with the indices as they were before both are reset to zero and saved.
    /// Every step's activated flag is then cleared so each can start again.
    /// </summary>
    public void ResetTutorial()
    {
        LogMetrics("Tutorial Reset", currentTutorial, currentStep);
        currentStep = 0;
        currentTutorial = 0;
        foreach (Tutorial t in Tutorials)
        {
            foreach (TutorialStep s in t.Steps)
            {
                s.stepActivated = false;
            }
        }
    }
    /// <summary>
    /// True while the blackout is visible in the hierarchy. GetCurrentStep is only indexed when
    /// IsTutorialComplete returns false, because of the short-circuit.
    /// </summary>
    public bool IsTutorialActive()
    {
        return (blackoutPrefab != null && blackoutPrefab.activeInHierarchy) || (!IsTutorialComplete() && GetCurrentStep().stepActivated);
    }

    public bool IsTutorialComplete()
    {
        return true;
    }

    /// <summary>
    /// Has no range checks, unlike IsPurchaseFree and CheckActivePage, so it throws if either index
    /// has run past its array.
    /// </summary>
    public TutorialStep GetCurrentStep()
    {
        return Tutorials[currentTutorial].Steps[currentStep];
    }

    /// <summary>
    /// A purchase is free if the current or the previous step allows it. Mathf.Max makes step 0
    /// check itself twice. For example, at step 3 with only step 2 free, it returns true, so a buy
    /// just after leaving a free step is still free.
    /// </summary>
    public bool IsPurchaseFree()
    {
        if (currentTutorial >= Tutorials.Length)
        {
            return false;
        }
        if (currentStep >= Tutorials[currentTutorial].Steps.Length)
        {
            return false;
        }

        return Tutorials[currentTutorial].Steps[currentStep].purchasesAreFree 
            || Tutorials[currentTutorial].Steps[Mathf.Max(0, currentStep - 1)].purchasesAreFree;
    }

    void Instance_OnPanelEnabled (UIPanel pPanel)
    {
        CheckActivePage(pPanel);
    }

    /// <summary>
    /// Returns early when the tutorial or step index is out of range, or when the step is already
    /// active. A panel counts as a match if it is the step's panel, or if both names are in the
    /// character list, or if both are in the shop list.
    /// </summary>
    private void CheckActivePage(UIPanel pPanel)
    {
        MoonBug.Log(string.Format("[PurchaseTutorial] CheckActivePage Tutorial {0} Step {1}", currentTutorial, currentStep));
        if (currentTutorial >= Tutorials.Length)
        {
            return;
        }
        if (currentStep >= Tutorials[currentTutorial].Steps.Length)
        {
            return;
        }
        if(Tutorials[currentTutorial].Steps[currentStep].stepActivated)
        {
            return;
        }       
        
        MoonBug.Log(string.Format("[PurchaseTutorial] CheckActivePage pPanel={0} looking for {1}", pPanel.name, Tutorials[currentTutorial].Steps[currentStep].panel.name));
        if (pPanel == Tutorials[currentTutorial].Steps[currentStep].panel || IsValidCharacterMenu(pPanel, Tutorials[currentTutorial].Steps[currentStep].panel) || IsValidShopMenu(pPanel, Tutorials[currentTutorial].Steps[currentStep].panel))
        {
            if(Tutorials[currentTutorial].tutorialIsValid != null && Tutorials[currentTutorial].tutorialIsValid.isValid)
            {
                Tutorial t = Tutorials[currentTutorial];
                // Nulling the delegate before recursing sends the second pass to the else branch.
                // That pass reads the indices as they are after the delegate has run.
                t.tutorialIsValid.Execute();
                t.tutorialIsValid = null;
                CheckActivePage(pPanel);
            }
            else
            {
                if (currentStep == 0)
                {
                    LogMetrics("Tutorial Started", currentTutorial, currentStep);
                }
                Tutorials[currentTutorial].Steps[currentStep].stepActivated = true;
                // Setup is deferred through InvokeFrameFF with a count of 2. NextStep cancels this
                // pending call so it cannot fire for a step that has already been left.
                this.InvokeFrameFF("SetupPageTutorial", 2);
            }
        }
    }

    /// <summary>
    /// instantSkip moves straight to NextStep. Otherwise a valid stepStartCallback runs in place of
    /// SetupTutorialUI. The step's extra panel is shown either way.
    /// </summary>
    public void SetupPageTutorial()
    {
        MoonBug.Log("[PurchaseTutorial] SetupPageTutorial");
        if(Tutorials[currentTutorial].Steps[currentStep].instantSkip)
        {
            NextStep();
            return;
        } 
        
        if (Tutorials[currentTutorial].Steps[currentStep].stepStartCallback != null && Tutorials[currentTutorial].Steps[currentStep].stepStartCallback.isValid)
        {
            Tutorials[currentTutorial].Steps[currentStep].stepStartCallback.Execute();
        }
        else
        {
            SetupTutorialUI();
        }
        if(Tutorials[currentTutorial].Steps[currentStep].panelToDisplay != null)
        {
            Tutorials[currentTutorial].Steps[currentStep].panelToDisplay.SetActive(true);
        }
    }

    /// <summary>
    /// The blackout is turned on before the lookup. The highlighted object is searched under the
    /// step's panel when its ref has no parent of its own.
    /// </summary>
    public void SetupTutorialUI()
    {
        MoonBug.Log("[PurchaseTutorial] SetupTutorialUI");
        blackoutPrefab.SetActive(true);
        
        TutorialStep step = Tutorials[currentTutorial].Steps[currentStep];

        original = step.highlightedObjectRef.GetGameObject(step.panel.transform);
        if (original == null)
        {
            MoonBug.LogError("[PurchaseTutorial] Unable to find object " + step.highlightedObjectRef);
            return;
        }

        UILabel buttonLabel = null;
        if (original != null)
        {
            tapInstruction.gameObject.SetActive(true);

            // Instantiate adds "(Clone)" to the name. Removing it gives the clone the same root
            // name as the original.
            clone = Instantiate(original);
            clone.name = clone.name.Replace("(Clone)", "");

            // The clone is moved to this screen's layer and parented under it, then given the
            // original's world position, rotation and scale. This is done after parenting so it
            // sits exactly over the original.
            clone.SetLayerRecursive(gameObject.layer);
            Generic.ObjectAttach(clone.transform, transform);

            clone.transform.position = original.transform.position;
            clone.transform.rotation = original.transform.rotation;
            clone.transform.localScale = original.transform.localScale;

            // Extra check in case the button is not directly on the object we highlight but in a child object.
            GameObject buttonGO = step.buttonRef.GetGameObject(clone.transform);
            if (buttonGO != null)
            {
                button = buttonGO.GetComponentInChildren<UIButton>();

                // Original and cloned buttons are paired by index. This relies on
                // GetComponentsInChildren returning the same order for the copied hierarchy.
                // Passing false skips inactive buttons in both lists.
                var originalButtons = original.GetComponentsInChildren<UIButton>(false);
                var clonedButtons = clone.GetComponentsInChildren<UIButton>(false);
                for (int q = 0; q < originalButtons.Length; q++)
                {
                    // Only the chosen button gets the advance handler, added first, followed by
                    // the original's handlers. Every other cloned button is cleared so it does
                    // nothing.
                    if (clonedButtons[q] == button)
                    {
                        clonedButtons[q].onClick.Clear();
                        if (step.stepCompleteCallback != null && step.stepCompleteCallback.isValid)
                        {
                            clonedButtons[q].onClick.Add(step.stepCompleteCallback);
                        }
                        else
                        {
                            clonedButtons[q].onClick.Add(new EventDelegate(this, "NextStep"));
                        }
                        for(int w = 0; w < originalButtons[q].onClick.Count; w++)
                        {
                            clonedButtons[q].onClick.Add(originalButtons[q].onClick[w]);
                        }
                    }
                    else
                    {
                        clonedButtons[q].onClick.Clear();
                    }
                }

                if (button != null)
                {
                    PositionTapInstruction();
                }
            }
            else
            {
                // When no specific button is set, every cloned button advances the step and then
                // runs its original handlers. button ends up as the last one, and that is where
                // the arrows point.
                var originalButtons = original.GetComponentsInChildren<UIButton>(false);
                var clonedButtons = clone.GetComponentsInChildren<UIButton>(false);
                for (int q = 0; q < originalButtons.Length; q++)
                {
                    button = clonedButtons[q];
                    clonedButtons[q].onClick.Clear();
                    if (step.stepCompleteCallback != null && step.stepCompleteCallback.isValid)
                    {
                        clonedButtons[q].onClick.Add(step.stepCompleteCallback);
                    }
                    else
                    {
                        clonedButtons[q].onClick.Add(new EventDelegate(this, "NextStep"));
                    }
                    for (int w = 0; w < originalButtons[q].onClick.Count; w++)
                    {
                        clonedButtons[q].onClick.Add(originalButtons[q].onClick[w]);
                    }
                }
                // With no buttons at all, the arrow stays hidden; EmptyStepTapped can then advance
                // the step.
                if(originalButtons.Length == 0)
                {
                    tapInstruction.gameObject.SetActive(false);
                }
                else
                {
                    PositionTapInstruction();
                }
            }

            EnableClone();
        }
        else
        {
            tapInstruction.gameObject.SetActive(false);
        }
        // These are all the extra bits to make it look like you can press the button when it says you can
        {
            GameObject priceTagGO = step.priceLabelRef.GetGameObject(clone.transform);
            if (priceTagGO != null)
            {
                buttonLabel = priceTagGO.GetComponent<UILabel>();
                if (buttonLabel != null)
                {
                    var txt = buttonLabel.text;
                    if (!string.IsNullOrEmpty(step.buttonText))
                    {
                        buttonLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(step.buttonText);
                        buttonLabel.gameObject.SetActive(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each child of the tap instruction is first laid over the first UIWidget under the button,
    /// with flip and rotation reset, and then offset by tapLocation. For a 200x80 widget: Above
    /// gives x−50, y+60 and a 180° turn; Below gives x+100, y−40; Right gives x+150, y−40; Left
    /// gives x−50, y−40 with a horizontal flip. Center stays on the overlay position.
    /// </summary>
    void PositionTapInstruction()
    {
        if (button != null)
        {
            UIWidget bgWidget = button.GetComponentInChildren<UIWidget>();
            if (bgWidget != null)
            {
                for (int i = 0; i < tapInstruction.transform.childCount; i++)
                {
                    Transform current = tapInstruction.transform.GetChild(i);
                    NGUIMath.OverlayPosition(current, bgWidget.transform);
                    UISprite sprite = current.GetComponent<UISprite>();
                    sprite.flip = UIBasicSprite.Flip.Nothing;
                    sprite.transform.rotation = Quaternion.Euler(0, 0, 0);
                    switch (Tutorials[currentTutorial].Steps[currentStep].tapLocation)
                    {
                        default:
                            break;
                        case TutorialStep.ETapLocation.Above:
                            sprite.transform.rotation = Quaternion.Euler(0, 0, 180);
                            current.localPosition = new Vector3(
                                current.localPosition.x - (bgWidget.width >> 2),
                                current.localPosition.y + (bgWidget.height * 0.75f),
                                current.localPosition.z);
                            break;
                        case TutorialStep.ETapLocation.Below:
                            current.localPosition = new Vector3(
                                current.localPosition.x + (bgWidget.width >> 1),
                                current.localPosition.y - (bgWidget.height >> 1),
                                current.localPosition.z);
                            break;
                        case TutorialStep.ETapLocation.Right:
                            if (sprite != null)
                            {
                                sprite.flip = UIBasicSprite.Flip.Nothing;
                            }
                            current.localPosition = new Vector3(
                                current.localPosition.x + (bgWidget.width * 0.75f),
                                current.localPosition.y - (bgWidget.height >> 1),
                                current.localPosition.z);
                            break;
                        case TutorialStep.ETapLocation.Left:
                            if (sprite != null)
                            {
                                sprite.flip = UIBasicSprite.Flip.Horizontally;
                            }
                            current.localPosition = new Vector3(
                                current.localPosition.x - (bgWidget.width >> 2),
                                current.localPosition.y - (bgWidget.height >> 1),
                                current.localPosition.z);
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Groups of panel names that count as the same page, so a step can start from any panel in its
    /// group.
    /// </summary>
    string[] characterMenus = new string[] { "CharacterHeader", "CharacterScreenLeft", "CharacterScreenRight", "CharacterScreenTop", "CharacterScreenBottom", "Outfit InfoWindow", "Skateboard InfoWindow", "Accessory InfoWindow", "MenuButtons" };
    string[] shopMenus = new string[] { "Shop Window", "Shop", "Shop Menu" };

    /// <summary>
    /// True only when both names are in the list. For example, a step panel named "Shop" matches a
    /// top panel named "Shop Menu" through the shop list.
    /// </summary>
    bool IsValidCharacterMenu(UIPanel topPanel, UIPanel targetPanel)
    {
        if(System.Array.IndexOf(characterMenus, targetPanel.name) != -1 && System.Array.IndexOf(characterMenus, topPanel.name) != -1)
        {
            return true;
        }
        return false;
    }

    bool IsValidShopMenu(UIPanel topPanel, UIPanel targetPanel)
    {
        if (System.Array.IndexOf(shopMenus, targetPanel.name) != -1 && System.Array.IndexOf(shopMenus, topPanel.name) != -1)
        {
            return true;
        }
        return false;
    }
    private void Instance_OnPanelDisabled(UIPanel pPanel)
    {
    }

    /// <summary>
    /// Advances only when the step's highlighted object cannot be resolved, so steps that have
    /// something to highlight wait for their button instead.
    /// </summary>
    public void EmptyStepTapped()
    {
        MoonBug.Log("[PurchaseTutorial] EmptyStepTapped");
        TutorialStep step = Tutorials[currentTutorial].Steps[currentStep];
        GameObject go = step.highlightedObjectRef.GetGameObject(step.panel.transform);
        if (go == null)
        {
            NextStep();
        }
    }

    /// <summary>
    /// Cancels any pending setup, turns off scroll centering, swaps the original back in and
    /// destroys the clone, and hides the step's panel. Past the last step it drops the blackout and
    /// moves to the next tutorial. Otherwise it checks the top panel right away, so a next step on
    /// the same page starts without any panel change.
    /// </summary>
    public void NextStep()
    {
        MoonBug.Log("[PurchaseTutorial] NextStep");
        this.CancelInvokeFF("SetupPageTutorial");
        tapInstruction.gameObject.SetActive(false);
        if (original != null)
        {
            UIScrollView sv = original.GetComponentInParent<UIScrollView>();
            if (sv != null)
            {
                UICenterOnChild coc = sv.transform.GetChild(0).GetComponent<UICenterOnChild>();
                if (coc != null)
                {
                    coc.enabled = false;
                }
            }
        }
        if (clone != null)
        {
            EnableOriginal();
            Destroy(clone);
            // original is only cleared when a clone existed.
            original = null;
        }
        if (Tutorials[currentTutorial].Steps[currentStep].panelToDisplay != null)
        {
            Tutorials[currentTutorial].Steps[currentStep].panelToDisplay.SetActive(false);
        }
        currentStep++;
        if (currentStep >= Tutorials[currentTutorial].Steps.Length)
        {
            blackoutPrefab.SetActive(false);
            MoveToNextTutorialStep();
        }
        else
        {
            CheckActivePage(SingletonMonoBehaviour<UI>.Instance.GetTopPanel());
        }
    }

    /// <summary>
    /// Returns early when the tutorial index is out of range or the step is not active. A valid
    /// manual-override callback is then executed every frame.
    /// </summary>
    public void Update()
    {
        if (currentTutorial < 0 || currentTutorial >= Tutorials.Length)
        {
                return;
        }
        if (!Tutorials[currentTutorial].Steps[currentStep].stepActivated)
        {
            return;
        }

        if(Tutorials[currentTutorial].Steps[currentStep].tutorialStepManualOverrideCallback != null && Tutorials[currentTutorial].Steps[currentStep].tutorialStepManualOverrideCallback.isValid)
        {
            Tutorials[currentTutorial].Steps[currentStep].tutorialStepManualOverrideCallback.Execute();
        }

        // The clone follows the original every frame, for example while a scroll view moves it,
        // and the arrows are repositioned to match.
        if (clone != null && original != null)
        {
            UIWidget widget;
            if (original.TryGetComponent<UIWidget>(out widget))
            {
                clone.transform.position = original.transform.position;
            }
            else
            {
                clone.transform.position = original.transform.position;
            }
            clone.transform.rotation = original.transform.rotation;
            clone.transform.localScale = original.transform.localScale;
            PositionTapInstruction();
        }
    }

    /// <summary>
    /// Finds the largest width and largest height over all tap widgets, including inactive ones.
    /// For widgets of 40x60 and 80x30 it returns (80, 60).
    /// </summary>
    private Vector2 GetTapBounds()
    {
        UIWidget[] widgets = tapInstruction.GetComponentsInChildren<UIWidget>(true);
        Vector2 bounds = new Vector2();
        float width = 0;
        float height = 0;
        for (int i = 0; i < widgets.Length; i++)
        {
            width = Mathf.Max(width, widgets[i].width);
            height = Mathf.Max(height, widgets[i].height);
        }
        bounds.x = width;
        bounds.y = height;
        return bounds;
    }

    /// <summary>
    /// Turns on the SpringPanel of the original's scroll view and the UICenterOnChild on its first
    /// child, then centres on the original. NextStep turns that centring off again.
    /// </summary>
    public void ScrollToItem()
    {
        SpringPanel sp = original.GetComponentInParent<UIScrollView>().GetComponent<SpringPanel>();
        sp.enabled = true;
        UICenterOnChild coc = original.GetComponentInParent<UIScrollView>().transform.GetChild(0).GetComponent<UICenterOnChild>();
        coc.enabled = true;
        coc.CenterOn(original.transform);
    }
    /// <summary>
    /// Turning hideInactive back on and repositioning right away lets the grid close up once the
    /// original is visible again.
    /// </summary>
    public void EnableOriginal()
    {
        tapInstruction.gameObject.SetActive(false);
        if (clone != null)
        {
            clone.SetActive(false);
        }
        if (original != null)
        {
            original.SetActive(true);
            if (original.transform.parent != null)
            {
                UIGrid grid = original.transform.parent.GetComponent<UIGrid>();
                if (grid != null)
                {
                    grid.hideInactive = true;
                    grid.Reposition();
                }
            }
        }
    }
    /// <summary>
    /// Turning hideInactive off while the original is hidden keeps its grid slot, so the layout
    /// does not shift under the clone.
    /// </summary>
    public void EnableClone()
    {
        if (button != null)
        {
            tapInstruction.gameObject.SetActive(true);
        }
        clone.SetActive(true);
        original.SetActive(false);
        if (original.transform.parent != null)
        {
            UIGrid grid = original.transform.parent.GetComponent<UIGrid>();
            if (grid != null)
            {
                grid.hideInactive = false;
                grid.repositionNow = true;
            }
        }
    }

    void scrollToItemDone()
    {

    }

    /// <summary>
    /// A nonzero "Upgrade_Rocket" setting ends the whole current tutorial, not just the step, and
    /// hides the blackout and arrows.
    /// </summary>
    public void checkUpgradeTutorialCanContinue()
    {
        int upgradeValue = 0;
        SingletonMonoBehaviour<User>.Instance.GetSetting("Upgrade_Rocket", out upgradeValue);
        if (upgradeValue != 0)
        {
            blackoutPrefab.SetActive(false);
            tapInstruction.gameObject.SetActive(false);
            MoveToNextTutorialStep();
        }
    }
    /// <summary>
    /// Owning either of the two store items ends the current tutorial. Both items are looked up by
    /// category and item name.
    /// </summary>
    public void checkClothingTutorialCanContinue()
    {
        EvneDor.Store.Core.StoreItem skateboard = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName("Skateboard", "RonaldoCharacter_Skateboard00_Upgrade0");
        EvneDor.Store.Core.StoreItem headgear = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName("Headgear", "RonCharacter_Normal_Headgear");

        if (SingletonMonoBehaviour<User>.Instance.CheckPurchase(skateboard.ItemId) || 
            SingletonMonoBehaviour<User>.Instance.CheckPurchase(headgear.ItemId))
        {
            blackoutPrefab.SetActive(false);
            tapInstruction.gameObject.SetActive(false);
                MoveToNextTutorialStep();
        }
    }

    /// <summary>
    /// After the last tutorial the GameObject is disabled. That triggers OnDisable, which removes
    /// the panel event handlers.
    /// </summary>
    private void MoveToNextTutorialStep()
    {
        LogMetrics("Tutorial Complete", currentTutorial, currentStep);
        currentTutorial++;
        currentStep = 0;
        if (currentTutorial >= Tutorials.Length)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Delays SetupTutorialUI by 0.7 seconds with Invoke. NextStep only cancels the
    /// SetupPageTutorial invocation, not this one.
    /// </summary>
    public void WaitASecondBeforeShow()
    {
        Invoke("SetupTutorialUI", 0.7f);
    }
}
