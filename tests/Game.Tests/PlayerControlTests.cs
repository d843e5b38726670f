using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Player control, from the host's scene 1: swipes move the troll between the road's three lanes, whose walls stop
    // him, in a jump too; he jumps and ducks; he rides the wall that a section lays beside the road and swaps onto a second one
    // across his lane; a double tap puts him on a skateboard, on which he grinds the rail that a section lays, its points added to
    // the score. Each move plays the troll's animation of its name under the prefix of how he runs (on a board, on foot); a jump's
    // fall holds its pose until he lands back in his running cycle. With no board left, a second double tap offers boards over the HUD.
    public class PlayerControlTests : HostGame
    {
        [Fact]
        public void SwipesMoveTheTrollWithinTheWallsHeJumpsDucksRidesAWallAndOnADoubleTapBoardsAndGrindsARail()
        {
            StartGame();
            MiderelController lTroll = MiderelController.Instance;
            Send("MainMenuScreen", "Callback_StartGame");
            Assert.True(StepUntil(() => lTroll.m_MiderelAnimationManager.CurrentAnimation == "Board_Cycle", 30));
            Step(300);
            foreach ((float lSwipe, float lLane) in new[] { (1f, 3f), (1f, 3f), (-1f, 0f) })
            {
                Swipe(lSwipe);
                Assert.Equal(lSwipe > 0f ? "OnFoot_SwitchR" : "OnFoot_SwitchL", lTroll.m_MiderelAnimationManager.CurrentAnimation);
                Step(15);
                Assert.Equal(lLane, lTroll.InterpolatedLanePosition.x);
            }
            Swipe(0f, 1f);
            Assert.True(StepUntil(() => lTroll.m_MiderelTransform.position.y > 2f, 20));
            Assert.True(StepUntil(() => lTroll.IsAnimationOfTypePlaying("JumpDescending"), 30));
            Assert.True(StepUntil(() => lTroll.m_MiderelTransform.position.y == 0f, 60));
            Assert.True(lTroll.IsAnimationOfTypePlaying("Cycle"));
            Swipe(0f, -1f);
            Assert.True(Field<bool>(lTroll, "m_DuckingState"));
            Assert.Equal("OnFoot_Duck", lTroll.m_MiderelAnimationManager.CurrentAnimation);

            // Outside the section with the walls he moves into the right lane, which lays no pickup that lifts him. There a swipe into
            // the wall that the section lays along the road rides it up the wall, in its cycle; a swipe back where a second wall
            // stands across the lane swaps him onto that one, whose end drops him into his lane in his running cycle.
            Assert.True(StepUntil(() => GameController.Instance.endlessController.currentNode.GetLayerMgr(TrackNode.LayerMgrId.LaneItem).layerMeta?.layerPath
                != "Prefabs/Track Layers/LaneItems/Multipliers.prefab", 300));
            Swipe(1f);
            TrackNode lNode = null;
            Assert.True(StepUntil(() => (lNode = GameController.Instance.endlessController.currentNode).GetLayerMgr(TrackNode.LayerMgrId.LaneItem).layerMeta?.layerPath
                == "Prefabs/Track Layers/LaneItems/Multipliers.prefab" && lTroll.m_MiderelTransform.position.z - lNode.trackInstance.transform.position.z is > 10f and < 20f, 9000));
            Swipe(1f);
            Assert.True(StepUntil(() => Field<bool>(lTroll, "m_WallGrindState"), 15));
            Assert.True(StepUntil(() => lTroll.m_MiderelTransform.position.z - lNode.trackInstance.transform.position.z > 21f, 30));
            Assert.True(lTroll.m_MiderelAnimationManager.IsPlaying("OnFoot_WallRideCycleR"));
            Assert.True(lTroll.m_MiderelTransform.position.y > 1f);
            Swipe(-1f);
            Assert.True(StepUntil(() => Field<bool>(lTroll, "m_WallGrindState") && lTroll.m_MiderelTransform.position.x < 3f, 15));
            Assert.Equal("OnFoot_WallRideCycleL", lTroll.m_MiderelAnimationManager.CurrentAnimation);
            Assert.True(StepUntil(() => lTroll.m_MiderelTransform.position.y == 0f, 120));
            Assert.True(lTroll.IsAnimationOfTypePlaying("Cycle"));
            Assert.Equal(3f, lTroll.InterpolatedLanePosition.x);

            // The road's walls stand taller than a jump: a swipe into one in the air bounces him back into his lane.
            Swipe(0f, 1f);
            Assert.True(StepUntil(() => lTroll.m_MiderelTransform.position.y > 2f, 20));
            Swipe(1f);
            Assert.True(StepUntil(() => lTroll.m_MiderelAnimationManager.CurrentAnimation == "OnFoot_BounceR", 5));
            Assert.True(StepUntil(() => lTroll.m_MiderelTransform.position.y == 0f, 60));
            Assert.Equal(3f, lTroll.InterpolatedLanePosition.x);

            // There he waits for a rail ahead; back in the middle lane, on the ground, a double tap spends one of the player's boards.
            Assert.True(StepUntil(() => GameController.Instance.endlessController.currentNode.GetAnyChildNode().GetLayerMgr(TrackNode.LayerMgrId.LaneItem).layerMeta?.layerPath
                == "Prefabs/Track Layers/LaneItems/Rail.prefab" && lTroll.m_MiderelTransform.position.y == 0f && !PickupManager.Instance.Boosting && !PickupManager.Instance.CoinJump && !PickupManager.Instance.Skateboard, 9000));
            Swipe(-1f);
            int lBoards = Setting("Boost_Skateboard");
            Swipe(0f);
            Swipe(0f);
            Assert.Equal(MiderelController.eAnimationPrefix.Board, lTroll.AnimationPrefix);
            Assert.Equal(lBoards - 1, Setting("Boost_Skateboard"));
            Assert.True(StepUntil(() => lTroll.AnimationPrefix == MiderelController.eAnimationPrefix.Grind, 150));
            // The grind's score flies with its number; off the rail it flies back to its pool, into the grind's total, which the
            // run's score takes at the grind's end.
            HUDEndlessPage lHud = UISingletonScreen<HUDEndlessPage>.Instance;
            UIUtil.TimedIntScoreUpdate lTotal = Field<UIUtil.TimedIntScoreUpdate>(lHud, "_grindScoreUpdater");
            AssetPool lCarriers = Field<AssetPool>(lHud, "_grindScoreCarrierPool");
            int lFree = lCarriers.freeInstances;
            Assert.True(StepUntil(() => Field<GrindScoreCarrier>(lHud, "_currentGrindScoreCarrier") is GrindScoreCarrier lFlying && lFlying.m_score > 0
                && lFlying.GetComponent<UILabel>().text == lFlying.m_score.ToString(), 150));
            Assert.True(StepUntil(() => lTotal.GetCurrentValue() > 0, 150));
            Assert.Equal(lFree + 1, lCarriers.freeInstances);
            (int lGrind, int lScore) = (0, 0);
            for (int i = 0; i < 60 && lTotal.GetCurrentValue() > 0; i++)
            {
                (lGrind, lScore) = (lTotal.GetCurrentValue(), UI.Instance.m_Score);
                Step(1);
            }
            Assert.Equal(0, lTotal.GetCurrentValue());
            Assert.True(UI.Instance.m_Score >= lScore + lGrind);

            // In the right lane he spends the rest of his boards; a double tap with none left shows its bar, and a second one
            // after the bar has gone shows the board offer over the HUD, which stays.
            Swipe(1f);
            for (int i = Setting("Boost_Skateboard"); i >= 0; i--)
            {
                Assert.True(StepUntil(() => !PickupManager.Instance.Skateboard && lTroll.m_MiderelTransform.position.y == 0f && !PickupManager.Instance.Boosting, 3000));
                Swipe(0f);
                Swipe(0f);
            }
            Assert.Equal(0, Setting("Boost_Skateboard"));
            Assert.False(UISingletonScreen<SkateboardUpsellPopup>.Instance.IsScreenActive);
            Step(75);
            Swipe(0f);
            Swipe(0f);
            Assert.True(UISingletonScreen<SkateboardUpsellPopup>.Instance.IsScreenActive);
            Assert.True(Shown("HUDInternal"));
        }
    }
}
