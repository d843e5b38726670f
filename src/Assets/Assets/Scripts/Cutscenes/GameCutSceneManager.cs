/*
 * Plays named sequencer cutscenes one at a time and owns the two cutscene cameras. PlayCutscene
 * finds an item by name, stops any current one and activates and plays the new sequence.
 * StopCutscene reverses this and returns both cameras to an inactive default state. Setting
 * CameraCenterFlocalPosition rebuilds an off-centre perspective matrix, which LateUpdate writes to
 * the cutscene camera every frame.
 */
using UnityEngine;

using UnityEngine.SceneManagement;

using WellFired;

public class CutsceneManager : SingletonMonoBehaviour<CutsceneManager>
{	
	[System.Serializable]
	public class CutsceneItem
	{
		public USSequencer		m_Cutscene;

		public string			m_Name							= "";	
	}

	public Transform			m_CutsceneObjects;
	public GameObject			m_CutsceneCameraGameObject;
	public GameObject			m_SubCutsceneCameraGameObject;
	public CutsceneItem[]		m_CutsceneList;

	public GameObject			m_CutsceneSequences;
	public Camera				m_CutsceneCamera;
	public Camera				m_SubCutsceneCamera;

	[SerializeField]
	private Vector2				  m_CenterFlocalPosition			= Vector2.zero;

	private CutsceneItem		m_CurrentCutscene;
	private Matrix4x4			m_PrjectionMatrix;

	// Properties
	public bool IsPlaying
	{
		get
		{
			// Stays true from PlayCutscene until StopCutscene runs; nothing here clears it when a
			// sequence reaches its end.
			return m_CurrentCutscene != null;
		}
	}

	public Camera CutsceneCamera
	{
		get
		{
			return m_CutsceneCamera;
		}
	}

	public bool CutsceneCameraGameObject
	{
		set
		{
			m_CutsceneCameraGameObject.SetActive(value);
		}

		get
		{
			return m_CutsceneCameraGameObject.activeInHierarchy;
		}
	}

	public Camera SubCutsceneCamera
	{
		get
		{
			return m_SubCutsceneCamera;
		}
	}

	public bool SubCutsceneCameraGameObject
	{
		set
		{
			m_SubCutsceneCameraGameObject.SetActive(value);
		}
	}

	public Vector2 CameraCenterFlocalPosition
	{
		set
		{

			m_CenterFlocalPosition = value;
			UpdateCameraProjection();
		}
		get
		{
			return m_CenterFlocalPosition;
		}

	}



	// Methods  --------------------------------------
	
	public void Start()
	{

	// The camera is taken from its GameObject here. StopCutscene then builds the first projection
	// matrix that LateUpdate relies on.
	m_CutsceneCamera		= m_CutsceneCameraGameObject.GetComponent<Camera>();

	StopCutscene();
	}
	
	// Unity methods
	private void LateUpdate()	
	{		
		m_CutsceneCamera.projectionMatrix = m_PrjectionMatrix;
	}	

	// Control
	public void PlayCutscene(string lName, bool lCamera = false)
	{		
		// Linear search, so the first matching name wins. An unknown name leaves any current
		// cutscene playing and only logs an error.
		CutsceneItem localItem = FindCutecene(lName);	
		
		if(localItem != null)
		{			
			//Revert to default if one is already playing!
			if(m_CurrentCutscene != null)
				StopCutscene();

			// The stop above deactivates the cutscene camera, so it is switched back on only when
			// lCamera is set. Depth -2 makes it render before cameras of higher depth, and
			// depth-only clearing keeps the colour already in the buffer.
			if(lCamera)
			{
				m_CutsceneCamera.depth = -2.0f;
				CutsceneCameraGameObject = true;
				m_CutsceneCamera.clearFlags = CameraClearFlags.Depth;
			}

			//Play new animation
			m_CurrentCutscene				= localItem;						
			m_CurrentCutscene.m_Cutscene.gameObject.SetActive(true);
			m_CurrentCutscene.m_Cutscene.Stop();
			m_CurrentCutscene.m_Cutscene.Play();	
		}
		else 
			Debug.LogError(string.Format("Cut-Scene {0} not found!",lName));
	}

