/*
 * Stores an event challenge with a date window, display text, leaderboard rewards,
 * bronze/silver/gold targets and rewards, and locally kept tier flags, and moves it to and from a
 * string-keyed dictionary. SerialiseMembers runs the base writer first and then writes this type's
 * fields plus the base challenge fields. Deserialise reads the same keys back and calls the base
 * reader last. The date strings are parsed only on demand by GetStartTime and GetEndTime. A loaded
 * thumbnail texture is held on the object and must be freed on the main thread through
 * FreeThumbnail.
 */
using System;
using System.Web;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Globalization;

using UnityEngine;
using EvneDor;

namespace EvneDor.MiderelTrollRace2.Challenge
{
    public class SelnorelEventChallenge : SelnorelChallengeBasic
    {
        /// <summary>
        /// Kept as raw strings and parsed only when GetStartTime or GetEndTime is called, so a
        /// malformed value goes unnoticed until then.
        /// </summary>
        public string m_StartDate;
        public string m_EndDate;

        public string m_ChallengeName;
        public string m_ChallengeSummary;
        public string m_ImageURL;

        public SelnorelChallengeReward m_LeaderboardTop1Reward;
        public SelnorelChallengeReward m_LeaderboardTop10Reward;
        public SelnorelChallengeReward m_LeaderboardTop100Reward;

        /// <summary>
        /// Stored beside the base m_TargetValue; the serialised keys show no gold-specific target.
        /// </summary>
        public int m_TargetValueBronze;
        public int m_TargetValueSilver;

        public SelnorelChallengeReward m_BronzeReward;
        public SelnorelChallengeReward m_SilverReward;
        public SelnorelChallengeReward m_GoldReward;

#region Locally managed data
        /// <summary>
        /// Written and read with the other fields, so these flags travel in the same dictionary as
        /// the server-supplied data.
        /// </summary>
        public bool m_IsBronzeComplete;
        public bool m_IsSilverComplete;
#endregion
		/// <summary>
		/// Four-digit year, two-digit month and day, 24-hour hours and minutes; under the invariant
		/// culture the slash matches a literal slash.
		/// </summary>
		public const string DATE_TIME_FORMAT = "yyyy/MM/dd HH:mm";
        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            
            // Set after the base call, so this type name replaces any value the base writer put
            // under the same key.
            json["$classname"] = "EvneDor.MiderelTrollRace2.Challenge.SelnorelEventChallenge";
            
            json["m_StartDate"] = m_StartDate;
            json["m_EndDate"] = m_EndDate;
            

            json["m_ChallengeName"] = m_ChallengeName;
            json["m_ChallengeSummary"] = m_ChallengeSummary;
            json["m_ImageURL"] = m_ImageURL;

            json["m_LeaderboardTop1Reward"] = m_LeaderboardTop1Reward;
            json["m_LeaderboardTop10Reward"] = m_LeaderboardTop10Reward;
            json["m_LeaderboardTop100Reward"] = m_LeaderboardTop100Reward;

            json["m_TargetValueBronze"] = m_TargetValueBronze;
            json["m_TargetValueSilver"] = m_TargetValueSilver;

            json["m_BronzeReward"] = m_BronzeReward;
            json["m_SilverReward"] = m_SilverReward;
            json["m_GoldReward"] = m_GoldReward;

            json["m_IsBronzeComplete"] = m_IsBronzeComplete;
            json["m_IsSilverComplete"] = m_IsSilverComplete;

            // Base challenge fields are written here as well, so any the base writer already
            // stored are overwritten with the same values.
            json["m_ChallengeID"] = m_ChallengeID;
            json["m_GoalType"] = m_GoalType;
            json["m_TargetValue"] = m_TargetValue;
            json["m_IsComplete"] = m_IsComplete;
            json["m_InSingleRun"] = m_InSingleRun;
            json["m_Character"] = m_Character;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            m_StartDate = SafeDeserialisation.GetValueOrDefault<string>(json, "m_StartDate");
            m_EndDate = SafeDeserialisation.GetValueOrDefault<string>(json, "m_EndDate");
            
