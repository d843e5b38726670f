/*
 * Indexes a UI hierarchy for a singleton screen manager. On Awake it collects every UIPanel under
 * its parent by name and hides it, and it also collects sprites, textures, labels and buttons
 * whose names start with Managed, so callers can fetch them by name. DisplayPanel shows or hides
 * panels and keeps a list of active names, which drives the enable and disable events,
 * IsPanelActive and DisableAllPanels. GetTopPanel picks the deepest visible panel apart from a few
 * named exclusions, and the remaining helpers deactivate or destroy objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIBase<T> : SingletonMonoBehaviour<T> where T : UIBase<T>
{
	public delegate void PanelChanged(UIPanel pPanel);

	protected Dictionary<string, UIPanel> m_PanelList;

	private Dictionary<string, UISprite> m_SpriteList;

	private Dictionary<string, UITexture> m_TextureList;

	private Dictionary<string, UILabel> m_LabelList;

	private Dictionary<string, UIButton> m_ButtonList;

	private List<string> m_ActivePanelList;

	public event UIBase<T>.PanelChanged OnPanelEnabled;
	public event UIBase<T>.PanelChanged OnPanelDisabled;

	public override void Awake()
	{
		base.Awake();
		this.Init();
		GUI.enabled = false;
	}

	private void Init()
	{
		this.m_PanelList = new Dictionary<string, UIPanel>();
		this.m_ActivePanelList = new List<string>();
		// The search starts from the parent and includes inactive objects, so sibling hierarchies
		// are indexed too; the component needs a parent transform for this.
		UIPanel[] componentsInChildren = base.transform.parent.GetComponentsInChildren<UIPanel>(true);
		UIPanel uIPanel = null;
		for (int i = 0; i < componentsInChildren.Length; i++) {
			uIPanel = componentsInChildren[i];
			// Panels tagged IgnorePanel are neither indexed nor hidden.
			if (!(uIPanel.gameObject.tag == "IgnorePanel")) {
				// Panel names must be unique. A second panel with the same name on another object
				// is logged and left unindexed and active, while a second UIPanel on the same
				// GameObject is skipped silently.
				if (this.m_PanelList.ContainsKey(uIPanel.name)) {
					if (uIPanel.gameObject != this.m_PanelList[uIPanel.name].gameObject) {
						UnityEngine.Debug.LogError(string.Format("Duplicate panel:{0}\nOriginal - {1}\nDuplicate - {2}", new object[]
						{
							uIPanel.name,
							Generic.GameObjectPath(this.m_PanelList[uIPanel.name].gameObject),
							Generic.GameObjectPath(uIPanel.gameObject)
						}), uIPanel);
					}
				} else {
					this.m_PanelList.Add(uIPanel.name, uIPanel);
					// Every indexed panel starts hidden, so screens appear only through
					// DisplayPanel.
					uIPanel.gameObject.SetActive(false);
				}
			}
		}
		this.m_SpriteList = this.CollectManagedUI<UISprite>();
		this.m_TextureList = this.CollectManagedUI<UITexture>();
		this.m_LabelList = this.CollectManagedUI<UILabel>();
		this.m_ButtonList = this.CollectManagedUI<UIButton>();
	}

	/// <summary>
	/// Only components whose names start with Managed are indexed, and the first of a duplicate
	/// name wins. A duplicate on another GameObject, such as two labels named ManagedScore under
	/// different panels, is logged.
	/// </summary>
	private Dictionary<string, T2> CollectManagedUI<T2>() where T2 : UnityEngine.Component
	{
		Dictionary<string, T2> dictionary = new Dictionary<string, T2>();
		T2[] componentsInChildren = base.transform.parent.GetComponentsInChildren<T2>(true);
		if (componentsInChildren != null) {
			for (int i = 0; i < componentsInChildren.Length; i++) {
				if (componentsInChildren[i].name.StartsWith("Managed")) {
					if (!dictionary.ContainsKey(componentsInChildren[i].name)) {
						dictionary.Add(componentsInChildren[i].name, componentsInChildren[i]);
					} else if (componentsInChildren[i].gameObject != dictionary[componentsInChildren[i].name].gameObject) {
						UnityEngine.Debug.LogError(string.Format("({0})Duplicate Name = {1}\nOriginal = {2}", componentsInChildren.GetType().ToString(), Generic.GameObjectPath(componentsInChildren[i].gameObject), Generic.GameObjectPath(dictionary[componentsInChildren[i].name].gameObject)));
					}
				}
			}
		}
		return dictionary;
	}

	public bool IsPanelActive(string name)
	{
		return this.m_ActivePanelList.Contains(name);
	}

	public UIPanel[] GetAllPanels()
	{
		List<UIPanel> list = new List<UIPanel>();
		list.AddRange(this.m_PanelList.Values);
		return list.ToArray();
	}

	public virtual UIPanel GetPanel(string lName)
	{
		if (this.m_PanelList.ContainsKey(lName)) {
			return this.m_PanelList[lName];
		}
		return null;
	}

	public virtual UIPanel DisplayPanel(string lName, bool lShow)
	{
		UIPanel panel = this.GetPanel(lName);
		if (panel != null) {
			MoonBug.Log(string.Format("[UI]DisplayPanel {0} = {1}", lName, lShow.ToString()), false);
			panel.gameObject.SetActive(lShow);
			// The name is recorded only when an enable handler is subscribed, and that handler
			// fires once until the panel is hidden again; without a subscriber, IsPanelActive
			// stays false for the panel. Hiding fires the disable handler if there is one and
			// removes the name.
			if (lShow && this.OnPanelEnabled != null) {
				if (!this.m_ActivePanelList.Contains(lName)) {
					this.OnPanelEnabled(panel);
					this.m_ActivePanelList.Add(lName);
				}
			} else if (!lShow) {
				if (this.OnPanelDisabled != null) {
					this.OnPanelDisabled(panel);
				}
				this.m_ActivePanelList.Remove(lName);
			}
		}
		return panel;
	}

	/// <summary>
	/// Returns the live list, so a caller that changes it changes the manager's state.
	/// </summary>
	public List<string> GetActivePanels()
	{
		return this.m_ActivePanelList;
	}

	public void DisableAllPanels()
	{
		// Each hide removes entry 0 from the list, so the loop shrinks the list until it is empty.
		while (this.m_ActivePanelList.Count > 0) {
			this.DisplayPanel(this.m_ActivePanelList[0], false);
		}
	}

	public virtual UISprite GetSprite(string lName)
	{
		if (this.m_SpriteList.ContainsKey(lName)) {
			return this.m_SpriteList[lName];
		}
		return null;
	}

	public virtual UITexture GetTexture(string lName)
	{
		if (this.m_TextureList.ContainsKey(lName)) {
			return this.m_TextureList[lName];
		}
		return null;
	}

	public virtual UILabel GetLabel(string lName)
	{
		if (this.m_LabelList.ContainsKey(lName)) {
			return this.m_LabelList[lName];
		}
		return null;
	}

	public virtual UIButton GetButton(string lName)
	{
		if (this.m_ButtonList.ContainsKey(lName)) {
			return this.m_ButtonList[lName];
		}
		return null;
	}

	/// <summary>
	/// Hides the panel that contains the tweener, button or event trigger whose callback is
	/// currently running. It goes straight to SetActive and bypasses DisplayPanel, so the active
	/// list and events are not updated.
	/// </summary>
	public void DisablePanelCallback()
	{
		if (UITweener.current != null) {
			UITweener.current.GetComponentInParent<UIPanel>().gameObject.SetActive(false);
		}
		if (UIButton.current != null) {
			UIButton.current.GetComponentInParent<UIPanel>().gameObject.SetActive(false);
		}
		if (UIEventTrigger.current != null) {
			UIEventTrigger.current.GetComponentInParent<UIPanel>().gameObject.SetActive(false);
		}
	}

	public UIPanel GetTopPanel()
	{
		// Starting below every depth lets any visible panel win. Ties keep the first one found,
		// and if only excluded panels are visible the result is null.
		int num = -2147483648;
		UIPanel result = null;
		Dictionary<string, UIPanel>.Enumerator enumerator = this.m_PanelList.GetEnumerator();
		while (enumerator.MoveNext()) {
			if (enumerator.Current.Value.gameObject.activeInHierarchy) {
				if (enumerator.Current.Value.depth > num) {
					if (enumerator.Current.Value.name != "Fade") {
						if (enumerator.Current.Value.name != "PurchaseTutorial") {
							if (enumerator.Current.Value.name != "ToastMessage") {
								if (enumerator.Current.Value.name != "TapInstruction") {
									if (!enumerator.Current.Value.name.StartsWith("Window0")) {
										result = enumerator.Current.Value;
									}
								}
							}
						}
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Deactivating and unparenting first takes the object out of the hierarchy at once, because
	/// Destroy only takes effect at the end of the frame; for example, the old parent's childCount
	/// drops immediately.
	/// </summary>
	public void DestroyItemNGUI(GameObject lGo)
	{
		lGo.SetActive(false);
		lGo.GetComponent<Transform>().parent = null;
		UnityEngine.Object.Destroy(lGo);
	}

	public void DestroyItemNGUI(Transform lTransfrom)
	{
		GameObject gameObject = lTransfrom.gameObject;
		gameObject.SetActive(false);
		lTransfrom.parent = null;
		UnityEngine.Object.Destroy(gameObject);
	}
}
