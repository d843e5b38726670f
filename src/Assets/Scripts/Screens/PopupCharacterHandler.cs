/// <summary>
/// Shows the current character inside a popup and restores it afterwards. It does this by driving
/// the CharacterManager and MiderelController singletons, and it keeps the last window layout it
/// was given in displayData so the position can be re-applied later.
/// </summary>
[System.Serializable]
public class PopupCharacterHandler
{
    public CharacterManager.WindowDisplayData displayData;

    public void SetupCharacterForPopup(CharacterManager.WindowDisplayData lDisplayData, eAvatar lAvater, string lGear, string lHeadgear, string lSkateboard)
    {
        // A null argument keeps the layout from an earlier call, so UpdateCharacterPosition below
        // still uses the previous focal point, scale and rotation.
        if (lDisplayData != null)
        {
            displayData = lDisplayData;
        }

        SingletonMonoBehaviour<CharacterManager>.Instance.LoadCharacter(lAvater, lGear, lHeadgear, lSkateboard);
        UISingletonScreen<MainMenuScreen>.Instance.SetAnimationVariationEnabled(false);

        UpdateCharacterPosition();

        // The clip starts and is moved to time 1, which is one second into SkateboardIn because
        // AnimationState.time is in seconds. BoardCycle is queued to follow it.
        SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimationInstant("SkateboardIn");
        SingletonMonoBehaviour<MiderelController>.Instance.GetAnimationState("SkateboardIn").time = 1;
        SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimationQueued("BoardCycle");
        SingletonMonoBehaviour<CharacterManager>.Instance.ResetShadow();
    }

    public void UpdateCharacterPosition()
    {
        // With no layout stored, this does nothing, and the character window is neither shown nor
        // moved.
        if (displayData == null)
        {
            return;
        }

        SingletonMonoBehaviour<CharacterManager>.Instance.DisplayCharacterWindow(displayData.FocalPoint, displayData.Scale, displayData.Rotation);
        SingletonMonoBehaviour<CharacterManager>.Instance.ResetShadow();
    }

    /// <summary>
    /// Undoes SetupCharacterForPopup: it returns to the FrontEnd animation, closes the character
    /// window, reloads the default character and board, and refreshes the front-end view.
    /// </summary>
    public void ResetCharacter()
    {
        SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimationInstant("FrontEnd");
        SingletonMonoBehaviour<CharacterManager>.Instance.StopDisplayCharacterWindow();
        SingletonMonoBehaviour<CharacterManager>.Instance.ResetCharacter();
        SingletonMonoBehaviour<CharacterManager>.Instance.RefreshSkateboard();
        SingletonMonoBehaviour<UI>.Instance.FrontendCharacterUpdate();
    }
}