	/// <summary>
	/// Also called from Start with nothing playing, to reset the camera transform, target textures,
	/// depth and active state.
	/// </summary>
	public void StopCutscene()
	{
		//Stop Animation
		if(m_CurrentCutscene != null)
		{
			m_CurrentCutscene.m_Cutscene.Stop();
			m_CurrentCutscene.m_Cutscene.gameObject.SetActive(false);
			m_CurrentCutscene				= null;
		}

		if(m_CutsceneObjects != null)
			Generic.HideChildren( m_CutsceneObjects );			

		//Disable cutscene camera
		m_CutsceneCameraGameObject.transform.localRotation		= Quaternion.identity;
		m_CutsceneCameraGameObject.transform.localPosition		= Vector3.zero;		
		m_CutsceneCamera.clearFlags								= CameraClearFlags.Depth;
		m_CutsceneCamera.targetTexture 							= null;
		m_CutsceneCamera.depth									= -2.0f;
		CutsceneCameraGameObject								= false;

		//Disable sub cutscene camera
		m_SubCutsceneCamera.targetTexture 						= null;
		SubCutsceneCameraGameObject								= false;
		
		// Setting the property rather than the field also rebuilds the projection matrix with a
		// centred frustum.
		this.CameraCenterFlocalPosition							= Vector2.zero;
	}

    public void PauseCutscene()
	{
		if(m_CurrentCutscene != null)
		{
			m_CurrentCutscene.m_Cutscene.Pause();
		}
	}

	public void ResumeCutscene()
	{
		if(m_CurrentCutscene != null)
		{
			m_CurrentCutscene.m_Cutscene.Play();
		}
	}
	

	CutsceneItem FindCutecene(string lName)
	{
		for(int i = 0; i < m_CutsceneList.Length; i++)
		{
			if(m_CutsceneList[i].m_Name == lName)
				return m_CutsceneList[i];
		}

		return null;
	}
	
	public void SetCutsceneTime(float lTime)
	{
		if(m_CurrentCutscene != null)
			m_CurrentCutscene.m_Cutscene.RunningTime = lTime;
			
	}

	public void RestartCutscene()
	{
		if(m_CurrentCutscene != null)
        {
			m_CurrentCutscene.m_Cutscene.RunningTime = 0;
        }
	}

	// Other methods  --------------------------------------
	
	private void UpdateCameraProjection()
	{
		// height is half the near-plane height: near 0.3 and a 60° field of view give 0.3 × tan
		// 30° ≈ 0.173. dy is the full near-plane height divided by 800, times y, so y = 400 shifts
		// the window by 0.173. Both offsets move opposite edges equally, so the frustum keeps its
		// size and only its centre moves. A zero offset gives the ordinary symmetric frustum.
		float height= m_CutsceneCamera.nearClipPlane * Mathf.Tan(m_CutsceneCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
		float bottom= -height;
		float left	= bottom * m_CutsceneCamera.aspect;
		float right	= height * m_CutsceneCamera.aspect;
		float dx	= 0.000218f * m_CenterFlocalPosition.x;
		float dy	= (height - bottom) / 800.0f * m_CenterFlocalPosition.y;

		PerspectiveOffCenter(left - dx, right - dx, bottom - dy, height - dy, m_CutsceneCamera.nearClipPlane, m_CutsceneCamera.farClipPlane);
	}

	private void PerspectiveOffCenter(float lLeft, float lRight, float lBottom, float lTop, float lNear, float lFar)
	{
        // Builds the standard off-centre perspective frustum matrix, as in OpenGL glFrustum, from
        // the near-plane edges. [3,2] = -1 and [3,3] = 0 make w equal -z for the perspective
        // divide.
        m_PrjectionMatrix = Matrix4x4.identity;
        m_PrjectionMatrix[0, 0] = (2.0f * lNear) / (lRight - lLeft);
        m_PrjectionMatrix[1, 1] = (2.0f * lNear) / (lTop - lBottom);
        m_PrjectionMatrix[0, 2] = (lRight + lLeft) / (lRight - lLeft);
        m_PrjectionMatrix[1, 2] = (lTop + lBottom) / (lTop - lBottom);
        m_PrjectionMatrix[2, 2] = -(lFar + lNear) / (lFar - lNear);
        m_PrjectionMatrix[2, 3] = -(2.0f * lFar * lNear) / (lFar - lNear);
        m_PrjectionMatrix[3, 2] = -1.0f;
        m_PrjectionMatrix[3, 3] = 0.0f;
    }
}
