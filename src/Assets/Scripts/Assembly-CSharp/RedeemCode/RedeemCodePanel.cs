/*
 * Lets the player type a 12-character reward code, sends it to the server and reports the result.
 * p_OnValidate accepts only letters and digits, turned to upper case, up to 12 of them. OnInput
 * copies the text into a label with dashes between groups of four, and enables the button only at
 * 12 characters. OnSubmit first checks the comma-separated "RedeemCodes" user setting so it can
 * refuse a code already redeemed on this device. Otherwise it shows a cancellable wait panel and
 * sends a RedeemRewardCode request, whose callback stores the code, grants the reward items and
 * shows a message. p_Active ties the wait panel's back button to that callback: cancelling stops
 * the result message but not the rewards.
 */
using UnityEngine;
using UnityEngine.Events;
using EvneDor;
using EvneDor.Store.RewardCode;
using System.Text.RegularExpressions;

public class RedeemCodePanel : UISingletonScreen<RedeemCodePanel>
{
    [Header("-Variables-")]
    [SerializeField]
    UIInput p_Input;
    [SerializeField]
    UILabel p_Label;
    [SerializeField]
    UIButton p_Button;

    public override void ShowMenu()
    {
        // Clears any earlier entry so every opening starts empty, with submit disabled until 12
        // characters are typed.
        p_Input.value = "";
        p_Label.text = "";
        p_Button.isEnabled = false;

        base.ShowMenu();
    }

    protected override string m_ScreenName { get { return "RedeemCodeEntry"; } }

    public override void Start()
    {
        // The validator is attached before base.Start so every keystroke is filtered through
        // p_OnValidate.
        p_Input.onValidate = p_OnValidate;
        base.Start();
    }

    protected override void BackButton()
    {
        base.BackButton();
    }

    public void OnInput()
    {
        string _text = p_Input.value;
        // Inserts a dash at index 4, then every 5 characters of the growing string; "ABCD1234WXYZ"
        // becomes "ABCD-1234-WXYZ". Only the label gets the dashes; p_Input.value keeps the bare
        // 12 characters.
        for (int i = 4; i < _text.Length; i += 5)
        {
            if (_text[i] != '-')
            {
                _text = _text.Insert(i, "-");
            }
        }
        p_Label.text = _text;
        // The length test uses the undashed input, so 12 means a full code.
        p_Button.isEnabled = p_Input.value.Length == 12;
    }

