/*
 * Shows a fixed new-content announcement. ShowMenu fills the title with the current city and fills
 * three labels with preset board and outfit entries, each built from a localised format string and
 * localised names. Its message hooks carry no data, and ReadyToDisplayMessage always returns
 * false.
 */
using System;
using UnityEngine;

public class NewContent : UISingletonScreen<NewContent>, IMessage
{
    protected override string m_ScreenName { get { return "NewContent"; } }
    [SerializeField] private UILabel m_TitleLabel;
    [SerializeField] private UILabel m_BoardLabel;
    [SerializeField] private UILabel m_Outfit1Label;
    [SerializeField] private UILabel m_Outfit2Label;

    public override void ShowMenu()
    {
        base.ShowMenu();
        // The title format string receives the localised name of GameController's current city.
        m_TitleLabel.text = String.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Update_Welcome_City), LocalisationManager.Instance.GetLocalisation(GameController.Instance.CurrentCity));
        m_BoardLabel.text = String.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.New_Outfit_Description_3), LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Skateboard10), LocalisationManager.Instance.GetLocalisation(LocalisationEnum.BoardGeneric));
        m_Outfit1Label.text = String.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.New_Outfit_Description_2), LocalisationManager.Instance.GetLocalisation(LocalisationEnum.RonCharacter_NikeVarsity), LocalisationManager.Instance.GetLocalisation(LocalisationEnum.OutfitGeneric));
        m_Outfit2Label.text = String.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.New_Outfit_Description_4), LocalisationManager.Instance.GetLocalisation(LocalisationEnum.RonCharacter_NikeFlashCrew), LocalisationManager.Instance.GetLocalisation(LocalisationEnum.OutfitGeneric));
    }

    public void MessageSetup(MessageManager.MessageData pMsg)
    {

    }

    /// <summary>
    /// Always reports not ready, since the screen takes no message data.
    /// </summary>
    public bool ReadyToDisplayMessage()
    {
        return false;
    }

    public void OnMessageManagerWillShow()
    {

    }

    /// <summary>
    /// Test data is null because the screen needs no payload.
    /// </summary>
    public void OnTestMessage(out object pMessageData)
    {
        pMessageData = null;
    }
}
