/*
 * Goals screen bound to the "InnerGoalsMenu" panel; its three overrides only forward to
 * MultiChildMenu.
 */
using UnityEngine;

public class GoalsMenu : MultiChildMenu<GoalsMenu>
{
    protected override string m_ScreenName
    {
        get
        {
            return "InnerGoalsMenu";
        }
    }

    public override void ShowMenu()
    {
        base.ShowMenu();
    }

    public override void HideMenu()
    {
        base.HideMenu();
    }

    protected override void _FinishedMovingCallback()
    {
        base._FinishedMovingCallback();
    }
}
