/*
 * Keeps a pool of window frames: Awake pushes every child of this object onto a stack and
 * deactivates it, FFWindow pops a frame when enabled and pushes it back when disabled. It also
 * holds the curves and sounds FFWindow uses for its animations.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[ExecuteInEditMode]
public class FFWindowManager : SingletonMonoBehaviour<FFWindowManager>
{
	public AnimationCurve m_WindowMovemnt_In;
	public AnimationCurve m_WindowMovemnt_Out;
	public AudioPoolClip m_WindowAudioIn;
	public AudioPoolClip m_WindowAudioOut;

	Stack<Transform> m_WindowsTransformStack;

	public override void Awake()
	{
		base.Awake();

		m_WindowsTransformStack = new Stack<Transform>();

		for (int i = 0; i < m_Transform.childCount; i++)
		{
			PushWindow(m_Transform.GetChild(i));
		}
	}

	public Transform PopWindow(Transform lParent)
	{
		// Stack.Pop throws InvalidOperationException when no frame is left, that is, when more
		// windows are enabled than this object had children.
		Transform window = m_WindowsTransformStack.Pop();

		Generic.ForceLayer(window.gameObject, lParent.gameObject.layer);

		return window;
	}

	public void PushWindow(Transform lWindow)
	{
		if (lWindow != null)
		{
			m_WindowsTransformStack.Push(lWindow);
			lWindow.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Hides the menu of the topmost screen when a background exit button is pressed.
	/// </summary>
	public void BackgroundExitCallback()
	{
		UIScreen.TopScreen.HideMenu();
	}
}
