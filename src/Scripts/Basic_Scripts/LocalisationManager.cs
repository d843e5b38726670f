/*
 * Loads a per-language JSON string table from Resources and serves text lookups by id, along with
 * a per-language font replacement and font scale. Init picks the language from the saved
 * GameLanguage preference, or else from the device language mapped to a short code and saved. If
 * no resource exists for that language, it falls back to en. The chosen language, or the forced
 * one, then selects an entry in LanguageOverrides that replaces referenceFont and a scale that
 * GetScaledFontSize and PrepareDynamicFont apply. When no table is loaded or an id is absent,
 * lookups return a MISSING TEXT marker.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using MiniJSON;

public class LocalisationManager : SingletonMonoBehaviour<LocalisationManager> {
	[Serializable]
	public class FontLanguageOverride
	{
		public UIFont m_Font;

		public LanguageEnum m_Language = LanguageEnum.en;
	}

	[Serializable]
	private class FontScaleOverride
	{
		public float m_FontScale = 1f;

		public LanguageEnum m_Language = LanguageEnum.en;

		[SerializeField]
		[Multiline]
		private string m_Notes = "";
	}

	public delegate void LocalisationManagerCallback();

	public bool m_Debug;

	public bool m_EditorOverride;

	[Tooltip("This should be a font that contains every single character like Arial")]
	public UIFont fallbackFont;

	[Tooltip("This should be a reference UIFont that points to your default font")]
	public UIFont referenceFont;

	[Tooltip("A list of fonts that should nopt be changed to the reference font on load")]
	public UIFont[] doNotOverride;

	public LocalisationManager.FontLanguageOverride[] LanguageOverrides;

	public LanguageEnum m_EditorLanguage = LanguageEnum.en;

	/// <summary>
	/// When set through ForceLanguage, this replaces the current language only when matching font
	/// and scale overrides; the loaded text table does not change.
	/// </summary>
	private string m_TempLanguage = "";

	private string m_CurrentLanguage = "";

	[SerializeField]
	private float m_FontScale = 1f;

	[SerializeField]
	private LocalisationManager.FontScaleOverride[] m_FontScaleOverrides;

	private Dictionary<string, string> m_TextList;

	private bool m_Loaded;

	private string m_LetterListExtention = "";

	private LocalisationManager.LocalisationManagerCallback m_LoadCallback;

	public string CurrentLanguage
	{
		get
		{
			return this.m_CurrentLanguage;
		}
	}

	public string ForceLanguage
	{
		set
		{
			this.m_TempLanguage = value;
		}
	}

	public float FontScale
	{
		get
		{
			return this.m_FontScale;
		}
	}

	public virtual string LetterListExtention
	{
		get
		{
			return this.m_LetterListExtention;
		}
		set
		{
			this.m_LetterListExtention = value;
		}
	}

	public LocalisationManager.LocalisationManagerCallback LoadLanguageCallback
	{
		get
		{
			return this.m_LoadCallback;
		}
		set
		{
			this.m_LoadCallback = value;
		}
	}

	public void Init()
	{
		this.FindLanguage();
	}

	private void FindLanguage()
	{
		// If the chosen language has no resource, m_Loaded stays false and English is tried. If
		// that also fails, m_TextList stays null and every lookup returns the missing-text marker.
		this.LoadLocalisation(this.GetLocalisationAs2CharCode());
		if (!this.m_Loaded) {
			this.LoadLocalisation("en");
		}
		// The first override whose enum name equals the language string is applied; with no match,
		// referenceFont.replacement keeps whatever it already held.
		for (int i = 0; i < this.LanguageOverrides.Length; i++) {
			if (this.LanguageOverrides[i].m_Language.ToString() == (string.IsNullOrEmpty(this.m_TempLanguage) ? this.m_CurrentLanguage : this.m_TempLanguage)) {
				this.referenceFont.replacement = this.LanguageOverrides[i].m_Font;
				break;
			}
		}
		// The scale is reset before matching so an earlier language's scale does not carry over;
		// the return keeps the first match.
		this.m_FontScale = 1f;
		for (int j = 0; j < this.m_FontScaleOverrides.Length; j++) {
			if (this.m_FontScaleOverrides[j].m_Language.ToString() == (string.IsNullOrEmpty(this.m_TempLanguage) ? this.m_CurrentLanguage : this.m_TempLanguage)) {
				this.m_FontScale = this.m_FontScaleOverrides[j].m_FontScale;
				return;
			}
		}
	}

	/// <summary>
	/// A stored GameLanguage preference is returned as it is, with no mapping. Otherwise device
	/// codes for Portuguese and the two Chinese scripts map to pt_br, zh_cn and zh_tw. Any other
	/// code falls through to Application.systemLanguage, and unlisted languages become en. The
	/// result is saved, so later calls return it directly; for example, device code fr with system
	/// language French gives fr.
	/// </summary>
	public string GetLocalisationAs2CharCode()
	{
		string text = "en";
		if (PlayerPrefs.HasKey("GameLanguage")) {
			text = PlayerPrefs.GetString("GameLanguage");
			return text;
		}
		text = FFUtils.GetLanguageCode();
		MoonBug.ApplicationData(0, "Device Language = " + text);
		switch (text) {
		case "pt":
		case "pt_BR":
			text = "pt_br";
			break;
		case "zh-Hans":
		case "zh_CN":
			text = "zh_cn";
			break;
		case "zh-Hant":
		case "zh_TW":
			text = "zh_tw";
			break;
		default:
			switch (Application.systemLanguage) {
			case SystemLanguage.Czech:
				text = "cs";
				break;
			case SystemLanguage.Danish:
				text = "da";
				break;
			case SystemLanguage.Dutch:
				text = "nl";
				break;
			case SystemLanguage.Finnish:
				text = "fi";
				break;
			case SystemLanguage.French:
				text = "fr";
				break;
			case SystemLanguage.German:
				text = "de";
				break;
			case SystemLanguage.Italian:
				text = "it";
				break;
			case SystemLanguage.Japanese:
				text = "ja";
				break;
			case SystemLanguage.Korean:
				text = "ko";
				break;
			case SystemLanguage.Norwegian:
				text = "no";
				break;
			case SystemLanguage.Portuguese:
				text = "pt";
				break;
			case SystemLanguage.Russian:
				text = "ru";
				break;
			case SystemLanguage.Spanish:
				text = "es";
				break;
			case SystemLanguage.Swedish:
				text = "sv";
				break;
			case SystemLanguage.Thai:
				text = "th";
				break;
			case SystemLanguage.Turkish:
				text = "tr";
				break;
			default:
				text = "en";
				break;
			}
			break;
		}
		PlayerPrefs.SetString("GameLanguage", text);
		return text;
	}

	/// <summary>
	/// Requests every character of the LetterList string plus LetterListExtention in the font
	/// texture at the scaled size. If the table lacks LetterList, the characters of the
	/// missing-text marker are requested instead.
	/// </summary>
	public void PrepareDynamicFont(Font lTargetFont, int lUnscaledFontSize)
	{
		string localisation = this.GetLocalisation(LocalisationEnum.LetterList.ToString());
		localisation += this.LetterListExtention;
		lTargetFont.RequestCharactersInTexture(localisation, this.GetScaledFontSize(lUnscaledFontSize));
	}

	public int GetScaledFontSize(int lFontSize)
	{
		// For example, size 24 at scale 1.25 gives 30, and at 0.9 gives 21.6, which rounds to 22.
		return Mathf.RoundToInt((float)lFontSize * this.FontScale);
	}

	/// <summary>
	/// Loading the language that is already loaded does nothing and skips the callback, while a
	/// different language is purged first. m_CurrentLanguage is set even when no resource is found,
	/// and the callback fires whether or not the load succeeded.
	/// </summary>
	public void LoadLocalisation(string lLanguage)
	{
		if (this.m_Loaded) {
			if (lLanguage != this.m_CurrentLanguage) {
				this.PurgeLocalisation();
			} else {
				return;
			}
		}
		this.m_CurrentLanguage = lLanguage;
		// The language code is used directly as the Resources path of a TextAsset holding one flat
		// JSON object.
		TextAsset textAsset = Resources.Load<TextAsset>(lLanguage);
		if (textAsset != null) {
			Dictionary<string, object> dictionary = (Dictionary<string, object>)MiniJSON.Json.Deserialize(textAsset.text);
			this.m_TextList = new Dictionary<string, string>();
			Dictionary<string, object>.Enumerator enumerator = dictionary.GetEnumerator();
			while (enumerator.MoveNext()) {
				KeyValuePair<string, object> current = enumerator.Current;
				// Values are stored through ToString, so non-string JSON values become their
				// string form.
				this.m_TextList.Add(current.Key, current.Value.ToString());
			}
			// The asset is unloaded once copied, because only the dictionary is kept.
			Resources.UnloadAsset(textAsset);
			this.m_Loaded = true;
		}
		if (this.m_LoadCallback != null) {
			this.m_LoadCallback();
		}
	}

	public string GetLocalisation(string lId)
	{
		if (this.m_TextList == null || !this.m_TextList.ContainsKey(lId)) {
			return string.Format("MISSING TEXT - {0}", lId);
		}
		// Debug mode wraps each found string in brackets, so Play shows as [Play]; the
		// missing-text marker is not wrapped.
		if (this.m_Debug) {
			return string.Format("[{0}]", this.m_TextList[lId]);
		}
		return this.m_TextList[lId];
	}

	public string GetLocalisation(LocalisationEnum lId)
	{
		return this.GetLocalisation(lId.ToString());
	}

	/// <summary>
	/// This performs the same lookup as GetLocalisation(string); the label argument is not read.
	/// </summary>
	public string GetLocalisationComponent(string pId, UILabel pLabel)
	{
		if (this.m_TextList == null || !this.m_TextList.ContainsKey(pId)) {
			return string.Format("MISSING TEXT - {0}", pId);
		}
		if (this.m_Debug) {
			return string.Format("[{0}]", this.m_TextList[pId]);
		}
		return this.m_TextList[pId];
	}

	public bool HasLocalisation(string lId)
	{
		return this.m_TextList != null && this.m_TextList.ContainsKey(lId);
	}

	/// <summary>
	/// After a purge, lookups return the missing-text marker until LoadLocalisation succeeds again.
	/// </summary>
	public void PurgeLocalisation()
	{
		this.m_TextList = null;
		this.m_Loaded = false;
	}

	/// <summary>
	/// Plural forms are separate ids with an s suffix. For id Coin, a val of 1 reads Coin, while 0,
	/// 2 or −1 read Coins.
	/// </summary>
	public string GetLocalisationPlural(string lId, int val)
	{
		if (val != 1) {
			lId += "s";
		}
		return this.GetLocalisation(lId);
	}

	public string GetLocalisationPlural(LocalisationEnum lId, int val)
	{
		return this.GetLocalisationPlural(lId.ToString(), val);
	}
}