            m_ChallengeName = SafeDeserialisation.GetValueOrDefault<string>(json, "m_ChallengeName");
            m_ChallengeSummary = SafeDeserialisation.GetValueOrDefault<string>(json, "m_ChallengeSummary");
            m_ImageURL = SafeDeserialisation.GetValueOrDefault<string>(json, "m_ImageURL");
            
            // The cast throws if ConvertObject returns an object of another type; a null result
            // casts to null without error.
            m_LeaderboardTop1Reward = (SelnorelChallengeReward)EvneDorTools.ConvertObject(SafeDeserialisation.GetValueOrDefault<Dictionary<string, object>>(json, "m_LeaderboardTop1Reward"));
            m_LeaderboardTop10Reward = (SelnorelChallengeReward)EvneDorTools.ConvertObject(SafeDeserialisation.GetValueOrDefault<Dictionary<string, object>>(json, "m_LeaderboardTop10Reward"));
            m_LeaderboardTop100Reward = (SelnorelChallengeReward)EvneDorTools.ConvertObject(SafeDeserialisation.GetValueOrDefault<Dictionary<string, object>>(json, "m_LeaderboardTop100Reward"));
            
            // Numbers come out of the dictionary as long and are narrowed to int by a cast.
            m_TargetValueBronze = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "m_TargetValueBronze");
            m_TargetValueSilver = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "m_TargetValueSilver");
            
            m_BronzeReward = (SelnorelChallengeReward)EvneDorTools.ConvertObject(SafeDeserialisation.GetValueOrDefault<Dictionary<string, object>>(json, "m_BronzeReward"));
            m_SilverReward = (SelnorelChallengeReward)EvneDorTools.ConvertObject(SafeDeserialisation.GetValueOrDefault<Dictionary<string, object>>(json, "m_SilverReward"));
            m_GoldReward = (SelnorelChallengeReward)EvneDorTools.ConvertObject(SafeDeserialisation.GetValueOrDefault<Dictionary<string, object>>(json, "m_GoldReward"));

            m_IsBronzeComplete = SafeDeserialisation.GetValueOrDefault<bool>(json, "m_IsBronzeComplete");
            m_IsSilverComplete = SafeDeserialisation.GetValueOrDefault<bool>(json, "m_IsSilverComplete");

            m_ChallengeID = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "m_ChallengeID");
            m_GoalType = SafeDeserialisation.GetValueOrDefault<string>(json, "m_GoalType");
            m_TargetValue = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "m_TargetValue");
            m_IsComplete = SafeDeserialisation.GetValueOrDefault<bool>(json, "m_IsComplete");
            m_InSingleRun = SafeDeserialisation.GetValueOrDefault<bool>(json, "m_InSingleRun");
            m_Character = SafeDeserialisation.GetValueOrDefault<string>(json, "m_Character");
            // Runs after every field above is set, so anything the base reader assigns takes
            // precedence over the values just read.
            base.Deserialise(json);
        }
		
		public System.DateTime GetStartTime()	{
			// Logs the raw string before parsing, so a bad value shows in the log ahead of the
			// exception.
			Debug.Log("Testing date: " + m_StartDate);

			// ParseExact throws FormatException when the text does not match DATE_TIME_FORMAT
			// exactly, and throws on a null string.
			return System.DateTime.ParseExact(m_StartDate, DATE_TIME_FORMAT , System.Globalization.CultureInfo.InvariantCulture);
		}
		public System.DateTime GetEndTime()	{	
			return System.DateTime.ParseExact(m_EndDate, DATE_TIME_FORMAT , System.Globalization.CultureInfo.InvariantCulture);
		}

		public Texture2D	m_CachedThumbnail		=	null;

		//	Called on the main thread when the challenge is dropped, as a finalizer's thread may not destroy a texture
		public void FreeThumbnail()	{
			//	If we have the image loaded, free it up
			if (m_CachedThumbnail != null)	{
				// The field is not cleared, but Unity's overloaded null comparison treats a
				// destroyed texture as null, so a second call skips this branch.
				UnityEngine.Object.DestroyImmediate(m_CachedThumbnail);
			}
		}
    }
}
