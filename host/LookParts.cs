// The game scene's look and sound: the camera rig's behaviours and filters, the zone's effects and the menu's cutscenes.
using System;
using System.Linq;
using UnityEngine;
using WellFired;

public static partial class Program
{
    static partial void LookParts(GameObject pUIRoot)
    {
        // The cameras that the troll asks for by name during a run: a follow behaviour each. The main camera is the one
        // that the UI and the debug filters reach.
        CameraController lCamera = GameObject.Find("CameraController").GetComponent<CameraController>();
        foreach (string lName in new[] { "FollowThemeStart", "FollowSpeed", "FollowBoost", "FollowEndTheme", "FollowTunnel", "FollowDuck" })
        {
            Child(lCamera.gameObject, "Camera_" + lName, typeof(CameraBehaviourFollow));
        }
        lCamera.mainCamera.tag = "MainCamera";
        // The screenshots of the main camera, blurred or not; the blur is off until a screenshot turns it on.
        ScreenCapture lCapture = lCamera.mainCamera.gameObject.AddComponent<ScreenCapture>();
        lCapture.m_BlurEffect = lCamera.mainCamera.gameObject.AddComponent<UnityStandardAssets.ImageEffects.BlurOptimized>();
        lCapture.m_BlurEffect.enabled = false;
        pUIRoot.GetComponentInChildren<UI>(true).m_MainCameraGO = lCamera.mainCamera.gameObject;
        // The filters that an outfit names, each by its component's name; the debug test of every filter.
        Root<DebugCameraFXManager>("DebugCameraFXManager");
        CameraFilterManager lFilters = GameObject.Find("CameraFilterManager").GetComponent<CameraFilterManager>();
        lFilters.AllFilters = lFilters.AvailableFilterList.Select(lFilter => new CameraFilterManager.FilterType { FilterName = lFilter.FilterComponent, filterType = lFilter, filterColor = Color.white }).ToList();
        // The Core zone's fog, sky and clear colour.
        Color lSky = new Color(0.6f, 0.8f, 1f);
        GameObject.Find("EffectsManager").GetComponent<EffectsManager>().m_Settings.Add(new TransitionList { zoneName = "Core", renderChange = true, fogActive = true,
            fogColor = lSky, fogStart = 50f, fogEnd = 300f, cameraClearColor = lSky, skyQuadMaterial = new Material(), BloomCurve = new AnimationCurve() });
        // The troll's idle cutscenes at the main menu, a sequence each, shown while it plays; the first fades the screen
        // through the cutscene flash.
        CutsceneManager lCutscenes = GameObject.Find("CutsceneManager").GetComponent<CutsceneManager>();
        lCutscenes.m_CutsceneList = Enumerable.Range(1, 3).Select(i => new CutsceneManager.CutsceneItem { m_Name = "Miderel_FrontEndVariation0" + i,
            m_Cutscene = (USSequencer)Child(lCutscenes.m_CutsceneSequences, "Miderel_FrontEndVariation0" + i, typeof(USSequencer)) }).ToArray();
        Child(lCutscenes.m_CutsceneList[0].m_Cutscene.gameObject, "Fade", typeof(USNGUIFadeScreenEvent));
        Array.ForEach(lCutscenes.m_CutsceneList, lItem => lItem.m_Cutscene.gameObject.SetActive(false));
    }
}
