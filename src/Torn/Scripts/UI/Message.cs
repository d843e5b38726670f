/*
 * Shows a single shared modal message screen with one of three button layouts: simple, yes/no, or
 * Facebook-or-cancel. Each Display method shows the menu, hides every button group, turns on the
 * chosen group, fills the title and body labels, and stores the callbacks. It also sets what the
 * platform back button does and sets or hides the icon. The tick and cross handlers hide the
 * screen and then run the stored callback. The labels are found by name through the UI singleton
 * in Start, so a Display call needs Start to have run first.
 */
using System;
using UnityEngine;

public class Message : UISingletonScreen<Message>
{
    #region Protected Variables

    /// <summary>
    /// Name the UISingletonScreen base uses for this screen.
    /// </summary>
    protected override string m_ScreenName { get { return "Message"; } }

    #endregion

    #region Public Variables

    [Header("-Button Groups-")]
    public GameObject m_SimpleGroup;
    public GameObject m_YesNoGroup;
    public GameObject m_FacebookOrCancelGroup;

    public UISprite m_MessageIcon;

    #endregion

    #region Private Varaibles

    /// <summary>
    /// Run by OnTickPressed. Holds the simple callback, the yes callback, or the Facebook callback,
    /// depending on the last Display call.
    /// </summary>
    private Action m_TickCallback;
    /// <summary>
    /// Run by OnCrossPressed. Simple messages do not overwrite it, but their back button goes to
    /// tick, so a stale value is not reached through back.
    /// </summary>
    private Action m_CancelCallback;

    private UILabel m_TitleLabel;
    private UILabel m_MessageLabel;

    /// <summary>
    /// Chosen by each Display method; BackButton invokes it directly.
    /// </summary>
    private Action m_BackButtonAction;

    #endregion

    #region Unity Methods

    public override void Start()
    {
        base.Start();
        _GetLabels();
    }

    #endregion

    #region AppButton Overrides

    protected override void BackButton()
    {
        m_BackButtonAction();
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// A null lCallback is allowed: tick then only hides the screen.
    /// </summary>
    public void DisplaySimpleMessage(string lTitle, string lMessage, Action lCallback = null, string lIcon = null)
    {
        ShowMenu();
        // All groups are switched off first, because this screen is reused and a group left on
        // from an earlier message would otherwise still show.
        _DisableAllButtonSets();
        m_SimpleGroup.SetActive(true);

        m_TitleLabel.text = lTitle;
        m_MessageLabel.text = lMessage;
        m_TickCallback = lCallback;

        //Back button should "tick" on simple messages
        m_BackButtonAction = OnTickPressed;

        SetMessageIcon(lIcon);
    }

    public void DisplayYesNoMessage(string lTitle, string lMessage, Action lYesCallback, Action lNoCallback = null, string lIcon = null)
    {
        ShowMenu();
        _DisableAllButtonSets();
        m_YesNoGroup.SetActive(true);

        m_TitleLabel.text = lTitle;
        m_MessageLabel.text = lMessage;
        m_TickCallback = lYesCallback;
        m_CancelCallback = lNoCallback;

        //Back button should "cross" on yesno messages
        m_BackButtonAction = OnCrossPressed;

        SetMessageIcon(lIcon);
    }

    public void DisplayFacebookOrCancelMessage(string lTitle, string lMessage, Action lFacebookCallback, Action lNoCallback = null, string lIcon = null)
    {
        ShowMenu();
        _DisableAllButtonSets();
        m_FacebookOrCancelGroup.SetActive(true);

        m_TitleLabel.text = lTitle;
        m_MessageLabel.text = lMessage;
        m_TickCallback = lFacebookCallback;
        m_CancelCallback = lNoCallback;

        //Backbutton "crosses" when cancel is allowed.
        m_BackButtonAction = OnCrossPressed;

        SetMessageIcon(lIcon);
    }

    public void DisplayConnectionRequired(Action lCallback = null, string lIcon = null)
    {
        // The icon argument is not forwarded, so this message always shows without an icon.
        DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.OfflineMsgTitle),
                             SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.NeedConnection),
                             lCallback);
    }

    #endregion

    #region Private Methods
    private void SetMessageIcon(string lSpriteName)
    {
        // A null sprite name hides the icon object; any other name is applied through the UI
        // singleton and shown.
        if (lSpriteName != null)
        {
            SingletonMonoBehaviour<UI>.Instance.SetSprite(m_MessageIcon, lSpriteName);
            m_MessageIcon.gameObject.SetActive(true);
        }
        else
        {
            m_MessageIcon.gameObject.SetActive(false);
        }
    }

    public void OnTickPressed()
    {
        // Hiding comes before the callback, so a callback that opens another message on this same
        // screen is not hidden straight afterwards.
        HideMenu();
        if (m_TickCallback != null) m_TickCallback();
    }

    public void OnCrossPressed()
    {
        HideMenu();
        if (m_CancelCallback != null) m_CancelCallback();
    }

    private void _GetLabels()
    {
        // Lookups run only while a label is still unset, so repeated calls keep the first labels
        // found.
        if (m_TitleLabel == null)
            m_TitleLabel = SingletonMonoBehaviour<UI>.Instance.GetLabel("ManagedLabel MessageTitle");
        if (m_MessageLabel == null)
            m_MessageLabel = SingletonMonoBehaviour<UI>.Instance.GetLabel("ManagedLabel MessageMessage");
    }

    private void _DisableAllButtonSets()
    {
        m_SimpleGroup.SetActive(false);
        m_YesNoGroup.SetActive(false);
        m_FacebookOrCancelGroup.SetActive(false);
    }

    /// <summary>
    /// ContextMenu entries let these test messages be run from the component's Inspector menu in
    /// the Unity editor.
    /// </summary>
    [ContextMenu("Test Simple Message")]
    void TestSimpleMessage()
    {
        DisplaySimpleMessage("Test Message", "This is a big long test message. Check it all out", () => { Debug.Log("[Message] Test Result: You selected Yes"); });
    }

    [ContextMenu("Test YesNo Message")]
    void TestYesNoMessage()
    {
        DisplayYesNoMessage("Test Message", "This is a big long test message. Check it all out", () => { Debug.Log("[Message] Test Result: You selected Yes"); },
                                                                                () => { Debug.Log("[Message] Test Result: You selected No"); });
    }

    [ContextMenu("Test Facebook Message")]
    void TestFacebookMessage()
    {
        DisplayFacebookOrCancelMessage("Test Message", "This is a big long test message. Check it all out", () => { Debug.Log("[Message] Test Result: You selected Yes"); },
                                                                                () => { Debug.Log("[Message] Test Result: You selected No"); });
    }

    #endregion
}