    public void OnSubmit()
    {
        if (p_Input.value.Length == 12)
        {
            Debug.Log("[Redeem Code] Sending redeem code for verification.");

            bool _hasBeenRedeemed = false;
            string _codeList;
            // When no "RedeemCodes" setting exists, no code counts as redeemed; otherwise the
            // match must be exact and upper case, which the validator ensures.
            if (SingletonMonoBehaviour<User>.Instance.GetSetting("RedeemCodes", out _codeList))
            {
                foreach (string _code in _codeList.Split(','))
                {
                    if (p_Input.value == _code)
                    {
                        _hasBeenRedeemed = true;
                        break;
                    }
                }
            }

            if (!_hasBeenRedeemed)
            {
                // Reset on every send, so cancelling an earlier request does not silence the
                // messages for this one.
                p_Active = true;
                SingletonMonoBehaviour<UI>.Instance.DisplayWaitPanelWithCancelButton(true);
                SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed += p_WaitBackPressed;

                RedeemRewardCode _request = new RedeemRewardCode();
                _request.RewardCode = p_Input.value;

                BasicFuzzNetter.Options _options = new BasicFuzzNetter.Options();
                // With this option set, the callback's FuzznetNetworkAccessError branch is where
                // connection failures are expected to arrive.
                _options.networkErrorAsFuzzNetError = true;

                // The callback stores this copy, not p_Input.value, because the input is cleared
                // on success before the code is written to the setting.
                string _inputCode = string.Copy(p_Input.value);

                _request.fuzznetRequestCompleteCallback = delegate(FuzzNetRequest lResult)
                {
                    // Both outcomes hide the wait panel and remove the back-button handler before
                    // anything else.
                    SingletonMonoBehaviour<UI>.Instance.DisplayWaitPanelWithCancelButton(false);
                    SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= p_WaitBackPressed;

                    if (lResult.fuzznetError == null)
                    {
                        HideMenu();
                        p_Input.value = "";
                        string _tempCodeList;
                        if (SingletonMonoBehaviour<User>.Instance.GetSetting("RedeemCodes", out _tempCodeList))
                        {
                            // Appended with a comma so the Split(',') check in OnSubmit finds it
                            // next time.
                            _tempCodeList = _tempCodeList + "," + _inputCode;
                            SingletonMonoBehaviour<User>.Instance.SetSetting("RedeemCodes", _tempCodeList);
                        }
                        else
                        {
                            SingletonMonoBehaviour<User>.Instance.SetSetting("RedeemCodes", _inputCode);
                        }

                        var _response = lResult.fuzznetResponse as RedeemRewardCodeResponse;
                        // Each non-null reward item is handed to StoreManager in turn; null
                        // entries are skipped.
                        foreach (var _rewardItem in _response.RewardItems)
                        {
                            if (_rewardItem != null)
                            {
                                Debug.Log("[Redeem Code] Awarding store item: " + _rewardItem.Name);
                                SingletonMonoBehaviour<StoreManager>.Instance.ProcessItemRewards(_rewardItem);
                            }
                        }

                        // Refreshes the board count label after the rewards, which may have
                        // changed m_Skateboards.
                        GetLabel("ManagedLabel MainMenuBoards").text = SingletonMonoBehaviour<UI>.Instance.m_Skateboards.ToString();

                        // When the wait was cancelled, the code is still stored and the rewards
                        // granted, but no message is shown.
                        if (!p_Active)
                            return;

                        UISingletonScreen<Message>.Instance.DisplaySimpleMessage(
                            SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.RedeemCode),
                            SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.RedeemCode_Accepted));
                    }
                    else
                    {
                        if (!p_Active)
                            return;

                        // Each known error type gets its own message; any other error gets a
                        // generic one and is logged.
                        if (lResult.fuzznetError is NoSuchRewardCode)
                        {
                            UISingletonScreen<Message>.Instance.DisplaySimpleMessage(
                                SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.RedeemCode),
                                SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.RedeemCode_DoesNotExist));
                        }
                        else if (lResult.fuzznetError is FuzznetNetworkAccessError)
                        {
                            UISingletonScreen<Message>.Instance.DisplayConnectionRequired();
                        }
                        else if (lResult.fuzznetError is DownForMaintenanceError)
                        {
                            UISingletonScreen<Message>.Instance.DisplaySimpleMessage(
                                SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.RedeemCode),
                                SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.RedeemCode_CannotProcess));
                        }
                        else
                        {
                            UISingletonScreen<Message>.Instance.DisplaySimpleMessage(
                                SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.RedeemCode),
                                SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.RedeemCode_Error));
                            Debug.LogError("[Redeem Code] Encountered an unexpected FuzzNetError: " + lResult.fuzznetError.message);
                        }
                    }
                };

                // The request goes out after the callback is attached, so the callback is in place
                // before any reply.
                SingletonMonoBehaviour<GameController>.Instance.selnoRelter.Send(_request, _options);
            }
            else
            {
                UISingletonScreen<Message>.Instance.DisplaySimpleMessage(
                    SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.RedeemCode),
                    SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.RedeemCode_AlreadyRedeemed));
            }
        }
        else
        {
            // The button stays disabled below 12 characters, so reaching this branch means the
            // button was enabled some other way.
            Debug.LogError("[Redeem Code] Allowed submission click on invalid code.");
        }
    }

    /// <summary>
    /// Back on the wait panel only removes this handler and clears p_Active; the request is not
    /// cancelled here, so its callback still runs.
    /// </summary>
    void p_WaitBackPressed()
    {
        SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= p_WaitBackPressed;
        p_Active = false;
    }

    /// <summary>
    /// For UIInput's onValidate, returning '\0' refuses the character. Once 12 are present, every
    /// further character is refused.
    /// </summary>
    char p_OnValidate(string lText, int lCharIndex, char lAddedChar)
    {
        if (lText.Length >= 12)
            return '\0';

        string _added = new string(new char[1] { lAddedChar });
        // Checks the single added character, so only ASCII letters and digits pass, and letters
        // are returned in upper case.
        Regex _regex = new Regex("[a-zA-Z0-9]");
        if (_regex.IsMatch(_added))
            return _added.ToUpper()[0];
        return '\0';
    }

    /// <summary>
    /// True while the player is still waiting on the current request; p_WaitBackPressed clears it
    /// and OnSubmit sets it again.
    /// </summary>
    bool p_Active = true;
}
