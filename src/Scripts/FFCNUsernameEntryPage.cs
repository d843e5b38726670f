/*
 * Lets the player pick a username, filters it, and registers it with the server against the
 * device's anonymous identifier. ShowMenu stores the caller's callback, clears the input and
 * installs a per-character validator. EnterPressed checks the label text against the banned-word
 * list and sends ConnectNonSocial. A successful reply saves the name under USER_NAME_KEY, reports
 * true and hides the screen; a taken name only shows a message and leaves the screen open. Other
 * errors report false and hide the screen only in the MainMenu or Null game state.
 */
using EvneDor.NonSocialNetwork.SignIn;
using UnityEngine;
using System;
using Ixletor.Utils;
using System.Text.RegularExpressions;


public class UsernameEntryPage : UISingletonScreen<UsernameEntryPage>
{
    public const string USER_NAME_KEY = "ChinaUserName";
    public const string FREE_RENAME_KEY = "ChinaFreeRename";

    public enum SoundType
    {
        Regular,
        Gem
    };

    [SerializeField] private UILabel m_TitleLabel;
    [SerializeField] private UILabel m_NameLabel;

    [SerializeField] private UIInput m_InputText;

    [SerializeField] private AudioClip m_ConfirmSound;
    [SerializeField] private AudioClip m_GemSound;
    [SerializeField] private UIPlaySound m_ConfirmButtonSound;

    /// <summary>
    /// Result callback for the current ShowMenu call: true after a successful registration, false
    /// after a connectivity error.
    /// </summary>
    private Action<bool> m_Callback;

    public string Username
    {
        get
        {
            var username = "";
            // A missing setting yields null rather than an empty string, so callers can tell no
            // name from an empty one.
            if (!User.Instance.GetSetting(USER_NAME_KEY, out username))
            {
                username = null;
            }
            return username;
        }
    }

    public bool HasRenamedBefore
    {
        get
        {
            bool value = false;
            User.Instance.GetSetting(FREE_RENAME_KEY, out value);
            return value;
        }

        // Any assignment, false included, stores true.
        set
        {
            User.Instance.SetSetting(FREE_RENAME_KEY, true);
        }
    }


    protected override string m_ScreenName
    {
        get
        {
            return "EnterNameInternal";
        }
    }

    public void ShowMenu(Action<bool> lCallback)
    {
        base.ShowMenu();

        m_Callback = lCallback;

        m_NameLabel.text = "";
        m_InputText.value = "";
        m_InputText.onValidate = _OnValidate;

        m_TitleLabel.text = string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Enter_Prefix),
                                        LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Username));
    }

    public void Deselected()
    {
        Debug.Log("Deselected, setting carret location " + (m_InputText.value.Length - 1).ToString());
        // Puts the caret before the last character; an empty value gives -1.
        m_InputText.cursorPosition = m_InputText.value.Length - 1;
    }

    public void EnterPressed()
    {
        // Captured before sending so the callback saves the exact text that was submitted, even if
        // the label changes before the reply.
        string lName = m_NameLabel.text;

        string lNaughtyResult = NaughtyListHelper.Instance.CheckForNaughtyWords(m_NameLabel.text);
        Debug.Log("Naughty check result: " + lNaughtyResult);

        // An empty or null check result means no banned word was found.
        if (string.IsNullOrEmpty(lNaughtyResult))
        {
            var request = new ConnectNonSocial(AnonymousIdentifierManager.AnonymousIdentifier, m_NameLabel.text)
                {
                    fuzznetRequestCompleteCallback = lRequest =>
                        {
                            Debug.Log("Request returned.");
                            if (lRequest.fuzznetError != null)
                            {
                                Debug.Log("[Fuzznet]Error associating username with account" + lRequest.fuzznetError.message);
                                // A taken name leaves the screen open and the callback uncalled,
                                // so the player can try another. Other errors in any state besides
                                // MainMenu or Null are only logged.
                                if (lRequest.fuzznetError is UserNameAlreadyExists)
                                {
                                    Message.Instance.DisplaySimpleMessage(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_Title.ToString()),
                                        LocalisationManager.Instance.GetLocalisation(LocalisationEnum.UsernameAlreadyTaken.ToString()));
                                }
                                else if (GameController.Instance.state == GameController.State.MainMenu || GameController.Instance.state == GameController.State.Null)
                                {
                                    Message.Instance.DisplaySimpleMessage(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_Title.ToString()),
                                        LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_Connectivity.ToString()),
                                        () =>
                                            {
                                                if (m_Callback != null)
                                                    m_Callback(false);
                                                HideMenu();
                                            });
                                }
                                
                            }
                            else
                            {
                                // The name is stored only after the server accepts it.
                                User.Instance.SetSetting(USER_NAME_KEY, lName);
                                if (m_Callback != null)
                                    m_Callback(true);
                                HideMenu();
                            }
                        }
                };

            Debug.Log("Sending rename request");
            GameController.Instance.selnoRelter.Send(request);
        }
        else
        {
            Debug.Log("Bad words are bad.");
            Message.Instance.DisplaySimpleMessage(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.BannedWordTittle.ToString()),
                                                  LocalisationManager.Instance.GetLocalisation(LocalisationEnum.BannedWordMessage.ToString()),
                                                  () => { });
        }
    }

    private char _OnValidate(string lText, int lCharIndex, char lAddedChar)
    {
        // Removing every character that is neither a word character nor whitespace leaves an empty
        // string for symbols. So '!' is rejected by returning '\0', while letters, digits,
        // underscore, spaces and non-Latin letters such as CJK pass.
        if (string.IsNullOrEmpty(Regex.Replace(new string(lAddedChar, 1), @"[^\w\s]", "")))
        {
            return '\0';
        }
        return lAddedChar;
    }

    public void SetConfirmSoundType(SoundType lType)
    {
        // Gem selects the gem clip; every other value falls back to the regular confirm clip.
        if (lType == SoundType.Gem)
        {
            m_ConfirmButtonSound.audioClip = m_GemSound;
        }
        else
        {
            m_ConfirmButtonSound.audioClip = m_ConfirmSound;
        }
    }
}
