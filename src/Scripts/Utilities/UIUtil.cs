/*
 * Static helpers for UI objects: playing and stopping UITweener groups, renumbering UIWidget
 * depths down a transform tree, shifting UIPanel depths, setting layers recursively, and paging a
 * UIScrollView by one view height. A nested generic counter animates a shown score toward a target
 * over a fixed duration on each Update call, in float and int versions.
 */
using UnityEngine;
using System;
using System.Linq;

public static class UIUtil
{
	public static void DisableAllTweens(GameObject obj)
	{
		UITweener[] tweens = obj.GetComponentsInChildren<UITweener>();
		foreach (UITweener tween in tweens)
		{
			tween.enabled = false;
		}
	}
	
	private static void DisableAllTweensNotInGroupOfType(GameObject obj, Type t, int group)
	{
		UITweener[] tweens = obj.GetComponents<UITweener>();
		foreach (UITweener tween in tweens)
		{
			// Only tweens on this object that are outside the group and of the same concrete type
			// are disabled; tweens of other types keep running.
			if (tween.tweenGroup != group && t == tween.GetType())
			{
				tween.enabled = false;
			}
		}
	}
	
	public static void PlayTweenGroup(GameObject obj, int group)
	{
		UITweener[] tweens = obj.GetComponentsInChildren<UITweener>();
		
		foreach (UITweener tween in tweens)
		{
			if (tween.tweenGroup == group)
			{
				tween.ResetToBeginning();
				tween.PlayForward();
				
				UIUtil.DisableAllTweensNotInGroupOfType(tween.gameObject, tween.GetType(), group);
			}
		}
	}

	public static void SetDepthFromParent(UIWidget badgeWidget, int depthOffset = 0)
	{
		// GetComponentsInParent includes the widget itself, hence the filter; the first remaining
		// entry is the nearest widget above it.
		UIWidget[] lParentWidget = badgeWidget.GetComponentsInParent<UIWidget> (true).Where (x => x != badgeWidget).ToArray ();
		if (lParentWidget.Length == 0) {
			return;
		}
		badgeWidget.depth = lParentWidget[0].depth + 1 + depthOffset;
		// The offset applies only to this widget's own depth; its children are numbered from that
		// new depth.
		SetDepthFromParent (badgeWidget, badgeWidget.transform);
	}
	
	/// <summary>
	/// Gives widget children consecutive depths in child order, starting one above
	/// lastWidgetParent, so parent depth 10 gives 11, 12 and 13. Each widget's subtree is numbered
	/// from that widget. A child without a widget is passed through, and its widget descendants
	/// number from lastWidgetParent again.
	/// </summary>
	public static void SetDepthFromParent(UIWidget lastWidgetParent, Transform immediateParent, int depthOffset = 0)
	{
		int depth = lastWidgetParent.depth + 1 + depthOffset;
		for (int i = 0; i < immediateParent.childCount; ++i)
		{
			Transform lChild = immediateParent.GetChild(i);
			UIWidget w = lChild.GetComponent<UIWidget>();
			if (w != null)
			{
				w.depth = depth++;
				SetDepthFromParent (w, lChild);
			}
			else
			{
				SetDepthFromParent (lastWidgetParent, lChild);
			}
		}
	}

	public static void SetDepthRecursive(UIWidget root, int depth)
	{
		root.depth = depth;

		SetDepthFromParent (root, root.transform);
	}

	public static void SetLayerRecursive(GameObject gameObject, int layer)
	{
		gameObject.layer = layer;
		for(int i = 0; i < gameObject.transform.childCount; ++i)
		{
			SetLayerRecursive (gameObject.transform.GetChild(i).gameObject, layer);
		}
	}

	/// <summary>
	/// Shifts the depth of every panel by offset, including the given panel, since
	/// GetComponentsInChildren returns it too.
	/// </summary>
	internal static void SetDepthRecursiveOnPanels(UIPanel panel, int offset)
	{
		UIPanel[] lPanels = panel.GetComponentsInChildren<UIPanel> ();
		for(int i = 0; i < lPanels.Length; ++i)
		{
			lPanels[i].depth += offset;
		}
	}
	
