/*
 * Shows an update-available popup whose title and four lines are fetched from the server in the
 * player's language. MessageSetup blanks the labels and sends the request. On success the callback
 * fills the labels and sets gotText, which ReadyToDisplayMessage returns. The popup therefore
 * reports not ready until the text has arrived, and stays not ready after an error.
 */
using EvneDor.Localisation.Core;
using UnityEngine;

public class UpdateAvailablePopup : UISingletonScreen<UpdateAvailablePopup>, IMessage
{
    public UILabel title;
    public UILabel content1;
    public UILabel content2;
    public UILabel content3;
    public UILabel content4;

    /// <summary>
    /// Set only by a successful reply; nothing in this class sets it back to false.
    /// </summary>
    private bool gotText = false;

    protected override string m_ScreenName
    {
        get { return "UpdateAvailable"; }
    }

    public void OnUpdateClicked()
    {
        RateMeScreen.Instance.OpenAppStoreURL();
    }

    public void OnTestMessage(out object pMessageData)
    {
        // Supplies no test data.
        pMessageData = null;
    }

    public void MessageSetup(MessageManager.MessageData pMsg)
    {
        // Labels are blanked first so earlier text is not shown while the request is pending.
        title.text = "";
        content1.text = "";
        content2.text = "";
        content3.text = "";
        content4.text = "";

        GetLocalisedStrings request = new GetLocalisedStrings()
        {
            StringNames = new string[]
            {
                "UpdateAvailable_Title",
                "UpdateAvailable_1",
                "UpdateAvailable_2",
                "UpdateAvailable_3",
                "UpdateAvailable_4"
            },
            LanguageCode = LocalisationManager.Instance.GetLocalisationAs2CharCode(),
            fuzznetRequestCompleteCallback = delegate(EvneDor.FuzzNetRequest lReq)
            {
                if (lReq.fuzznetError != null)
                {
                    MoonBug.LogWarning("[UpdateAvailablePopup]Error getting friend strings: " + lReq.fuzznetError.message);
                }
                else
                {
                    gotText = true;
                    //Pull out all the values we need.
                    GetLocalisedStringsResponse response = lReq.fuzznetResponse as GetLocalisedStringsResponse;
                    title.text = FindStringInResponse(response, "UpdateAvailable_Title");
                    content1.text = FindStringInResponse(response, "UpdateAvailable_1");
                    content2.text = FindStringInResponse(response, "UpdateAvailable_2");
                    content3.text = FindStringInResponse(response, "UpdateAvailable_3");
                    content4.text = FindStringInResponse(response, "UpdateAvailable_4");
                }
            }
        };

        GameController.Instance.selnoRelter.Send(request, new EvneDor.BasicFuzzNetter.Options() { networkErrorAsFuzzNetError = true });
    }

    /// <summary>
    /// Linear search over the parallel StringNames and Values arrays. The first name equal to p
    /// returns the value at the same index, and a missing name gives an empty string, which leaves
    /// that label blank.
    /// </summary>
    private string FindStringInResponse(GetLocalisedStringsResponse response, string p)
    {
        for (int i = 0; i < response.StringNames.Length; i++)
        {
            if (response.StringNames[i] == p)
            {
                return response.Values[i];
            }
        }
        return "";
    }

    public void OnMessageManagerWillShow()
    {
    }
    public bool ReadyToDisplayMessage()
    {
        return gotText;
    }
}
