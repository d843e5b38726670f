using UnityEngine;

/// <summary>
/// UIConenctivityBridge connects a ConnectivityMonitor to a server connection with UI
/// 
/// Essentially, this monitors a -Server Connection- via the ConnectivityMonitor,
/// and disables/enables server-integrated buttons when connection is lost/gained.
/// </summary>
public class UIConnectivityBridge : SingletonMonoBehaviour<UIConnectivityBridge>
{
  [Tooltip("Names of Managed buttons which should be disabled when offline")]
  public string[] OnlineOnlyButtons = new string[0];

  /////////////////////////////////
  // UNITY MESSAGES

	void Start ()
  {
  }

  void Update()
  {
    // Polls each frame until a primary monitor exists, subscribes once, then disables itself. This
    // keeps the handlers from being added again on later frames.
    if(ConnectivityMonitor.Primary != null)
    {
      ConnectivityMonitor.Primary.OnConnectionUp += OnConnectionUp;
      ConnectivityMonitor.Primary.OnConnectionDown += OnConnectionDown;

      this.enabled = false;
    }
  }

  /////////////////////////////////
  // PUBLIC METHODS - EventHandlers
  public void OnConnectionUp(EvneDor.BasicFuzzNetter fuzznet)
  {
    EnableAllButtons(true);
  }

  public void OnConnectionDown(EvneDor.BasicFuzzNetter fuzznet)
  {
    EnableAllButtons(false);
  }

  /////////////////////////////////
  // PRIVATE METHODS - Button Manipulation
  private void EnableAllButtons(bool enabled)
  {
    for(int i=0; i<OnlineOnlyButtons.Length; ++i)
    {
      // Unknown names are logged and skipped. The remaining buttons are still updated.
      UIButton b = SingletonMonoBehaviour<UI>.Instance.GetButton(OnlineOnlyButtons[i]);
      if(b == null)
      {
        Debug.LogError("[Connectivity] Error while attempting to " + (enabled ? "enable" : "disable") + " button. No such Managed button '" + OnlineOnlyButtons[i] + "'.");
        continue;
      }

      EnableButton(b, enabled);
    }
  }

  // Enables or disables the button's collider. An active button is briefly
  // deactivated while its collider changes, then activated again.
  public static void EnableButton(UIButton button, bool enabled)
  {
    bool originallyActive = button.gameObject.activeInHierarchy;

    // An inactive button is left inactive; only its collider changes.
    if(originallyActive)
    {
      button.gameObject.SetActive(false);
    }

    // The button must carry a BoxCollider2D.
    button.gameObject.GetComponent<BoxCollider2D>().enabled = enabled;

    if(originallyActive)
    {
      button.gameObject.SetActive(true);
    }
  }
}
