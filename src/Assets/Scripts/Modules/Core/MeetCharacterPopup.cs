#define LOG_MEETCHARACTERPOPUP

using System;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Handles the display of character messages
/// </summary>
public class MeetCharacterPopup : UISingletonScreen<MeetCharacterPopup>, IMessage
{
    /// <summary>
    /// Constants
    /// </summary>
    private const string TRIGGER_COUNT = "MeetCharacterTriggerCount";   // Number of main menu visits
	/// <summary>
	/// The popup is allowed once the count exceeds this, so 10 visits with another character
	/// selected are needed.
	/// </summary>
	private const int TRIGGER_THRESHOLD = 9;							// Required number of main menu visits
	
    /// <summary>
    /// serialized fields
    /// </summary>
    public bool m_TestCharacterPosition = false;
    [Header("-= Popup Specific =-")]
    [SerializeField] private UILabel m_TitleLabel = null;
    [SerializeField] private UILabel m_BodyLabel = null;
    [SerializeField] private UITexture m_HeadIcon = null;
    [Header("-= Character Data =-")]
    [SerializeField]
    [FormerlySerializedAs("miderelData")]
    private CharacterData m_MiderelData = null;
    [SerializeField] 
    [FormerlySerializedAs("monkeyData")] 
    private CharacterData m_MonkeyData = null;

	//-------------------------------------------------
	// Private Variables
	//-------------------------------------------------    
	private bool m_ForceShow = false;
	private PopupCharacterHandler m_CharacterHandler = new PopupCharacterHandler();

	/// <summary>
	/// Structure to hold character data from an external panel
	/// </summary>
	[Serializable]
    public class CharacterData
    {
        public eAvatar characterId;  // Miderel, Miko, Monkey ...
        public Texture2D thumbnail;
        [UILocalisation]
        public string titleText;    // "Meet Maggie!"
        [UILocalisation]
        public string bodyText;     // Message
        public CharacterManager.WindowDisplayData displayData;
        public string outfit;       //Outfit preferences
    }

    /// <summary>
    /// Only the Miderel data is read by this popup.
    /// </summary>
    private CharacterData m_CharacterData
    {
        get { return m_MiderelData; }
    }

    protected override string m_ScreenName
    {
        get { return "MeetCharacter"; }
    }

    /// <summary>
    /// Increment the count each time we visit the main menu.
    /// </summary>
    private void OnMainMenuVisit ()
	{
		// While the character is locked or disabled the count is left unchanged, neither reset nor
		// incremented.
		if (!IsCharacterAvailable())
		{
			return;
		}

		// Check if the current character matches the one in this popup
		if (m_CharacterData.characterId.ToString().Equals(CharacterManager.Instance.CharacterName, StringComparison.OrdinalIgnoreCase))
		{
			// Visiting with this character selected restarts the count, so only consecutive visits
			// with another character add up.
			User.Instance.SetSetting(TRIGGER_COUNT, 0);
		}
		else
		{
			User.Instance.IncrementSetting(TRIGGER_COUNT);
		}
	}

    /// <summary>
    /// Initialize the Character and UI for the panel. 
    /// (This is done in ShowMenu() since it may be shown without ever appearing on main menu.)
    /// </summary>
    public override void ShowMenu ()
	{
		base.ShowMenu();
        // Set up the character after a short delay.
        Invoke("SetupCharacterForPopup", 0.5f);
        m_HeadIcon.mainTexture = m_CharacterData.thumbnail;

        // Reset the count
        User.Instance.SetSetting(TRIGGER_COUNT, 0);

		// Update the displays
		m_TitleLabel.text = string.Format(LocalisationManager.Instance.GetLocalisation(m_CharacterData.titleText), m_CharacterData.characterId);
		m_BodyLabel.text = string.Format(LocalisationManager.Instance.GetLocalisation(m_CharacterData.bodyText), m_CharacterData.characterId);
		// A forced show from OnTestMessage applies to one display only.
		m_ForceShow = false;
	}

    /// <summary>
    /// Cancels the pending character setup and clears the character in the scene
    /// </summary>
    public override void HideMenu()
    {
        // Cancel first so that hiding within 0.5s of showing does not let the delayed setup place
        // a character after the reset.
        CancelInvoke("SetupCharacterForPopup");
        m_CharacterHandler.ResetCharacter();
        base.HideMenu();
    }

