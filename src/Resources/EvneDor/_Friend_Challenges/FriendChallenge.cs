/*
 * Defines the friend challenge messages. There are requests to propose a challenge to a target
 * with a leaderboard type and result, to attempt one, to complete one with a result, to
 * acknowledge a completed one by id, and to list challenges. The list response holds
 * FriendChallenge records naming challenger, challengee, leaderboard type, result and state.
 * Challenge ids here are long and pass through without narrowing, while Result is read as long and
 * narrowed to int. Each type writes its own $classname after the base has written, and each
 * Deserialise reads its own fields before calling the base.
 */
using EvneDor;
using EvneDor.MiderelTrollRace2.Leaderboard;
using EvneDor.UserAccount.Common;
using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.FriendChallenge
{
    public class ProposeFriendChallenge : FuzzNetRequest
    {
        public string LeaderboardType;

        public int Result;

        public string TargetIdentifier;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.MiderelTrollRace2.FriendChallenge.ProposeFriendChallenge";
            json["LeaderboardType"] = LeaderboardType;
            json["Result"] = Result;
            json["TargetIdentifier"] = TargetIdentifier;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            LeaderboardType = json.GetValueOrDefault<string>("LeaderboardType");
            Result = (int)json.GetValueOrDefault<long>("Result");
            TargetIdentifier = json.GetValueOrDefault<string>("TargetIdentifier");
            base.Deserialise(json);
        }

        /// <summary>
        /// Declaring this constructor removes the implicit parameterless one, so every instance
        /// must be built with all three values.
        /// </summary>
        public ProposeFriendChallenge(LeaderboardType leaderboardType, int result, string targetIdentifier)
        {
            // ToString gives the argument's string form, which is what travels under
            // LeaderboardType; Deserialise keeps the string as read and does not convert it back.
            LeaderboardType = leaderboardType.ToString();
            Result = result;
            TargetIdentifier = targetIdentifier;
        }
    }

    
    public class AttemptFriendChallenge : FuzzNetRequest
    {
        public long ChallengeId;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.MiderelTrollRace2.FriendChallenge.AttemptFriendChallenge";
            json["ChallengeId"] = ChallengeId;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            // ChallengeId is read as long with no cast, so the full 64-bit id survives, unlike the
            // int ChallengeId of the event challenge messages.
            ChallengeId = json.GetValueOrDefault<long>("ChallengeId");
            base.Deserialise(json);
        }

        public AttemptFriendChallenge(long challengeId)
        {
            ChallengeId = challengeId;
        }
    }

    public class CompleteFriendChallenge : FuzzNetRequest
    {
        public long ChallengeId;

        public int Result;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.MiderelTrollRace2.FriendChallenge.CompleteFriendChallenge";
            json["ChallengeId"] = ChallengeId;
            json["Result"] = Result;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            ChallengeId = json.GetValueOrDefault<long>("ChallengeId");
            // Result is narrowed from long to int; a value outside int range keeps only its low 32
            // bits in the default unchecked context.
            Result = (int)json.GetValueOrDefault<long>("Result");
            base.Deserialise(json);
        }

        public CompleteFriendChallenge(long challengeId, int result)
        {
            ChallengeId = challengeId;
            Result = result;
        }
    }

    
    public class AcknowledgeCompletedFriendChallenge : FuzzNetRequest
    {
        public long ChallengeId;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.MiderelTrollRace2.FriendChallenge.AcknowledgeCompletedFriendChallenge";
            json["ChallengeId"] = ChallengeId;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            ChallengeId = json.GetValueOrDefault<long>("ChallengeId");
            base.Deserialise(json);
        }

        public AcknowledgeCompletedFriendChallenge(long challengeId)
        {
            ChallengeId = challengeId;
        }
    }
    
    
    public class FriendChallenge : FuzzNetObject
    {
        public long ChallengeId;

        public BasicSocialUserInformation Challenger;

        public BasicSocialUserInformation Challengee;

        public string LeaderboardType;

        public int Result;

        /// <summary>
        /// State is kept as the raw string from the dictionary; nothing here checks it against a
        /// fixed set of values.
        /// </summary>
        public string State;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.MiderelTrollRace2.FriendChallenge.FriendChallenge";
            json["ChallengeId"] = ChallengeId;
            // The user objects are put into the dictionary as they are, while Deserialise reads
            // each back as a nested Dictionary<string, object> and converts it.
            json["Challenger"] = Challenger;
            json["Challengee"] = Challengee;
            json["LeaderboardType"] = LeaderboardType;
            json["Result"] = Result;
            json["State"] = State;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            ChallengeId = json.GetValueOrDefault<long>("ChallengeId");
            // ConvertObject's result is cast to BasicSocialUserInformation; the explicit cast
            // throws InvalidCastException if it returns an object of another type, while null
            // passes through.
            Challenger = (BasicSocialUserInformation)EvneDorTools.ConvertObject(json.GetValueOrDefault<Dictionary<string, object>>("Challenger"));
            Challengee = (BasicSocialUserInformation)EvneDorTools.ConvertObject(json.GetValueOrDefault<Dictionary<string, object>>("Challengee"));
            LeaderboardType = json.GetValueOrDefault<string>("LeaderboardType");
            Result = (int)json.GetValueOrDefault<long>("Result");
            State = json.GetValueOrDefault<string>("State");
            base.Deserialise(json);
        }
    }
    
    
    /// <summary>
    /// Carries no fields of its own, so its dictionary holds only what the base writes plus
    /// $classname.
    /// </summary>
    public class GetFriendChallenges : FuzzNetRequest
    {
        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.MiderelTrollRace2.FriendChallenge.GetFriendChallenges";
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            base.Deserialise(json);
        }
    }
    
    public class GetFriendChallengesResponse : FuzzNetResponse
    {
        public FriendChallenge[] FriendChallenges;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.MiderelTrollRace2.FriendChallenge.GetFriendChallengesResponse";
            json["FriendChallenges"] = FriendChallenges;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            // Builds the FriendChallenge array by reading the list under FriendChallenges, copying
            // it to an object array and converting each element through ConvertArray.
            FriendChallenges = EvneDorTools.ConvertArray<FriendChallenge>(json.GetValueOrDefault<List<object>>("FriendChallenges").SafelyToArray<object>());
            base.Deserialise(json);
        }
    }
}
