/*
 * Localises a UILabel. On Awake it switches the label's bitmap font to LocalisationManager's
 * reference font unless the font is listed in doNotOverride, and it scales the font size by the
 * manager's scale. Each OnEnable sets the text from m_Id unless m_notLocalised is checked.
 * UILocalisationAttribute only carries a starts-with filter string.
 */
using System;
using UnityEngine;

public class UILocalisationAttribute : PropertyAttribute
{
	public string filterStartsWith;

	public UILocalisationAttribute(string pFilterStartsWith = null)
	{
		this.filterStartsWith = pFilterStartsWith;
	}
}
public class UILocalisation : MonoBehaviour
{
	[Header("Use localised font switching only"), Tooltip("If this box is checked then the localisation ID will be ignored but the font in the UILabel for this GameObject will be swapped according to the rules in LocalisationManager")]
	public bool m_notLocalised;
	public string m_Id = "";

	private UILabel m_Label;

	private int m_OriginalSize;

	public void Awake()
	{
		this.m_Label = base.GetComponent<UILabel>();
		if (this.m_Label != null && Array.IndexOf<UIFont>(SingletonMonoBehaviour<LocalisationManager>.Instance.doNotOverride, this.m_Label.bitmapFont) == -1) {
			this.m_Label.bitmapFont = SingletonMonoBehaviour<LocalisationManager>.Instance.referenceFont;
		}
		// The unscaled size is captured once, so scaling always starts from the authored size; for
		// example, 20 at scale 1.5 becomes 30.
		this.m_OriginalSize = this.m_Label.fontSize;
		this.ResizeCheck();
	}

	private void ResizeCheck()
	{
		int scaledFontSize = SingletonMonoBehaviour<LocalisationManager>.Instance.GetScaledFontSize(this.m_OriginalSize);
		// A scale that rounds to 0 leaves the size unchanged.
		if (this.m_Label.fontSize != scaledFontSize && scaledFontSize != 0) {
			this.m_Label.fontSize = scaledFontSize;
		}
	}

	public void SetID(string id)
	{
		this.m_Id = id;
		UILabel component = base.GetComponent<UILabel>();
		if (component != null) {
			component.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisationComponent(id, component);
		}
	}

	private void OnEnable()
	{
		if (!this.m_notLocalised) {
			this.SetID(this.m_Id);
		}
	}
}
