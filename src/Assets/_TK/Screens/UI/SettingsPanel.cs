/*
 * Holds inspector-assigned references for one settings row: its label and icons, an on/off toggle
 * with its two roots, and a button.
 */
using UnityEngine;

public class SettingsPanel : MonoBehaviour
{
	//Settings labels & icons
	public UILabel name;
	public UISprite icon, iconSnug, mainBG;
	
	//Toggles
	[Header("-Toggle-")]
	public UIButton toggle;
	public GameObject toggleRootOn;
	public GameObject toggleRootOff;
	
	//Buttons
	[Header("-Button-")]
	public UIButton button;
	public UISprite buttonAlpha, tick, buttonBG;
	public UILabel buttonText;
}
