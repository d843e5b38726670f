/*
 * Collects the camera behaviours on child objects and drives the main camera from the active one
 * in LateUpdate. Each behaviour is keyed by part of its object name. BeginUse keeps the previous
 * behaviour updating while a weight rises from 0 to 1, blending position, rotation and field of
 * view, and then ends the old behaviour. The same object's curved-world component receives bend
 * values from the behaviours, and fog values can be saved into or blended between TransitionList
 * objects.
 */
using UnityEngine;
using System.Collections.Generic;

public class CameraController : SingletonMonoBehaviour<CameraController>
{
	/// <summary>
	/// Assigned in Start; CurveWorld, LerpFog and SaveFog all depend on it.
	/// </summary>
	public MiderelCurvedWorldController CurvedWorldController { get; private set; }
	
	public Transform focusTransform;
	public string defaultBehaviour;
	public Camera mainCamera;
	public Transform mainCameraTransform;

	public MeshRenderer mainCameraSkyQuad;
	
	private CameraBehaviour m_LastBehaviour;
	
	[SerializeField]
	private CameraBehaviour m_CurrentBehaviour;
	private Dictionary<string, CameraBehaviour> m_CameraBehaviours;
	
	// Transition Things
	public	bool			InTransition { get; private set; }
	
	/// <summary>
	/// Share of the current behaviour in the blend: 0 when a transition starts, 1 when it is
	/// finished.
	/// </summary>
	private float			m_TransitionWeight = 1;
	private float			m_TransitionTime = 1;
	
	private float 			m_AspectScale;
	public float AspectScale
	{
		get { return m_AspectScale; }
	}
	
	public CameraBehaviour CurrentBehaviour
	{
		get { return m_CurrentBehaviour; }
	}
	
	// Hack to refresh Camera behaviour
	public void ClearCameraBehaviour()
	{
		// With both references cleared, LateUpdate does nothing, and the next BeginUse accepts any
		// behaviour and starts it without a blend because no previous one exists.
		m_CurrentBehaviour = null;
		m_LastBehaviour = null;
	}

	public bool CurveWorld
	{
		// Reads and writes the component's bIsDisabled flag directly.
		get{ return CurvedWorldController.bIsDisabled; }
		set{ CurvedWorldController.bIsDisabled = value; }
	}
		
	void Start ()
	{
		mainCameraSkyQuad.gameObject.SetActive(true);
		CameraBehaviour[] behaviours = GetComponentsInChildren<CameraBehaviour>();
		m_CameraBehaviours 	= new Dictionary<string, CameraBehaviour>();
		CurvedWorldController = GetComponent<MiderelCurvedWorldController>();
		
		foreach(CameraBehaviour behaviour in behaviours)
		{
			// The key is the second '_'-separated part of the object name, so "Camera_Track"
			// becomes "Track". A name without '_' throws IndexOutOfRangeException, and a repeated
			// key throws ArgumentException.
			m_CameraBehaviours.Add(behaviour.name.Split('_')[1],behaviour);
			// controller is set before Reset because behaviours' Reset methods read it.
			behaviour.controller = this;
			behaviour.Reset();
		}
		
		// Starts the default behaviour with no blend.
		BeginUse(defaultBehaviour,false);
		m_AspectScale = 1.5f;
	}
	
	void LateUpdate()
	{
		if(m_CurrentBehaviour != null)
		{
			// Bend sizes are zeroed every frame before the active behaviours call
			// UpdateCurvedWorld with their weights.
			CurvedWorldController._V_CW_X_Bend_Size_GLOBAL = 0f;
			CurvedWorldController._V_CW_Y_Bend_Size_GLOBAL = 0f;
			m_CurrentBehaviour.InternalUpdate();
			m_CurrentBehaviour.InterpolateUpdateResults();
			m_CurrentBehaviour.UpdateCurvedWorld(CurvedWorldController, m_TransitionWeight);
			
			// During a transition both behaviours update, and the outgoing one gets the weight 1 -
			// m_TransitionWeight.
			if(InTransition)
			{
				m_LastBehaviour.InternalUpdate();
				m_LastBehaviour.InterpolateUpdateResults();
				m_LastBehaviour.UpdateCurvedWorld(CurvedWorldController, 1 - m_TransitionWeight);
				
				// With a transition time of 0.5 s at 60 fps, about 0.033 is added per frame, so
				// the blend ends after roughly 30 frames.
				m_TransitionWeight += Time.deltaTime / m_TransitionTime;
				
				// The weight is clamped at 1 and the old behaviour ended; the lerps below still
				// use its reference for this final frame.
				if(m_TransitionWeight >= 1)
				{
					InTransition = false;
					m_TransitionWeight = 1;
					
					EndUse (m_LastBehaviour);
				}
				
				mainCameraTransform.localPosition 	= Vector3.Lerp (m_LastBehaviour.m_Transform.localPosition, m_CurrentBehaviour.m_Transform.localPosition, m_TransitionWeight);
				mainCameraTransform.localRotation 	= Quaternion.Lerp (m_LastBehaviour.m_Transform.localRotation, m_CurrentBehaviour.m_Transform.localRotation ,m_TransitionWeight);
				mainCamera.fieldOfView 	= m_LastBehaviour.fieldOfView * (1 - m_TransitionWeight) + m_CurrentBehaviour.fieldOfView * m_TransitionWeight;

			}
			else
			{
				// With no transition the active behaviour's transform and field of view are copied
				// as they are.
				mainCameraTransform.localPosition 	= m_CurrentBehaviour.m_Transform.localPosition;
				mainCameraTransform.localRotation 	= m_CurrentBehaviour.m_Transform.localRotation;
				mainCamera.fieldOfView 	= m_CurrentBehaviour.fieldOfView;
			}
		}
	}

