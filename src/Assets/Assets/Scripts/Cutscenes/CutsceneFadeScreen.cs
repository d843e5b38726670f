/*
 * Drives the alpha of the UI panel named CutsceneFlash from an animation curve while a sequencer
 * event runs. Setup shows the panel once, caches it and tints its sprite with fadeColour.
 * ProcessEvent samples the curve. EndEvent and UndoEvent hide the panel and drop the cache, so the
 * next event fetches and tints it again. Every step is skipped outside play mode.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("NGUI Fade Screen")]
[USequencerEvent("BrivaRo/NGUI Fade Screen")]
public class USNGUIFadeScreenEvent : USEventBase
{
    /// <summary>
    /// Default shape: opacity rises from 0 to 1 over the first second, holds until 3, then falls
    /// back to 0 at 4.
    /// </summary>
    public AnimationCurve fadeCurve = new AnimationCurve(new Keyframe(0.0f, 0.0f), new Keyframe(1.0f, 1.0f), new Keyframe(3.0f, 1.0f), new Keyframe(4.0f, 0.0f));
    public Color fadeColour = Color.black;
    public UILayer uiLayer;

    private float currentCurveSampleTime;

    public static Texture2D texture;

    private UIPanel m_FadePanel;


    public override void FireEvent()
    {
        if (Application.isPlaying)
        {
			Setup();
            m_FadePanel.alpha = 0;
        }
    }

    public override void ProcessEvent(float deltaTime)
    {
        if (Application.isPlaying)
        {
            Setup();
            currentCurveSampleTime = deltaTime;

            float opacity = fadeCurve.Evaluate(currentCurveSampleTime);
            // Clamps the sample to [0,1], so a curve overshoot of 1.2 gives alpha 1.
            opacity = Mathf.Min(Mathf.Max(0.0f, opacity), 1.0f);
            m_FadePanel.alpha = opacity;

        }
    }

    public override void EndEvent()
    {
        if (Application.isPlaying)
        {
            SingletonMonoBehaviour<UI>.Instance.DisplayPanel("CutsceneFlash", false);
			m_FadePanel = null;
		}
    }

    public override void StopEvent()
    {
        UndoEvent();
    }

    public override void UndoEvent()
    {
        if (Application.isPlaying)
        {
            Setup();
            currentCurveSampleTime = 0.0f;
            m_FadePanel.alpha = 0;

            SingletonMonoBehaviour<UI>.Instance.DisplayPanel("CutsceneFlash", false);
			m_FadePanel = null;
		}
    }

	private void Setup()
	{
		if(m_FadePanel == null)
		{
			m_FadePanel = SingletonMonoBehaviour<UI>.Instance.DisplayPanel("CutsceneFlash");
			SingletonMonoBehaviour<UI>.Instance.GetSprite("ManagedSprite CutsceneFlash").color = fadeColour;
		}
	}
}
