/*
 * Shows a window frame borrowed from FFWindowManager's pool at this object's position. On enable
 * it pops a frame, sets its panel depth, tint and blur overlays, sprite and collider size and a
 * random decal offset, then activates it; on disable it pushes the frame back. OpenWindow and
 * CloseWindow start slide-and-fade animations that LateUpdate advances with unscaled time, moving
 * this transform between m_StartPosition and the recorded open position and fading the Background
 * widget. The frame is moved to this transform's position every LateUpdate, and a close can name a
 * panel for UI to hide once the window is fully out.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FFWindow : MonoBehaviour
{
	/// <summary>
	/// Duration in seconds of both the open and the close animation; LateUpdate divides by it, so
	/// it must not be zero.
	/// </summary>
	public float m_Time = 0.5f;

	public bool m_Fullscreen;
	public int m_Width;
	public int m_Height;
	public bool m_TintBackground;
	public bool m_BlurBackground;
	public bool m_BackgroundExit;
	public int m_Depth;
	public bool m_Animate;
	public bool m_Manual;
	public Vector3 m_StartPosition = Vector3.zero;

	/// <summary>
	/// True while an animation still has time left; LateUpdate ends an animation once m_AnimateTime
	/// reaches zero or below.
	/// </summary>
	public bool IsAnimating
	{
		get
		{
			return m_AnimateTime > 0.0f;
		}
	}

	/// <summary>
	/// Setting Width or Height reapplies the size to the sprite, collider and decal at once; in
	/// fullscreen mode UpdateWindow replaces the stored value with the screen size plus 64.
	/// </summary>
	public int Width
	{
		set
		{
			m_Width = value;
			UpdateWindow();
		}
		get
		{
			return m_Width;
		}
	}
	public int Height
	{
		set
		{
			m_Height = value;
			UpdateWindow();
		}
		get
		{
			return m_Height;
		}
	}

	[SerializeField][HideInInspector]
	private Transform m_Transform;
	/// <summary>
	/// m_WindowRootTransform is the pooled frame held while this component is enabled;
	/// m_WindowTransform is its "Texture Frame" child, which carries the sprite and collider.
	/// </summary>
	[SerializeField][HideInInspector]
	private Transform m_WindowRootTransform;
	[SerializeField][HideInInspector]
	private Transform m_WindowTransform;

	private bool m_FirstRun;

	/// <summary>
	/// Counts down from m_Time during an animation; m_AnimateEndPosition is the local position the
	/// window rests at when open.
	/// </summary>
	private float m_AnimateTime;
	private Vector3 m_AnimateEndPosition;
	/// <summary>
	/// Panel that is hidden through UI.DisplayPanel once the close animation finishes; empty means
	/// no panel is hidden.
	/// </summary>
	private string m_ClosePanel = "";
	private enum eAnimationState
	{
		None,
		In,
		Out,
	};
	/// <summary>
	/// m_AnimateState is the animation running now (None when idle); m_CurrentAnimateState is the
	/// last one that finished, which Open and CloseWindow use to ignore a request for the state
	/// already reached.
	/// </summary>
	private eAnimationState m_AnimateState;
	private eAnimationState m_CurrentAnimateState;

	private UIWidget m_Widget;

	void OnEnable()
	{
		m_Transform = transform;

		// The popped frame is given this object's layer; if the manager returns null, none of the
		// setup below runs.
		m_WindowRootTransform = FFWindowManager.Instance.PopWindow(m_Transform);

		if (m_WindowRootTransform != null)
		{
			m_WindowRootTransform.GetComponent<UIPanel>().depth = m_Depth;

			// Only the Background widget's alpha is faded; each overlay below acts as an exit
			// button only when m_BackgroundExit is set.
			m_Widget = m_WindowRootTransform.Find("Background").GetComponent<UIWidget>();
			{
				Component fadeBackground = m_WindowRootTransform.Find("Background/FadeBackground");
				fadeBackground.gameObject.SetActive(m_TintBackground);
				fadeBackground.GetComponent<UIButton>().enabled = m_BackgroundExit;
			}
			{
				Component fadeBackground = m_WindowRootTransform.Find("Background/BlurredBackground");
				fadeBackground.gameObject.SetActive(m_BlurBackground);
				fadeBackground.GetComponent<UIButton>().enabled = m_BackgroundExit;
			}

			m_WindowTransform = m_WindowRootTransform.Find("Texture Frame");

			UpdateWindow();

			RepositionDecal();

			// Any running animation is dropped. In play mode an animated window jumps to
			// m_StartPosition and, unless m_Manual, starts opening at once; a window without
			// animation is shown fully opaque.
			m_AnimateState = eAnimationState.None;
			if (Application.isPlaying)
			{
				if (m_Animate)
				{
					ResetToStart();

					if (!m_Manual)
					{
						OpenWindow();
					}
				}
				else
				{
					m_Widget.alpha = 1.0f;
				}
			}

			// Activated after it is configured, because PushWindow deactivated it when it went
			// back into the pool.
			m_WindowRootTransform.gameObject.SetActive(true);

			m_FirstRun = true;
		}
	}

	/// <summary>
	/// Moves the window to m_StartPosition and marks it closed. The current local position is
	/// recorded as the open position only while m_FirstRun is still false, which happens on the
	/// first call from the first OnEnable, so the position set in the scene is the target for every
	/// later open.
	/// </summary>
	public void ResetToStart()
	{
		if (m_Animate)
		{
			if (!m_FirstRun)
			{
				m_AnimateEndPosition = m_Transform.localPosition;
			}

			m_Transform.localPosition = m_StartPosition;

			m_CurrentAnimateState = eAnimationState.Out;

			m_FirstRun = true;
		}
	}

	/// <summary>
	/// The UV offset is a random step of 1/1024 in [0, 0.999], and the UV size makes the texture
	/// repeat once per texture-sized area; for example, a 512-wide window on a 256-wide texture
	/// gives uvRect.width 2.
	/// </summary>
	void RepositionDecal()
	{
		UITexture decal = m_WindowRootTransform.Find("Texture Frame/Texture Decal").GetComponent<UITexture>();

		Rect uvRect = decal.uvRect;

		uvRect.x = Random.Range(0, 1024) / 1024.0f;
		uvRect.y = Random.Range(0, 1024) / 1024.0f;	

		uvRect.width = (float)m_Width / (float)decal.mainTexture.width;
		uvRect.height = (float)m_Height / (float)decal.mainTexture.height;

		decal.uvRect = uvRect;
	}

	/// <summary>
	/// PushWindow also deactivates the frame; clearing the references makes UpdateWindow and
	/// LateUpdate skip the frame until the next enable.
	/// </summary>
	void OnDisable()
	{
		if (m_WindowRootTransform != null)
		{
			FFWindowManager.Instance.PushWindow(m_WindowRootTransform);
			m_WindowRootTransform = null;
			m_WindowTransform = null;
		}
	}

	/// <summary>
	/// When idle and already open, it returns with no sound. If a close is still running, the
	/// remaining time is mirrored: with m_Time 0.5 and 0.2 left of the close (alpha 0.4), opening
	/// gets 0.3, which starts at alpha 0.4 too, so the fade continues without a jump.
	/// </summary>
	public void OpenWindow()
	{
		if (m_AnimateState == eAnimationState.None)
		{
			if (m_CurrentAnimateState == eAnimationState.In)
			{
				return;
			}

			m_AnimateTime = m_Time;
		}
		else
		{
			m_AnimateTime = m_Time - m_AnimateTime;
		}

		m_AnimateState = eAnimationState.In;

		FFWindowManager.Instance.m_WindowAudioIn.PlayClip(1.0f);
	}

	/// <summary>
	/// The panel name is stored even when the call returns early. The same mirroring of time as in
	/// OpenWindow is applied when an open is interrupted.
	/// </summary>
	public void CloseWindow(string lPanel = "")
	{
		m_ClosePanel = lPanel;

		if (m_AnimateState == eAnimationState.None)
		{
			if (m_CurrentAnimateState == eAnimationState.Out)
			{
				return;
			}

			m_AnimateTime = m_Time;
		}
		else
		{
			m_AnimateTime = m_Time - m_AnimateTime;
		}

		m_AnimateState = eAnimationState.Out;

		FFWindowManager.Instance.m_WindowAudioOut.PlayClip(1.0f);
	}

	/// <summary>
	/// The root is placed at the world origin and the frame at this transform. The collider is
	/// sized to the final sprite size so that it covers the whole window, which in fullscreen is 64
	/// larger than the screen in each dimension.
	/// </summary>
	void UpdateWindow()
	{
		if (m_WindowRootTransform != null)
		{
			m_WindowRootTransform.position = Vector3.zero;
			m_WindowTransform.position = m_Transform.position;
			m_WindowTransform.rotation = m_Transform.rotation;
			UISprite sprite = m_WindowTransform.GetComponent<UISprite>();
			if (m_Fullscreen)
			{
				m_Width = (sprite.width = Screen.width + 64);
				m_Height = (sprite.height = Screen.height + 64);
			}
			else
			{
				sprite.width = m_Width;
				sprite.height = m_Height;
			}

			BoxCollider2D boxCollider2D = m_WindowTransform.GetComponent<BoxCollider2D>();
			Vector2 boxColliderSize = Vector2.zero;

			boxColliderSize.x = sprite.width;
			boxColliderSize.y = sprite.height;

			boxCollider2D.size = boxColliderSize;

			RepositionDecal();
		}
	}

	/// <summary>
	/// Progress is 1 minus the remaining time divided by m_Time and runs from 0 to 1; with m_Time
	/// 0.5 and 0.125 left it is 0.75. Unscaled time lets windows animate while Time.timeScale is 0.
	/// </summary>
	void LateUpdate()
	{
		if (Application.isPlaying)
		{
			switch (m_AnimateState)
			{
				case eAnimationState.In:
					m_AnimateTime -= Time.unscaledDeltaTime;
					float inTime = 1 - (m_AnimateTime * (1.0f / m_Time));

					if (m_Widget != null)
					{
						m_Widget.alpha = Mathf.Lerp(0.0f, 1.0f, inTime);
					}

					m_Transform.localPosition = Vector3.Lerp(m_StartPosition, m_AnimateEndPosition, FFWindowManager.Instance.m_WindowMovemnt_In.Evaluate(inTime));

					// The last step usually overshoots past zero, so the final position and alpha
					// are set exactly and the finished state is recorded.
					if (m_AnimateTime <= 0.0f)
					{
						m_Transform.localPosition = m_AnimateEndPosition;
						m_CurrentAnimateState = m_AnimateState;
						m_AnimateState = eAnimationState.None;

						if (m_Widget != null)
						{
							m_Widget.alpha = 1.0f;
						}
					}
					break;
				case eAnimationState.Out:
					m_AnimateTime -= Time.unscaledDeltaTime;
					float outTime = 1 - (m_AnimateTime * (1.0f / m_Time));

					if (m_Widget != null)
					{
						m_Widget.alpha = Mathf.Lerp(1.0f, 0.0f, outTime);
					}


					m_Transform.localPosition = Vector3.Lerp(m_AnimateEndPosition, m_StartPosition, FFWindowManager.Instance.m_WindowMovemnt_In.Evaluate(outTime));

					if (m_AnimateTime <= 0.0f)
					{
						m_Transform.localPosition = m_StartPosition;
						m_CurrentAnimateState = m_AnimateState;
						m_AnimateState = eAnimationState.None;

						// The named panel is hidden only after the window has fully left.
						if (!string.IsNullOrEmpty(m_ClosePanel))
						{
							UI.Instance.DisplayPanel(m_ClosePanel, false);		
						}

						if (m_Widget != null)
						{
							m_Widget.alpha = 0.0f;
						}
					}
					break;
			}
		}

		// Runs in edit mode too, so the frame follows this object while it is being placed in the
		// scene.
		if (m_WindowRootTransform != null)
		{
			m_WindowTransform.position = m_Transform.position;
		}
	}
}
