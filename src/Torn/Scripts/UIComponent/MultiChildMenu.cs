/*
 * A generic singleton menu that pairs a scrolling wheel of items (FFGridWrap) with child windows.
 * Each wheel item matches the child window that has the same GameObject name, compared
 * case-sensitively, so an item named "Shop" opens the window named "Shop". Showing the menu
 * centres the wheel on a target item, by default the first child screen, and registers the wheel
 * callbacks. When the wheel centres on an item, the next screen is chosen and the open one closes.
 * When the movement ends, the chosen screen opens. Hiding the menu deactivates every child and
 * clears this state.
 */
using System;
using UnityEngine;

public class MultiChildMenu<T> : UISingletonScreen<MultiChildMenu<T>>
{
    #region Public Variables

    [Header("-= Control =-")]
    [SerializeField] protected GameObject m_SelectionWheel;
    
    [Header("-= Content =-")]
    [SerializeField] protected FFWindow[] m_ChildScreens;
    [SerializeField] protected FFGridWrap m_WheelGrid;
    #endregion

    #region Protected Variables
    protected FFWindow m_NextScreen;
    protected FFWindow m_ActiveScreen;
    /// <summary>
    /// Name of the wheel item to centre on at the next show; it is cleared on hide.
    /// </summary>
    protected string m_NextFocus;
    #endregion

    #region UI Methods

    public void ShowMenuWithTarget(string lInitialTarget)
    {
        // The target is stored before ShowMenu because it is read during the next-frame show step.
        m_NextFocus = lInitialTarget;
        ShowMenu();
    }

    public override void ShowMenu()
    {
        base.ShowMenu();
    }

    public override void ShowMenu_InvokeNextFrame()
    {
        base.ShowMenu_InvokeNextFrame();

        if (string.IsNullOrEmpty(m_NextFocus))
        {
            // An empty target falls back to the first child screen's name; this needs at least one
            // child screen.
            m_NextFocus = m_ChildScreens[0].name;
        }

        if (m_WheelGrid == null)
        {
            // When no grid is assigned, the first FFGridWrap under the selection wheel is used.
            m_WheelGrid = m_SelectionWheel.GetComponentInChildren<FFGridWrap>();
        }

        if (m_WheelGrid != null)
        {
            m_WheelGrid.CenterOnChildCallback(_FinishedMovingCallback, _CenterOnChildCallback);
            m_WheelGrid.DragCallback(_OnDragStart, _OnDragFinish);

            Transform gridTransform = m_WheelGrid.transform;
            for (int i = 0; i < gridTransform.childCount; ++i)
            {
                // Wheel items with no matching window only log a warning, but selecting one later
                // logs an error and opens nothing.
                if (GetChildPage(gridTransform.GetChild(i).name) == null)
                {
                    Debug.LogWarning("Unable to find child window matching the menu item name '" + gridTransform.GetChild(i).name + "'");
                }
            }

            m_WheelGrid.CenterOnChild(m_NextFocus);
        }
    }

    public override void HideMenu()
    {
        base.HideMenu();

        for (int i = 0; i < m_ChildScreens.Length; ++i)
        {
            m_ChildScreens[i].gameObject.SetActive(false);
        }

        m_NextFocus = "";
        m_NextScreen = null;
        m_ActiveScreen = null;
    }

    #endregion

    #region Protected Methods

    protected FFWindow GetChildPage(string lName)
    {
        for (int i = 0; i < m_ChildScreens.Length; ++i)
        {
            if (m_ChildScreens[i].name.Equals(lName))
            {
                return m_ChildScreens[i];
            }
        }

        return null;
    }

    protected virtual void _FinishedMovingCallback()
    {
        // Re-centring on the screen that is already open does nothing, so it is not reopened.
        if(m_NextScreen == m_ActiveScreen)
        {
            return;
        }
        m_ActiveScreen = m_NextScreen;
        // The window is activated first because HideMenu deactivates all children.
        if (!m_ActiveScreen.gameObject.activeInHierarchy)
        {
            m_ActiveScreen.gameObject.SetActive(true);
        }
        m_ActiveScreen.OpenWindow();
    }

    protected virtual void _CenterOnChildCallback(GameObject lChild)
    {
        m_NextScreen = GetChildPage(lChild.name);
        // Moving to a different item closes the current window through the same path as the start
        // of a drag.
        if (m_NextScreen != m_ActiveScreen)
        {
            _OnDragStart();
        }

        if(m_NextScreen == null)
        {
            Debug.LogError("CRITICAL ERROR: Unable to find child page matching the menu item name '" + lChild.name + "'");
        }
    }

    protected virtual void _OnDragStart()
    {
        if (m_ActiveScreen != null)
        {
            // The window is closed and forgotten, so the next finished move opens its target
            // again, even if it is the same window.
            m_ActiveScreen.CloseWindow(m_ActiveScreen.name);
            m_ActiveScreen = null;
        }
    }

    protected void _OnDragFinish()
    {

    }
    #endregion
}