	public static bool PageUpDownScrollView(EPageDirection direction, UIScrollView mScrollView)
	{
		Vector3[] corners = mScrollView.panel.localCorners;
		float viewHeight = corners[2].y - corners[0].y;
		var widgets = mScrollView.transform.GetComponentsInChildren<UIWidget>();
		float minWidget = float.MaxValue;
		float maxWidget = float.MinValue;
		// Finds the vertical extent of all content in the panel's space; content shorter than one
		// view has nothing to page.
		for (int i = 0, imax = widgets.Length; i < imax; ++i)
		{
			var wb = widgets[i].CalculateBounds(mScrollView.panel.cachedTransform);
			if (wb.max.y > maxWidget)
			{
				maxWidget = wb.max.y;
			}
			if (wb.min.y < minWidget)
			{
				minWidget = wb.min.y;
			}
		}
		if ( (maxWidget - minWidget) < viewHeight )
		{
			return false;
		}
		float curScrollYPos = minWidget + maxWidget;
		// Local positions of all widgets are negative for some reason
		if (curScrollYPos + mScrollView.panel.cachedTransform.localPosition.y > 0 )
		{
			return false;
		}
		// PageUp is 1 and PageDown is -1. With a view of 400, PageDown gives an offset of -400,
		// raising the panel's local y by 400 and lowering clipOffset y by 400.
		Vector3 offset = new Vector3(0, viewHeight * (int)direction, 0);
		
		// The 'drag' code for UIScrollView translates clipOffset in the opposite direction, so do the same
		mScrollView.panel.cachedTransform.localPosition = mScrollView.panel.cachedTransform.localPosition - offset;
		// Can't += like a Vector3 without loss of digits ...
		Vector4 c = mScrollView.panel.clipOffset;
		c.x +=  offset.x; 
		c.y +=  offset.y;
		mScrollView.panel.clipOffset = c;
		
		return true;
	}

	public enum EPageDirection
	{
		PageUp = 1,
		PageDown = -1,
	}

	/// <summary>
	/// IncrementScore restarts the timer, adds to the target and starts from the value shown now.
	/// Each Update then moves the shown value by the elapsed fraction and snaps to the target when
	/// time runs out. Before any increment the timer is zero, so IsComplete is true.
	/// </summary>
	public abstract class TimedScoreUpdate<T> 
	{
		protected T _currentScore;
		protected T _startScore;
		protected T _scoreTarget;

		protected float _timeRemain;
		protected float _timerDuration;
		
		protected abstract T Lerp(T start, T target, float time );
		
		public bool IsComplete {get {return _timeRemain <= 0f;}}

		public abstract void IncrementScore(T lSubScore);
		
		public TimedScoreUpdate(float duration, T currentScore)
		{
			_currentScore = currentScore;
			_startScore = currentScore;
			_scoreTarget = currentScore;
			_timerDuration = duration;
		}
		
		public void Reset()
		{
			_currentScore = default(T);
			_startScore = default(T);
			_scoreTarget = default(T);
		}

		public void SetCurrentScore(T current)
		{
			_currentScore = current;
			_scoreTarget = current;
			_startScore = current;
		}

		public T GetCurrentValue()
		{
			return _currentScore;
		}

		public void Update()
		{
			if (_timeRemain > 0)
			{
				_timeRemain = _timeRemain - Time.deltaTime;
				
				// Duration 1, shown 0, increment 100: after 0.25 s the value is 25, and a further
				// increment of 50 then animates from 25 to 150.
				_currentScore = Lerp( _startScore, _scoreTarget, (_timerDuration - _timeRemain)/_timerDuration );
				
				if(_timeRemain <= 0f) {
					_currentScore = _scoreTarget;
					_timeRemain = 0f;
				}
			}
		}
	}

	public class TimedFloatScoreUpdate : TimedScoreUpdate<float>
	{
		public TimedFloatScoreUpdate(float duration, float currentScore) : base(duration, currentScore){}
		protected override float Lerp(float start, float target, float time) { return Mathf.Lerp(start, target, time); }
		public override void IncrementScore(float lSubScore)
		{
			_timeRemain = _timerDuration;
			_scoreTarget = _scoreTarget + lSubScore;
			_startScore = _currentScore;
		}
	}
	
	public class TimedIntScoreUpdate : TimedScoreUpdate<int>
	{
		public TimedIntScoreUpdate(float duration, int currentScore) : base(duration, currentScore){}
		/// <summary>
		/// The cast truncates, so 25.7 shows as 25 until the last frame snaps to the target.
		/// </summary>
		protected override int Lerp(int start, int target, float time) { return (int)Mathf.Lerp(start, target, time); }
		public override void IncrementScore(int lSubScore)
		{
			_timeRemain = _timerDuration;
			_scoreTarget = _scoreTarget + lSubScore;
			_startScore = _currentScore;
		}
	}
}
