/*
 * Registers a singleton UI screen under the name Disclaimer, adding no further behaviour.
 */
using UnityEngine;

public class DisclaimerPopup : UISingletonScreen<DisclaimerPopup>
{
    #region implemented abstract members of UIScreens
    protected override string m_ScreenName
    { 
        get
        {
            return "Disclaimer";
        }
    }
    #endregion
}
