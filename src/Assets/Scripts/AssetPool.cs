/*
 * Keeps a pool of reusable asset instances made by an IAssetFactory. UpdateInstanceCountNextStep
 * grows or shrinks the pool toward targetInstanceCount by one instance per call, so the work can
 * be spread over frames. allAssets holds every built token and freeAssets holds those not taken.
 * Take pops a free token, and Return pushes it back, then deactivates it and reparents it under
 * parentTransform. When nothing is free, Take throws after checking for instances that were
 * destroyed instead of returned.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class AssetPool : IAssetPool
{
	// Public:
	public Transform parentTransform
	{
		get; private set;
	}
	public int targetInstanceCount { get; set; }
	public int actualInstances { get { return allAssets.Count; } }
	public int freeInstances { get { return freeAssets.Count; } }
	/// <summary>
	/// This is negative when the target is below the built count.
	/// </summary>
	public int instancesToBuild { get { return targetInstanceCount - actualInstances; } }
	public int usedInstances { get { return this.allAssets.Count - this.freeAssets.Count; } }
	public string assetPath
	{
		get; private set;
	}
	public int highWatermark
	{
		get; private set;
	}
	public void ResetHighWatermark()
	{
		highWatermark = 0;
	}
	public IAssetFactory assetFactory
	{
		get; private set;
	}

	public bool debugLostAssets = false;

	// Private:
	private List<AssetToken> freeAssets;
	private List<AssetToken> allAssets;
	private string poolName;

	// Construction:
	public AssetPool(UnityEngine.Object pReferenceObject, int pTargetInstances, Transform pTarget = null)
	{
		Init(new DefaultAssetFactory(pReferenceObject), pReferenceObject.name, pTargetInstances, pTarget);
	}
	public AssetPool(IAssetFactory pFactory, string pPoolName, int pTargetInstances, Transform pTarget = null)
	{
		Init(pFactory, pPoolName, pTargetInstances, pTarget);
	}
	private void Init(IAssetFactory pFactory, string pPoolName, int pTargetInstances, Transform pTarget = null)
	{
		assetFactory = pFactory;
		poolName = pPoolName;
		parentTransform = pTarget;
		targetInstanceCount = pTargetInstances;
		freeAssets = new List<AssetToken>(targetInstanceCount);
		allAssets = new List<AssetToken>(targetInstanceCount);
	}

	public int UpdateInstanceStepsRemaining
	{
		get
		{
			// Number of single steps still needed; for example, a target of 5 with 8 built gives
			// 3.
			return Mathf.Abs(targetInstanceCount - actualInstances);
		}
	}
	/// <summary>
	/// Returns true while more steps remain. For example, with a target of 3 and 2 built, one call
	/// builds the third instance and returns false.
	/// </summary>
	public bool UpdateInstanceCountNextStep()
	{
		if (allAssets.Count == targetInstanceCount)
		{
			return false;
		}
		else if (allAssets.Count > targetInstanceCount)
		{
			// Shrinking only removes the most recently built instance, and only while it is free.
			// If that instance is taken, nothing changes and the call returns false.
			var asset = allAssets[allAssets.Count - 1];
			var idx = freeAssets.IndexOf(asset);
			if (idx == -1)
			{
				return false;
			}
			allAssets.RemoveAt(allAssets.Count - 1);
			freeAssets.RemoveAt(idx);
			asset.Destroy();
			return allAssets.Count > targetInstanceCount;
		}
		else
		{
			// The factory receives the pool and the new instance's index, which is the current
			// count. New instances start inactive and in the free list.
			var toBuild = assetFactory.Create(this, allAssets.Count);
			if (toBuild.assetTransform != null)
			{
				toBuild.assetTransform.parent = parentTransform;
			}
			if (toBuild.assetGameObject)
			{
				toBuild.assetGameObject.SetActive(false);
			}
			freeAssets.Add(toBuild);
			allAssets.Add(toBuild);
			return allAssets.Count < targetInstanceCount;
		}
	}

	public AssetToken Take()
	{
		if (freeAssets.Count == 0)
		{
			// The lost-asset count only chooses which message the exception carries.
			var checkCount = CheckForLostAssets();
			if (checkCount > 0)
			{
				throw new Exception("Asset Pool: " + poolName + " exhausted all " + allAssets.Count + " instances. " + checkCount + " Assets are being destroyed instead of being returned to the pool which is very bad!");
			}
			else
			{
				throw new Exception("Asset Pool: " + poolName + " exhausted all " + allAssets.Count + " instances. Build larger pools or return some earlier.");
			}

		}
		// Free tokens are taken from the end, so the most recently returned instance is reused
		// first.
		var result = freeAssets[freeAssets.Count - 1];
		freeAssets.RemoveAt(freeAssets.Count - 1);

		if (debugLostAssets)
		{
			CheckForLostAssets();
			var stackTrace = new System.Diagnostics.StackTrace(1, true); // skip 1 frame == caller
			var debugFrame = stackTrace.GetFrame(0);
			result.debugTakenStackTrace = string.Format("{0}({1},{2}): \n{3}", debugFrame.GetFileName(), debugFrame.GetFileLineNumber(), debugFrame.GetFileColumnNumber(), stackTrace);
		}
		else
		{
			result.debugTakenStackTrace = "Enable AssetPool.debugLostAssets for details";
		}
		result.OnTakenFromPool();
		// Peak number of taken instances since the last ResetHighWatermark.
		highWatermark = Mathf.Max(highWatermark, this.usedInstances);
		return result;
	}
	public void Return(AssetToken pToken)
	{
		if (debugLostAssets)
		{
			CheckForLostAssets();
		}
		// The token's own hook runs before it is deactivated and reparented.
		pToken.OnReturnToPool();
		freeAssets.Add(pToken);
		if (pToken.assetGameObject)
		{
			if (pToken.assetGameObject.activeSelf)
			{
				pToken.assetGameObject.SetActive(false);
			}
		}
		if (pToken.assetTransform)
		{
			pToken.assetTransform.parent = parentTransform;
		}
	}
	public void Destroy()
	{
		for (int i = 0; i < allAssets.Count; i++)
		{
			allAssets[i].Destroy();
		}
		allAssets.Clear();
		freeAssets.Clear();
	}
	public int CheckForLostAssets()
	{
		int countMissing = 0;
		StringBuilder assetsMissing = null;
		for (int i = 0; i < allAssets.Count; i++)
		{
			// An instance counts as lost when its asset reads null. The recorded Take stack trace
			// is included to help find where it was taken.
			if (allAssets[i].asset == null)
			{
				countMissing++;
				if (assetsMissing == null)
				{
					assetsMissing = new StringBuilder(allAssets.Count * 256);
				}
				else
				{
					assetsMissing.Append("\n");
				}
				assetsMissing.Append(string.Format("Instance {0} Taken At: {1}", allAssets[i].instance, allAssets[i].debugTakenStackTrace));
			}
		}
		if (countMissing > 0)
		{
			Debug.LogError(
				"[TrackBuilder] AssetPool:" + poolName
				+ " has " + countMissing +
				" missing asset instance(s). Assets from pools should NEVER be destroyed manually, always returned." +
				" You need to find what object is destroying the asset requested at:\n"
				+ assetsMissing);
		}
		return countMissing;
	}
}
