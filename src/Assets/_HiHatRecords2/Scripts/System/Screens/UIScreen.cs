using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using BrivaRo.Metrics;

/// <summary>
/// Exactly one screen is current. Screens it replaced sit in a static stack shared by all screens
/// and are restored when the current one hides.
/// </summary>
public class UIScreen : MonoBehaviour {
	
	public bool m_Popup;
	public Transform m_CameraPosition;	

	static private List<UIScreen> m_Stack = new List<UIScreen>();



	#region Stack operations.
	static private void StackPush(UIScreen lScreen) {		
		m_Stack.Add(lScreen);
	}

	static private UIScreen StackPop() {
		if (m_Stack.Count > 0) {			
			UIScreen lPopScreen = m_Stack[m_Stack.Count-1];
			m_Stack.RemoveAt(m_Stack.Count-1);

			return lPopScreen;
		}

		return null;
	}

	/// <summary>
	/// Pushes the Screen onto the Stack, but does NOT call ShowMenu on it.
	/// </summary>
	/// <param name="lScreen">The screen which will be pushed onto the Stack.</param>
	static public void PushWithoutShowing(UIScreen lScreen) {
		StackPush(lScreen);
	}

	static public void ClearStack(bool lHideActive) {
		while( m_Stack.Count > 0 ) {
			UIScreen lScreen = StackPop();

			// Each screen is popped before it is hidden. HideMenu then finds it neither current
			// nor stacked and leaves the stack alone.
			if (lScreen.IsScreenActive) {
				lScreen.HideMenu();
			}
		}

		// The current screen is never on the stack. With the stack now empty, hiding it also sets
		// m_ScreenCurrent to null.
		if( lHideActive && m_ScreenCurrent != null ) {
			m_ScreenCurrent.HideMenu();	
		}
	}

	static private void StackRemove(UIScreen lScreen) {
		m_Stack.Remove(lScreen);
	}

	static public bool IsScreenInStack(UIScreen lScreen) {
		for(int i=0; i<m_Stack.Count; i++) {
			if (m_Stack[i] == lScreen) {
				return (true);
			}
		}
		return (false);
	}
	#endregion



	#region PROERTIES.

	static private UIScreen m_ScreenCurrent;
	static public UIScreen TopScreen {
		get { return m_ScreenCurrent; }
	}

	private UI m_UiInstance;
	public UI UiInstance {
		get {
			if (m_UiInstance == null) {
				m_UiInstance = SingletonMonoBehaviour<UI>.Instance;
			}

			return (m_UiInstance);
		}
	}

	virtual protected string m_ScreenName {
		get { return ""; }
	}

	public string ScreenName {
		get { return (m_ScreenName); }
	}

	private bool m_ScreenActive;
	public bool IsScreenActive {
		get { return (m_ScreenActive); }
	}
	#endregion

	public virtual void Awake() {
	}

	public virtual void Start() {
	}

	public virtual void OnEnable() {
	}

	public virtual void OnDisable() {
		// Disabling only clears the active flag; stack and current screen are left untouched.
		m_ScreenActive = false;
	}

	#region Show / Hide.
	public virtual void ShowMenu() {
		// Flag the screen as active.
		m_ScreenActive = true;

		// Assign the Back-Button responsibility to this Screen.
		var lGameController = SingletonMonoBehaviour<GameController>.Instance;
		lGameController.BackButtonFN = this.BackButton;

		// Update Metrics with our page navigation.
		if( string.IsNullOrEmpty(m_ScreenName)==false ) {
			MetricsManager.LogEvent("Misc", "ShowMenu", new Dictionary<string, object>() { { "PageName", m_ScreenName } });
		}

		// Tell the Screen to display its programatically-linked Panel.
		DisplayPanel(m_ScreenName, true);

		// Expect to move the camera somwehere...
		if ( m_CameraPosition != null ) {
			UiInstance.NewCameraPosition( m_CameraPosition, 0.5f );
		}
		
		// Showing the current screen again does not push it a second time.
		if( m_ScreenCurrent != this ) {

			if( m_ScreenCurrent != null ) {

				// Store the current screen.
				StackPush(m_ScreenCurrent);

				// A popup still pushes the screen beneath it, so hiding the popup makes that
				// screen current again without calling its ShowMenu.
				if( !m_Popup ) {
					// Ask the current screen to hide itself.
					m_ScreenCurrent.HideMenu ();
				}
			}
			
			// Store new screen.
			m_ScreenCurrent = this;
		}

		// Add a little delay so that each screen has time to display correctly.
		// Otherwise, some GUI elements (e.g. coin counter) were appearing in the upper left corner.
		this.InvokeFrameFF("ShowMenu_InvokeNextFrame", 1);
	}

	public virtual void ShowMenu_InvokeNextFrame() {
	}

	public virtual void HideMenu() {
		// Cancels the pending next-frame call, so a screen hidden in the frame it was shown never
		// runs ShowMenu_InvokeNextFrame.
		this.CancelInvokeFF("ShowMenu_InvokeNextFrame");

		m_ScreenActive = false;

		// Ask GUI to hide this panel in code.
		DisplayPanel(m_ScreenName, false);

		// Only pop a new screen from the stack if we're removing the current one.
		// If we're hiding a "Popup", then it will just remove itself from the list (the next bit of the if-statement).
		if( m_ScreenCurrent == this ) {
			
			// If the stack no longer contains this screen.
			if(!m_Stack.Contains(this)) {

				// If the stack is empty.
				if(m_Stack.Count == 0) {

					m_ScreenCurrent = null;
					return;
				}

				UIScreen lScreen = m_ScreenCurrent;
				// Example: show A, then B. The stack holds [A] and B is current. Hiding B pops A
				// and, since B is no popup, shows A again; A is current, so it is not re-pushed.
				m_ScreenCurrent = StackPop();

				// Relay back-button switch.
				if( m_ScreenCurrent != null ) {

					// Only display previous screen, if this screen wasn't a Popup.
					if( !lScreen.m_Popup ) {						
						m_ScreenCurrent.ShowMenu();
					}					
				
					// Only overwrite the Back-Button responsibility, if we're successful at finding a previous one.
					GameController lGameController = SingletonMonoBehaviour<GameController>.Instance;
					lGameController.BackButtonFN = m_ScreenCurrent.BackButton;
				}
			}

		} else {

			// If the stack contains this screen --- i.e. hidden by someone else.
			if( m_Stack.Contains(this) ) {

				// A stacked screen hidden elsewhere is removed, so it is not restored later.
				StackRemove(this);
			}
		}
	}

	virtual protected void BackButton() {
		HideMenu();
	}
	#endregion

	#region Screen Layout management.
	protected UIPanel GetPanel( string lName ) {
		return (UiInstance.GetPanel(lName));
	}

	protected UIPanel DisplayPanel( string lName, bool lShow = true ) {
		return (UiInstance.DisplayPanel(lName, lShow));
	}

	virtual protected UISprite GetSprite(string lName) {
		return (UiInstance.GetSprite(lName));
	}

	virtual protected UITexture GetTexture(string lName) {
		return (UiInstance.GetTexture(lName));
	}

	virtual protected UILabel GetLabel(string lName) {
		return (UiInstance.GetLabel(lName));
	}

	virtual protected UIButton GetButton(string lName) {
		return (UiInstance.GetButton(lName));
	}

	#endregion
}
