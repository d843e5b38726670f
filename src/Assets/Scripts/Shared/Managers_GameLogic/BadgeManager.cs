/*
 * Keeps badge paths, which are ordered lists of screen and button name pairs, and shows markers on
 * matching BadgeComponents when a panel is enabled. Screen and button references are shared
 * through a static list: merging either reuses a reference with the same names or registers the
 * new one, and each shared reference records the paths that use it. A reference counts as active
 * when any of its paths passes the visibility callbacks for that step and every earlier one. A
 * path is built by chaining AddPath and is registered only by FinalizePath. Clearing a badge at
 * the end of a path removes the path and releases its references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BadgeManager : SingletonMonoBehaviour<BadgeManager>
{
	//assigned in inspector
	public GameObject basicBadge;

	private List<BadgePath> _paths = new List<BadgePath>();

	public void Start()
	{
		// UI.Instance must already exist when Start runs.
		UI.Instance.OnPanelEnabled += PanelEnabledCallback;
	}

	/// <summary>
	/// Returns a new, unregistered path with this first step; more steps are chained with
	/// BadgePath.AddPath.
	/// </summary>
	public BadgePath AddPath(string pScreenName, string pButtonName, EBadgeType pType, ScreenButtonReferenceWithCallback.IsBadgeVisible pIsActive = null)
	{
		return new BadgePath
		{
			BadgeType = pType
		}.AddPath(pScreenName, pButtonName, pIsActive);
	}

#region Refresh Badges
	public void RefreshBadgesForScreen(UIPanel obj)
	{
		for (int index = 0; index < _paths.Count; index++)
		{
			_paths[index].PanelEnabled(obj);
		}
	}

	public void RefreshBadgeVisibility()
	{
		for (int index = 0; index < _paths.Count; index++)
		{
			_paths[index].RefreshBadgeVisibility();
		}
	}
#endregion

	private void PanelEnabledCallback(UIPanel obj)
	{
		RefreshBadgesForScreen(obj);
	}

	public void RemoveBadgePath(BadgePath path)
	{
		// The path is removed from the list first, and then it releases its references and badges.
		_paths.Remove(path);
		path.RemoveAllBadges();
	}

	internal void StorePath(BadgePath badgePath)
	{
		// A path matching a stored one (same names in the same order) is not added a second time.
		if (HasMatchingPath(badgePath) == false)
		{
			_paths.Add(badgePath);
		}
	}

	public bool HasMatchingPath(BadgePath badgePath)
	{
		for (int i = 0; i < _paths.Count; i++)
		{
			if (_paths[i].Equals(badgePath))
			{
				return true;
			}
		}
		return false;
	}

	public enum EBadgeType
	{
		BasicBadge = 0,
	}

	public class ScreenButtonReferenceWithCallback
	{
		public ScreenButtonReference ScreenRef;
		public IsBadgeVisible IsActiveCallback;

		private ScreenButtonReferenceWithCallback(string pScreenName, string pButtonName, IsBadgeVisible pIsActive)
		{
			ScreenRef = new ScreenButtonReference(pScreenName, pButtonName);
			IsActiveCallback = pIsActive;
		}

		/// <summary>
		/// A step with no callback always counts as visible.
		/// </summary>
		public bool IsActiveSelf
		{
			get
			{
				if (IsActiveCallback != null)
				{
					if (IsActiveCallback(ScreenRef)==false)
					{
						return false;
					}
				}

				return true;
			}
		}


		public static ScreenButtonReferenceWithCallback CreateScreenReference(string pScreenName, string pButtonName, IsBadgeVisible pIsActive)
		{
			return new ScreenButtonReferenceWithCallback(pScreenName, pButtonName, pIsActive);
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			ScreenButtonReferenceWithCallback pTarget = obj as ScreenButtonReferenceWithCallback;
			if (pTarget == null)
			{
				return false;
			}
			// Matching compares only the screen and button names, so two steps with different
			// callbacks still match.
			return pTarget.ScreenRef.ButtonName == ScreenRef.ButtonName && pTarget.ScreenRef.ScreenName == ScreenRef.ScreenName;
		}

		public void MergeScreenReference(BadgePath pPath)
		{
			ScreenRef = ScreenButtonReference.MergeScreenReference(ScreenRef, pPath);
		}

		public class ScreenButtonReference
		{
			public string ScreenName;
			public string ButtonName;
			private BadgeComponent[] _badgeComponent;
			private List<BadgePath> _refCountList = new List<BadgePath>();

			public bool IsActive
			{
				get
				{
					for (int refIndex = 0; refIndex < _refCountList.Count; refIndex++)
					{
						if (_refCountList[refIndex].IsActive(this))
						{
							return true;
						}
					}
					return false;
				}
			}

			/// <summary>
			/// Each read searches the screen's panel again, inactive children included, for
			/// components whose identifier equals the button name, and sets their active state as
			/// it goes.
			/// </summary>
			public BadgeComponent[] m_BadgeComponent
			{
				get
				{
					UIPanel pan = UI.Instance.GetPanel(ScreenName);
					_badgeComponent = pan.GetComponentsInChildren<BadgeComponent>(true).Where(c => c.BadgeIdentifier == ButtonName).ToArray();
					for (int i = 0; i < _badgeComponent.Length; i++)
					{
						if (_badgeComponent[i] != null)
						{
							_badgeComponent[i].MakeActive(IsActive);
						}
					}
					return _badgeComponent;
				}
			}

			/// <summary>
			/// Starts from the number of paths and subtracts one if any path reports this reference
			/// inactive, stopping at the first: three paths with two inactive give 2.
			/// </summary>
			public int RefCount
			{
				get
				{
					int result = _refCountList.Count;
					for (int i = 0; i < _refCountList.Count; i++)
					{
						if (_refCountList[i].IsActive(this) == false)
						{
							result--;
							break;
						}
					}
					return result;
				}
			}

			public ScreenButtonReference(string pScreenName, string pButtonName)
			{
				ScreenName = pScreenName;
				ButtonName = pButtonName;
			}

			private void AddRef(BadgePath pPath)
			{
				_refCountList.Add(pPath);
			}

			/// <summary>
			/// Once no path uses the reference, it leaves the shared list, so a later merge with
			/// the same names registers the incoming reference instead.
			/// </summary>
			public void RemoveRef(BadgePath pPath)
			{
				_refCountList.Remove(pPath);
				if (_refCountList.Count == 0)
				{
					m_activeReferences.Remove(this);
				}
			}

			public static ScreenButtonReference MergeScreenReference(ScreenButtonReference pInRef, BadgePath pPath)
			{
				// When the names match, the existing reference gains the path, its badges are
				// refreshed, and it replaces the caller's reference. Otherwise the caller's
				// reference is registered.
				for (int checkIndex = 0; checkIndex < m_activeReferences.Count; checkIndex++)
				{
					if (pInRef.ScreenName == m_activeReferences[checkIndex].ScreenName && 
						pInRef.ButtonName == m_activeReferences[checkIndex].ButtonName)
					{
						m_activeReferences[checkIndex].AddRef(pPath);
						if (m_activeReferences[checkIndex].m_BadgeComponent!=null)
						{
							for (int comIndex = 0; comIndex < m_activeReferences[checkIndex].m_BadgeComponent.Length; comIndex++)
							{
								m_activeReferences[checkIndex].m_BadgeComponent[comIndex].MakeActive(m_activeReferences[checkIndex].IsActive);
							}
						}
						return m_activeReferences[checkIndex];
					}
				}
				m_activeReferences.Add(pInRef);
				pInRef.AddRef(pPath);
				return pInRef;
			}

			private static List<ScreenButtonReference> m_activeReferences = new List<ScreenButtonReference>();
		}

		public delegate bool IsBadgeVisible(ScreenButtonReference screenRef);
	}

	public class BadgePath
	{
		private List<ScreenButtonReferenceWithCallback> Path = new List<ScreenButtonReferenceWithCallback>();
		private BadgeComponent[] _endOfPath;
		public EBadgeType BadgeType;

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			BadgePath pTarget = obj as BadgePath;
			if (pTarget == null)
			{
				return false;
			}

			if (pTarget.Path.Count != Path.Count)
			{
				return false;
			}

			for (int refIndex = 0; refIndex < Path.Count; refIndex++)
			{
				ScreenButtonReferenceWithCallback r = Path[refIndex];
				if (pTarget.Path[refIndex].Equals(r) == false)
				{
					return false;
				}
			}

			return true;
		}

		public BadgePath AddPath(string pScreenName, string pButtonName, ScreenButtonReferenceWithCallback.IsBadgeVisible pIsActive = null)
		{
			Path.Add(ScreenButtonReferenceWithCallback.CreateScreenReference(pScreenName, pButtonName, pIsActive));
			return this;
		}

		internal void PanelEnabled(UIPanel obj)
		{
			// Only steps on the enabled panel are handled, and pathInvisible is set only by an
			// inactive step on that panel. From that step on, badges on this panel are attached
			// hidden.
			bool pathInvisible = false;
			for (int pPathRef = 0; pPathRef < Path.Count; pPathRef++)
			{
				var item = Path[pPathRef];
				if (obj.name == item.ScreenRef.ScreenName)
				{
					BadgeComponent[] allChildBadges = item.ScreenRef.m_BadgeComponent;
					if (allChildBadges!=null && allChildBadges.Length>0)
					{
						if (item.ScreenRef.IsActive==false)
						{
							pathInvisible = true;
						}

						for (int childRef = 0; childRef < allChildBadges.Length; childRef++)
						{
							UIWidget location = allChildBadges[childRef].GetComponent<UIWidget>();
							// Falls back to the first widget among the children when the component
							// has no widget of its own.
							if (location == null && allChildBadges[childRef].GetComponentsInChildren<UIWidget>().Length>0)
							{
								location = allChildBadges[childRef].GetComponentsInChildren<UIWidget>()[0];
							}

							if (location != null)
							{
								allChildBadges[childRef].AttachBadge(location, BadgeType, item.ScreenRef, !pathInvisible);
							}
						}

						// Components of the last step get PathCleared as their clear handler, so
						// clearing one of them ends the path.
						if (pPathRef == Path.Count - 1)
						{
							_endOfPath = allChildBadges;
							for (int i = 0; i < allChildBadges.Length; i++)
							{
								_endOfPath[i].OnClear = PathCleared;
							}
						}
					}
				}
			}
		}

		private void PathCleared(BadgeComponent badge)
		{
			// Only a badge from the end of this path removes it.
			if (Array.FindIndex(_endOfPath, b => b == badge)!=-1)
			{
				SingletonMonoBehaviour<BadgeManager>.Instance.RemoveBadgePath(this);
				_endOfPath = null;
			}
		}

		public void RemoveAllBadges()
		{
			for (int childRef = 0; childRef < Path.Count; childRef++)
			{
				ScreenButtonReferenceWithCallback item = Path[childRef];
				item.ScreenRef.RemoveRef(this);
				BadgeComponent[] allChildBadges = item.ScreenRef.m_BadgeComponent;
				if (allChildBadges != null)
				{
					for (int childBubble = 0; childBubble < allChildBadges.Length; childBubble++)
					{
						// A badge is removed only when its object name equals the button name and
						// no remaining path still counts the reference.
						if (allChildBadges[childBubble].name == item.ScreenRef.ButtonName && item.ScreenRef.RefCount == 0)
						{
							allChildBadges[childBubble].RemoveBadge();
						}
					}
				}
			}
		}

		/// <summary>
		/// Once a step is inactive, that step and every later one are hidden.
		/// </summary>
		public void RefreshBadgeVisibility()
		{
			bool pathInvisible = false;
			for (int pPathRef = 0; pPathRef < Path.Count; pPathRef++)
			{
				var item = Path[pPathRef];
				if (item.ScreenRef.IsActive == false)
				{
					pathInvisible = true;
				}
				if (item.ScreenRef.m_BadgeComponent != null)
				{
					for (int childRef = 0; childRef < item.ScreenRef.m_BadgeComponent.Length; childRef++)
					{
						item.ScreenRef.m_BadgeComponent[childRef].MakeActive(pathInvisible==false && item.ScreenRef.IsActive);
					}
				}
			}
		}

		internal void FinalizePath()
		{
			if (SingletonMonoBehaviour<BadgeManager>.Instance.HasMatchingPath(this) == false)
			{
				for (int pPathRef = 0; pPathRef < Path.Count; pPathRef++)
				{
					Path[pPathRef].MergeScreenReference(this);
				}
				SingletonMonoBehaviour<BadgeManager>.Instance.StorePath(this);
			}
		}

		internal bool IsActive(ScreenButtonReferenceWithCallback.ScreenButtonReference screenButtonReference)
		{
			bool checkStillActive = true;
			// When the reference is not part of this path the index is -1, the loop does not run,
			// and the result is true.
			int index = Array.FindIndex(Path.ToArray(), p => p.ScreenRef == screenButtonReference);
			for (int i = index; i >= 0; i--)
			{
				if (Path[i].IsActiveSelf == false)
				{
					return false;
				}
			}
			return checkStillActive;
		}
	}
}
