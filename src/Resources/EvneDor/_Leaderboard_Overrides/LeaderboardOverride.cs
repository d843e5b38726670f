/*
 * Extends leaderboard types with game-specific data. It adds a leaderboard entry with a medal
 * type, a per-friend run counter and the response listing those counters, last week's rank with
 * its week number and old score, and a ranked leaderboard response with the week number and the
 * current week's end time. Each SerialiseMembers calls the base first and then sets $classname, so
 * the name written here replaces the one from the base class. Each Deserialise reads its fields
 * before calling the base.
 */
using EvneDor.Leaderboards.Ranked;
using EvneDor.Leaderboards.Standard;
using EvneDor.UserAccount.Common;
using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.LeaderboardOverride
{
    public class DecoratedLeaderboardEntry : LeaderboardEntry
    {
        public string MedalType;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.MiderelTrollRace2.LeaderboardOverride.DecoratedLeaderboardEntry";
            json["MedalType"] = MedalType;
            // User, Score and IsMe are inherited from LeaderboardEntry and are written again after
            // the base call, so these keys hold this object's current values.
            json["User"] = User;
            json["Score"] = Score;
            json["IsMe"] = IsMe;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            MedalType = json.GetValueOrDefault<string>("MedalType");
            // User is rebuilt from a nested dictionary by ConvertObject and cast; a result of
            // another type throws InvalidCastException.
            User = (BasicSocialUserInformation)EvneDorTools.ConvertObject(json.GetValueOrDefault<Dictionary<string, object>>("User"));
            Score = (int)json.GetValueOrDefault<long>("Score");
            IsMe = json.GetValueOrDefault<bool>("IsMe");
            base.Deserialise(json);
        }
    }

    public class FriendRunCounter : FuzzNetObject
    {
        public BasicSocialUserInformation User;

        public int Count;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.MiderelTrollRace2.LeaderboardOverride.FriendRunCounter";
            json["User"] = User;
            json["Count"] = Count;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            User = (BasicSocialUserInformation)EvneDorTools.ConvertObject(json.GetValueOrDefault<Dictionary<string, object>>("User"));
            Count = (int)json.GetValueOrDefault<long>("Count");
            base.Deserialise(json);
        }
    }

    public class GetFriendRaceCountsResponse : FuzzNetResponse
    {
        public FriendRunCounter[] FriendCounters;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.MiderelTrollRace2.LeaderboardOverride.GetFriendRaceCountsResponse";
            json["FriendCounters"] = FriendCounters;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            // Reads the FriendCounters list, copies it to an object array and lets ConvertArray
            // build the FriendRunCounter array.
            FriendCounters = EvneDorTools.ConvertArray<FriendRunCounter>(json.GetValueOrDefault<List<object>>("FriendCounters").SafelyToArray<object>());
            base.Deserialise(json);
        }
    }

    public class GetLastWeeksLeaderboardRankResponse : FuzzNetResponse
    {
        public int Rank;

        public int WeekNumber;

        public int OldScore;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.MiderelTrollRace2.LeaderboardOverride.GetLastWeeksLeaderboardRankResponse";
            json["Rank"] = Rank;
            json["WeekNumber"] = WeekNumber;
            json["OldScore"] = OldScore;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            // All three values are read as long and narrowed to int.
            Rank = (int)json.GetValueOrDefault<long>("Rank");
            WeekNumber = (int)json.GetValueOrDefault<long>("WeekNumber");
            OldScore = (int)json.GetValueOrDefault<long>("OldScore");
            base.Deserialise(json);
        }
    }

    public class WeeklyRankedLeaderboardResponse : GetRankedLeaderboardResponse
    {
        public int WeekNumber;

        /// <summary>
        /// CurrentWeekEndTime is the only long field in this type and is read without narrowing.
        /// </summary>
        public long CurrentWeekEndTime;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.MiderelTrollRace2.LeaderboardOverride.WeeklyRankedLeaderboardResponse";
            json["WeekNumber"] = WeekNumber;
            json["CurrentWeekEndTime"] = CurrentWeekEndTime;
            json["Ranks"] = Ranks;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            WeekNumber = (int)json.GetValueOrDefault<long>("WeekNumber");
            CurrentWeekEndTime = json.GetValueOrDefault<long>("CurrentWeekEndTime");
            // Ranks is inherited from GetRankedLeaderboardResponse and is set here before
            // base.Deserialise runs, so if the base also reads Ranks, its value is the one kept.
            Ranks = EvneDorTools.ConvertArray<LeaderboardRank>(json.GetValueOrDefault<List<object>>("Ranks").SafelyToArray<object>());
            base.Deserialise(json);
        }
    }
}
