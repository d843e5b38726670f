/*
 * Train data for a lane walker made of carriages. Each carriage has a model, a collision prefab
 * and an optional row of pickups spaced along it. On top of the base counts, the asset pool
 * requirements add three of each carriage model and collision prefab, and three times pickupCount
 * of each pickup model. The object type requirements reserve one view of the type that
 * TrackObjectTrackViewFactory maps this data to. Mirroring and validation extend the base versions
 * to every carriage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ResourceMan;

public class TrainDataV2 : LaneWalkerDataV2
{
	[Serializable]
    public class Carriage
    {
        [ResManAsset]
        public string carriageModel;
        
        [ResManAsset(extension:".collision.prefab")]
        public string carriageCollision;
        
        [ResManAsset("Prefabs/Pickups/")]
        public string pickupModel;

        [Range(0.0f, 1.0f)]
        public float pickupStartTf = 0.3f;
        
        [Range(0.0f, 1.0f)]
        public float pickupEndTf = 0.9f;
        
        public int pickupCount = 2;
        public float pickupOffsetY;

        /// <summary>
        /// Spreads pickupCount pickups evenly from pickupStartTf to pickupEndTf of the carriage
        /// length, and puts a single pickup at the middle of that span. For example, length 10, tf
        /// 0.3 to 0.9 and 2 pickups place pickup 0 at 3 and pickup 1 at 9; a single pickup sits at
        /// 6.
        /// </summary>
        public float GetPickupOffsetZ(int pPickup, float pCarriagePickupLength)
        {
            float ratio;
            if (pickupCount == 1)
            {
                ratio = 0.5f;
            }
            else
            {
                ratio = ((float)pPickup / (float) (pickupCount - 1));
            }
            float effectiveLength = (pickupEndTf-pickupStartTf) * pCarriagePickupLength;
            return (ratio * effectiveLength) + (pickupStartTf*pCarriagePickupLength);
        }

        /// <summary>
        /// Y adds the carriage's own offset to the global one, and x is always 0.
        /// </summary>
        public Vector3 GetPickupOffset(int pPickup, float pCarriagePickupLength, float pGlobalOffsetY)
        {
            return new Vector3(0.0f, pickupOffsetY + pGlobalOffsetY, GetPickupOffsetZ(pPickup, pCarriagePickupLength));
        }
    }
    
    public Carriage[] carriageData;
    
    public float kMaxCarriageLength = 10;
	public const int kTrainObjectRequirementMultiplier = 2;
	/// <summary>
	/// A null carriageData logs a warning and leaves only the base counts in place.
	/// </summary>
	public override void AddAssetPoolRequirements(ref Dictionary<string, int> pAssetCounts, float pMaxViewableDistance)
        {
			base.AddAssetPoolRequirements(ref pAssetCounts, pMaxViewableDistance);
			
            if (carriageData == null)
            {
                Debug.LogWarning("OLd carriage data needs converting");
            }
            else
            {
                for (int i = 0; i < carriageData.Length; ++i)
                {
                    Carriage carriageInfo = carriageData[i];

                    // Three of each carriage asset are reserved per carriage entry, so a model
                    // shared by two carriages gets 6.
                    if (pAssetCounts.ContainsKey(carriageInfo.carriageModel))
                    {
                        pAssetCounts[carriageInfo.carriageModel] += 3;
                    }
                    else
                    {
                        pAssetCounts.Add(carriageInfo.carriageModel, 3);
                    }

                    if (!string.IsNullOrEmpty(carriageInfo.carriageCollision))
                    {
                        if (pAssetCounts.ContainsKey(carriageInfo.carriageCollision))
                        {
                            pAssetCounts[carriageInfo.carriageCollision] += 3;
                        }
                        else
                        {
                            pAssetCounts.Add(carriageInfo.carriageCollision, 3);
                        }
                    }

                    if (!string.IsNullOrEmpty(carriageInfo.pickupModel))
                    {
                        if (pAssetCounts.ContainsKey(carriageInfo.pickupModel))
                        {
                            pAssetCounts[carriageInfo.pickupModel] += carriageInfo.pickupCount * 3;
                        }
                        else
                        {
                            pAssetCounts.Add(carriageInfo.pickupModel, carriageInfo.pickupCount * 3);
                        }
                    }
                    
                }
            }
        }

	    public override void AddObjectTypeRequirements(ref Dictionary<Type, int> pObjectCounts, Dictionary<string,TrackLayerCache> pTrackCaches)
	    {
		    base.AddObjectTypeRequirements(ref pObjectCounts, pTrackCaches);
		    
		    // Reserves one view object, of whatever type the factory returns for this data.
		    Type trainViewType = TrackObjectTrackViewFactory.Instance.ViewTypeForData(this);
		    if (pObjectCounts.ContainsKey(trainViewType))
		    {
			    pObjectCounts[trainViewType] += 1;
		    }
		    else
		    {
			    pObjectCounts.Add(trainViewType, 1);
		    }
	    }
	    
	    
        /// <summary>
        /// Sums carriageLength over the non-null entries. For example, lengths 8, null and 6 give
        /// 14.
        /// </summary>
        public static float GetTotalTrainLength(TrainCarriageCollision[] pCarriages)
        {
            float towLength = 0;
            for (int i = 0; i < pCarriages.Length; ++i)
            {
                if (pCarriages[i] == null)
                {
                    continue;
                }

                towLength += pCarriages[i].carriageLength;
            }

            return towLength;
        }

        /// <summary>
        /// Gives +1 for a positive speedFactor and -1 for zero or negative.
        /// </summary>
        public float direction
        {
            get { return speedFactor > 0 ? 1 : -1; }
        }
		
		/// <summary>
		/// Carriage is a class, so the loop writes the mirrored paths back into the array's own
		/// entries. When carriageData is null, it returns after the base mirror.
		/// </summary>
		public override void MirrorAboutSpline()
		{
			base.MirrorAboutSpline();

			if (carriageData == null)
			{
				return;
			}

			foreach (var carriage in carriageData)
			{
				TrackSystemHelper.TryMirrorAssetPath(carriage.carriageModel, out carriage.carriageModel);
				TrackSystemHelper.TryMirrorAssetPath(carriage.carriageCollision, out carriage.carriageCollision);
				TrackSystemHelper.TryMirrorAssetPath(carriage.pickupModel, out carriage.pickupModel);
			}
		}

		/// <summary>
		/// Throws on the first carriage that is missing a model or collision path, naming its
		/// index. A null carriageData passes.
		/// </summary>
		public override void RunValidation()
		{
			base.RunValidation();

			if (carriageData != null)
			{
				for (int n = 0; n < carriageData.Length; n++)
				{
					if (string.IsNullOrEmpty(carriageData[n].carriageModel)) 
					{
						throw new ValidationException("Train " +
							"carriage " + n + " has not had a model set", this, null);
					}
					
					if (string.IsNullOrEmpty(carriageData[n].carriageCollision)) 
					{
						throw new ValidationException("Train " +
							"carriage " + n + " has not had collision set", this, null);
					}
				}
			}
		}
		
		
}