    // DEBUGGING, attach to Update and check character position values using sceneEditor
    public void Update()
    {
        if (IsScreenActive == false)
            return;

        if (m_TestCharacterPosition == true)
        {
            m_CharacterHandler.UpdateCharacterPosition();
        }
    }

    public void SetupCharacterForPopup()
    {
        // The enum value indexes CharacterAssetNames, so that list must follow eAvatar order; the
        // resulting asset name is "<name>Character_<outfit>".
        string lCharacter = string.Format("{0}Character", CharacterManager.Instance.CharacterAssetNames[(int)m_CharacterData.characterId]);
        m_CharacterHandler.SetupCharacterForPopup(m_CharacterData.displayData, m_CharacterData.characterId, lCharacter + "_" + m_CharacterData.outfit, "", "");
    }

    #region Debugging
    //-------------------------------------------------
    // Debugging (Force the Popup to be shown)
    //-------------------------------------------------
    [ContextMenu("Force Show Menu")]
	private void DebugShowMenu()
	{
		ShowMenu();
	}

    [ContextMenu("Reset Trigger count")]
    private void DebugResetTriggerCount()
    {
        User.Instance.SetSetting(TRIGGER_COUNT, 0);
    }
    #endregion

    //-------------------------------------------------
    // IMessage override
    //-------------------------------------------------
    public void CreateMessage()
	{
		if(MessageManager.Instance != null)
		{
			// Counting the visit happens here, before the message is queued, so each CreateMessage
			// call adds exactly one visit.
			OnMainMenuVisit();
			MessageManager.Instance.CreateMessage("MeetCharacter");
		}
	}

    public void MessageSetup(MessageManager.MessageData pMsg)
    {
    }

    public bool ReadyToDisplayMessage()
    {
        DebugLog("Processing conditions.");
        if (!IsCharacterAvailable())
        {
            DebugLog("Character:" + m_CharacterData.characterId.ToString() + " not unlocked/enabled");
            return false;
        }

        // Forcing skips the selected-character check and the count but not the availability check
        // above.
        if (m_ForceShow)
        {
            return true;
        }

        // No need to show the popup if the character is already selected
        if (m_CharacterData.characterId.ToString().Equals(CharacterManager.Instance.CharacterName, StringComparison.OrdinalIgnoreCase))
        {
            // Reset here too, so selecting the character at any point restarts the run of visits.
            User.Instance.SetSetting(TRIGGER_COUNT, 0);
            return false;
        }

        int lCount = 0;
        User.Instance.GetSetting(TRIGGER_COUNT, out lCount);
        DebugLog("Visit count: " + lCount.ToString());
        // Example: a count of 9 returns false and a count of 10 returns true.
        return lCount > TRIGGER_THRESHOLD;
    }

    public void OnMessageManagerWillShow()
    {
    }

    public void OnTestMessage(out object pMessageData)
    {
        pMessageData = null;
        m_ForceShow = true;
    }
    
	/// <summary>
	/// Hides the popup and switches the character.
	/// </summary>
	public void OnGoButton ()
	{
        HideMenu();
        // Hiding first cancels any pending character setup and clears the popup character before
        // the main menu switches to this one.
        UISingletonScreen<MainMenuScreen>.Instance.Character_Force((int)m_CharacterData.characterId);		
	}

	//-------------------------------------------------
	// Private Helpers
	//-------------------------------------------------
	private bool IsCharacterAvailable()
	{
		return CharacterManager.Instance.IsCharacterEnabled((int)m_CharacterData.characterId)
			&& CharacterManager.Instance.IsCharacterUnlocked((int)m_CharacterData.characterId);
	}

	/// <summary>
	/// Calls are stripped when LOG_MEETCHARACTERPOPUP is not defined, and so is the string building
	/// in their arguments; the symbol is defined at the top of this file.
	/// </summary>
	[Conditional("LOG_MEETCHARACTERPOPUP")]
	private static void DebugLog(string lMessage)
	{
		UnityEngine.Debug.Log(string.Format("[MeetCharacter]{0}", lMessage));
	}
}
