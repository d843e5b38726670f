using UnityEngine;

/// <summary>
///  A singleton to show when people should rate the app. Reffers mostly to RateThisApp
/// </summary>
public class RateMeScreen : UISingletonScreen<RateMeScreen>, IMessage
{
    [Header("-RateThisApp-")]
    public string m_RatingAppleAppStoreURL = "";
    public string m_RatingGooglePlayURL = "";
    public string m_RatingAmazonAppStoreURL = "";
    public string m_RatingWindowsPhoneAppStoreURL = "";
    public string m_RatingWindowsAppStoreURL = "";

    public Vector2 m_FocalPosition = Vector2.zero;

    private GameController.backButtonDelegate m_prevBackCallback;

    public float m_FocalScale;

    public float m_FocalRotation;

    protected override string m_ScreenName
    {
        get
        {
            return "RateThisApp";
        }
    }

    public override void ShowMenu()
    {                     
    }

    public override void ShowMenu_InvokeNextFrame()
    {
       
    }

    /// <summary>
    ///  When the pop-up is closed, stop displaying the character
    /// </summary>
    public override void HideMenu()
    {
        this.CancelInvokeFF("ChracterInvoke");
        CharacterManager.Instance.StopDisplayCharacterWindow();
        MiderelController.Instance.PlayAnimationInstant("FrontEnd");
        base.HideMenu();
    }
    /// <summary>
    /// Opens the app store.
    /// </summary>
    public void OpenAppStoreURL()
    {         
        #if UNITY_ANDROID
        Application.OpenURL(m_RatingGooglePlayURL);
        #elif UNITY_WINRT
        Application.OpenURL(m_RatingWindowsAppStoreURL);
        #elif UNITY_AMAZON
        Application.OpenURL(m_RatingAmazonAppStoreURL);
        #else
        Application.OpenURL(m_RatingAppleAppStoreURL);
        #endif
    }

    public void ChracterInvoke() 
    {
        CharacterManager.Instance.DisplayCharacterWindow(m_FocalPosition, m_FocalScale, m_FocalRotation);
        MiderelController.Instance.PlayAnimationInstant("FrontEnd");
    }

    /// <summary>
    /// Callback when the user clicks the "yes" button
    /// </summary>
    public void RateYesCallback()
    {
        OpenAppStoreURL();
        this.InvokeFrameFF("WaitClose", 1);
    }       

    public void WaitClose()
    {
        HideMenu();        
        BrivaRo.Metrics.MetricsManager.LogEvent("Misc", "Rate_Yes");
        RateThisApp.UserHasRated();
    }

    /// <summary>
    /// Callback when the user clicks the "no" button
    /// </summary>
    public void RateNoCallback()
    {
        HideMenu();
        RateThisApp.UserHasRated();
        BrivaRo.Metrics.MetricsManager.LogEvent("Misc", "Rate_No");
    }

    /// <summary>
    /// Callback when the user clicks the "ask later" button
    /// </summary>
    public void RateLaterCallback()
    {
        HideMenu();
        BrivaRo.Metrics.MetricsManager.LogEvent("Misc", "Rate_Later");
    }

    public void MessageSetup(MessageManager.MessageData pMsg)
    {
        //Not needed for this type of message - we just want to show the window!
    }

    public bool ReadyToDisplayMessage()
    {
        return true;
    }
    public void OnMessageManagerWillShow()
    {
        //Nothing needed here
    }

    public void OnTestMessage(out object pMessageData )
    {
        //No message data needed for the rate me screen just show it!
        pMessageData = null;        
    }

}
