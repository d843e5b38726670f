using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Missions counted from a run's events.
    public class StoreAndMissionTests : Player
    {
        private static T Add<T>(Transform pParent = null) where T : MonoBehaviour
        {
            GameObject lObject = new GameObject(typeof(T).Name);
            lObject.transform.parent = pParent;
            return lObject.AddComponent<T>();
        }

        [Fact]
        public void CountsARunsEventsIntoTheActiveMissionOnly()
        {
            Add<User>();
            Add<LocalisationManager>();
            Add<ToastManager>();
            UI lUI = Add<UI>(new GameObject("UI Root").transform);
            MissionManager lMissions = Add<MissionManager>();
            lMissions.m_GroupCount = 1;
            lMissions.m_MissionPool = new[]
            {
                new Mission { m_Name = "Jump3", m_ObjectiveType = Mission.EObjectiveType.k_jump, m_ScalingTarget = new[] { 3 } },
                new Mission { m_Name = "Coins50", m_ObjectiveType = Mission.EObjectiveType.k_collectCoins, m_ScalingTarget = new[] { 50 } },
                new Mission { m_Name = "Points1000", m_ObjectiveType = Mission.EObjectiveType.k_collectPoints, m_ScalingTarget = new[] { 1000 } }
            };
            MissionGroup lGroup = lMissions.GetActiveMissions()[0];
            Mission lActive = lGroup.TopMission;
            Mission lCompleted = null;
            lMissions.OnMissionComplete += (pDone, pNext) => lCompleted = pDone;

            // The run: three jumps, 50 coins, 1000 points, each reaching the manager the way the game sends it.
            for (int i = 0; i < 3; i++)
            {
                lMissions.IncrementMissionScore(Mission.EObjectiveType.k_jump, 1);
            }
            for (int i = 0; i < 5; i++)
            {
                lUI.AddCoins(10);
            }
            lUI.AddScore(400);
            lUI.AddScore(600);

            Assert.Equal(50, lUI.m_Coins);
            Assert.Equal(1000, lUI.m_Score);
            Assert.Equal(lActive.GetScaledTarget(), (int)lActive.CurrentCounter);
            Assert.Equal(new[] { lActive }, lMissions.GetCompletedLastRun());
            foreach (Mission lQueued in lGroup.Missions)
            {
                Assert.Equal(lQueued == lActive ? lActive.GetScaledTarget() : 0, (int)lQueued.CurrentCounter);
            }

            // The end of the run: the mission leaves its group and its point goes to the level.
            lMissions.PostGameComplete(lActive);
            lMissions.IncreaseMissionScore(lActive.GetPoints());
            lMissions.ClearSessionList();
            Assert.Same(lActive, lCompleted);
            Assert.NotSame(lActive, lGroup.TopMission);
            Assert.Equal(1, lMissions.CurrentScore);
            Assert.Empty(lMissions.GetCompletedLastRun());
        }
    }
}