	public void BeginUse (string name, bool transition = true)
	{
		// An unknown name yields null, which BeginUse ignores.
		BeginUse(GetBehaviour(name),transition);
	}
	
	public void BeginUse (string name, float lTransition)
	{
		// Must follow BeginUse, which sets m_TransitionTime from the behaviour; this call
		// overrides it, even when the request was ignored.
		BeginUse(GetBehaviour(name),true);
		m_TransitionTime = lTransition;
	}
	
	public void BeginUse (CameraBehaviour lBehaviour, bool lTransition = true)
	{
		// Requesting null or the behaviour already active does nothing.
		if(lBehaviour != null && lBehaviour != m_CurrentBehaviour)
		{
			// A behaviour still fading out is ended now because it is about to lose its place as
			// the previous behaviour.
			if(InTransition && m_LastBehaviour != null)
			{
				m_LastBehaviour.EndUse();
			}
			
			lBehaviour.BeginUse();
			// Updated once at once so its transform is valid for the first blended frame.
			lBehaviour.InternalUpdate();
			
			m_LastBehaviour 	= m_CurrentBehaviour;
			
			m_CurrentBehaviour 	= lBehaviour;
	
			InTransition 		= lTransition && m_LastBehaviour != null;
			m_TransitionTime 	= m_CurrentBehaviour.transitionTime;
			m_TransitionWeight 	= 0;
			
			// When the behaviour's transitionTime is 0 or below but a blend was requested,
			// InTransition stays true with weight 1, so the next LateUpdate ends it after one
			// frame.
			if(!lTransition || m_LastBehaviour == null || m_CurrentBehaviour.transitionTime <= 0)
			{	
				m_TransitionWeight = 1;
			}
		}
	}
	
	private void EndUse (CameraBehaviour behaviour)
	{
		behaviour.EndUse();
	}

	private CameraBehaviour GetBehaviour (string name)
	{
		// Returns null before Start has built the dictionary or when the name is missing.
		if(m_CameraBehaviours != null && m_CameraBehaviours.ContainsKey(name))
		{
			return m_CameraBehaviours[name];
		}
		
		return null;
	}
	
	/// <summary>
	/// fogActive switches to the target at once, while the other values blend by lCurveDelta (0 =
	/// old, 1 = new) before UpdateVars applies them.
	/// </summary>
	internal void LerpFog(TransitionList lOldSettings, TransitionList lNextTransition, float lCurveDelta)
	{
		CurvedWorldController.enableFog = lNextTransition.fogActive;
		CurvedWorldController._V_CW_Fog_Color_GLOBAL = Color.Lerp(lOldSettings.fogColor,lNextTransition.fogColor,lCurveDelta);
		CurvedWorldController._V_CW_Fog_Density_GLOBAL = Mathf.Lerp(lOldSettings.fogDensity,lNextTransition.fogDensity,lCurveDelta);
		CurvedWorldController._V_CW_Fog_Start_GLOBAL = Mathf.Lerp(lOldSettings.fogStart,lNextTransition.fogStart,lCurveDelta);
		CurvedWorldController._V_CW_Fog_End_GLOBAL = Mathf.Lerp(lOldSettings.fogEnd,lNextTransition.fogEnd,lCurveDelta);
		CurvedWorldController._Fog_2_Color_GLOBAL = Color.Lerp(lOldSettings.fog2Color,lNextTransition.fog2Color,lCurveDelta);
		CurvedWorldController._Fog_2_Density_GLOBAL = Mathf.Lerp(lOldSettings.fog2Density,lNextTransition.fog2Density,lCurveDelta);
		CurvedWorldController._Fog_2_Start_GLOBAL = Mathf.Lerp(lOldSettings.fog2Start,lNextTransition.fog2Start,lCurveDelta);
		CurvedWorldController._Fog_2_End_GLOBAL = Mathf.Lerp(lOldSettings.fog2End,lNextTransition.fog2End,lCurveDelta);
		CurvedWorldController.UpdateVars();
	}
	
	/// <summary>
	/// Copies the current fog state into lTarget so it can serve as the starting settings for
	/// LerpFog.
	/// </summary>
	public void SaveFog(TransitionList lTarget)
	{
		lTarget.fogActive = CurvedWorldController.enableFog;
		lTarget.fogColor = CurvedWorldController._V_CW_Fog_Color_GLOBAL;
		lTarget.fogDensity = CurvedWorldController._V_CW_Fog_Density_GLOBAL;
		lTarget.fogStart = CurvedWorldController._V_CW_Fog_Start_GLOBAL;
		lTarget.fogEnd = CurvedWorldController._V_CW_Fog_End_GLOBAL;
		lTarget.fog2Color = CurvedWorldController._Fog_2_Color_GLOBAL;
		lTarget.fog2Density = CurvedWorldController._Fog_2_Density_GLOBAL;
		lTarget.fog2Start = CurvedWorldController._Fog_2_Start_GLOBAL;
		lTarget.fog2End = CurvedWorldController._Fog_2_End_GLOBAL;
	}
}
