/*
 * Lists each code in _allLanguages as a row with a localised name and a button, and rebuilds the
 * rows on every show. Clicking a row hides the popup, shows a localised notice and saves the code
 * to PlayerPrefs under "GameLanguage"; the choice is only recorded here, not applied.
 */
using UnityEngine;


public class LanguagePopup : UISingletonScreen<UIScreen>
{
    protected override string m_ScreenName
    {
        get
        {
            return "Language";
        }
    }

	public UITable m_table;

    public override void ShowMenu_InvokeNextFrame()
    {
        base.ShowMenu_InvokeNextFrame();

        // Rows are built after the base show, and the old rows are destroyed first, so reopening
        // the popup never duplicates them.
        CreateLanguageList();
    }

    // Fill the list with one row per supported language.
    private void CreateLanguageList ()
    {
        Generic.DestroyChildren(m_table.transform);

        int count = _allLanguages.Length;

        while (--count >= 0)
        {
            GameObject obj = Instantiate(m_languageRowPrefab);

            // For "fr" the key looked up is "Language_fr".
            string label = string.Format("Language_{0}", _allLanguages[count]);
            obj.transform.GetComponentInChildren<UILabel>().text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(label);

            UIButton btn = obj.transform.GetComponentInChildren<UIButton>();

            // The handler is bound by its method name string, with this row's code as its single
            // argument.
            EventDelegate ev = new EventDelegate(this, "SwitchLanguage");
            ev.parameters[0] = new EventDelegate.Parameter(_allLanguages[count]);

            btn.onClick.Add(ev);

            Generic.ObjectAttach(obj.transform, m_table.transform);
        }

        // Layout runs once, after every row is attached.
        m_table.Reposition();
        m_table.GetComponent<FFGrid>().ResetPosition();
    }

    private void SwitchLanguage(string lang)
    {
        HideMenu();

        string header = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Language.ToString());
        string message = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Language_Reset.ToString());

        UISingletonScreen<Message>.Instance.DisplaySimpleMessage(header, message, null, null);

        PlayerPrefs.SetString("GameLanguage", lang);
    }

    private readonly string[] _allLanguages = { "en", "us", "fr", "it", "de", "es", "no", "sv", "fi", "da", "nl", "pt", "pt_br", "ru", "tr", "ko", "ja", "zh_cn", "zh_tw", "th" };

	public GameObject m_languageRowPrefab;

}
