using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The endless track, from the host's scene 1: a run lays the theme's pieces ahead of the troll, each joined to the
    // end of the last and carrying its layers, culls them behind him, and speeds up as it goes.
    public class EndlessTrackTests : HostGame
    {
        [Fact]
        public void ARunLaysPiecesAheadEndToEndWithTheThemesLayersAndCullsThemBehindAsTheSpeedRises()
        {
            StartGame();
            Send("MainMenuScreen", "Callback_StartGame");
            // Thirty frames let the run get going before its start speed is read; it is compared
            // with the speed six hundred frames (twenty seconds) later.
            Step(30);
            float lStartSpeed = MiderelController.Instance.CurrentVelocity;
            Step(600);

            TrackBuilder lBuilder = GameController.Instance.endlessController.builder;
            // Once laying has caught up, the count is exactly trackNodesAhead + 1 and stays there.
            // Fewer means laying fell behind; more means culling did.
            Assert.Equal(lBuilder.data.trackNodesAhead + 1, lBuilder.FindLayersAhead());
            // The oldest active piece lies ahead of z = 0, so the pieces laid at the start have
            // been culled.
            Assert.True(lBuilder.activeTracks[0].trackInstance.transform.position.z > 0f);
            foreach (TrackNode lNode in lBuilder.activeTracks.Skip(1))
            {
                // Pieces are 50 long and joined end to end, with no gap and no overlap. A parent
                // at z = 100 puts its child at z = 150, to three decimals.
                Assert.Equal(lNode.parentNode.trackInstance.transform.position.z + 50f, lNode.trackInstance.transform.position.z, 3);
                // The prefix and ".prefab" are stripped, so "Prefabs/Track
                // Layers/BaseMeshes/Road.prefab" compares as "BaseMeshes/Road".
                Assert.Equal(new[] { "BaseMeshes/Road", "Decorations/Lamps", "Boosts/SkyCoins" }, new[] { TrackNode.LayerMgrId.BaseMesh, TrackNode.LayerMgrId.Decoration,
                    TrackNode.LayerMgrId.BoostLayer }.Select(lId => lNode.GetLayerMgr(lId).layerMeta.layerPath.Replace("Prefabs/Track Layers/", "").Replace(".prefab", "")));
                // For the lane item layer, only that a layer is chosen is pinned, not which one.
                Assert.NotNull(lNode.GetLayerMgr(TrackNode.LayerMgrId.LaneItem).layerMeta);
            }
            Assert.True(MiderelController.Instance.CurrentVelocity > lStartSpeed);
        }

        // The theme's transition comes after the distance run in the day theme (a player's saved distance brings it near): past
        // it, zones go on being laid.
        [Fact]
        public void PastTheThemesTransitionTheTrackGoesOnBeingLaid()
        {
            StartGame();
            // Ten short of intialTransitionDistance puts the transition within the run's first
            // moments.
            GameController.Instance.stats.vegasDayDistance = GameController.Instance.endlessController.intialTransitionDistance - 10f;
            Send("MainMenuScreen", "Callback_StartGame");
            Step(900);

            Assert.Equal(GameController.State.Endless, GameController.Instance.state);
            // Laying goes on at its full count after the theme has changed.
            Assert.Equal(GameController.Instance.endlessController.builderData.trackNodesAhead + 1, GameController.Instance.endlessController.builder.FindLayersAhead());
        }

        // A distance behind the troll lies on his piece, or further back on the one before it, at its share of that piece.
        [Fact]
        public void ADistanceBehindTheTrollIsFoundOnHisPieceOrTheOneBefore()
        {
            StartGame();
            Send("MainMenuScreen", "Callback_StartGame");
            Step(300);

            EndlessTrackController lTrack = GameController.Instance.endlessController;
            TrackNode lCurrent = lTrack.builder.current;
            float lDistance = MiderelController.Instance.DistanceUnscaled;
            // The troll's share of his piece, from 0 to 1, measured at his collision front.
            float lTravel = lCurrent.GetApproximateTravelInTrack(MiderelController.Instance.GetMiderelCollisionFront());
            Assert.True(lTrack.FindDistanceInTrack(lDistance - 1f, out TrackNode lNode, out float lAt));
            Assert.Same(lCurrent, lNode);
            // One unit back on the same piece is 1/length of its share less. At share 0.5 on a
            // piece 50 long, that is 0.48.
            Assert.Equal(lTravel - 1f / lCurrent.GetApproxLength(), lAt, 3);
            // Five units past the piece's start lands on the parent, 5 short of its end: share 0.9
            // on a parent 50 long.
            Assert.True(lTrack.FindDistanceInTrack(lDistance - lTravel * lCurrent.GetApproxLength() - 5f, out lNode, out lAt));
            Assert.Same(lCurrent.parentNode, lNode);
            Assert.Equal(1f - 5f / lNode.GetApproxLength(), lAt, 3);
        }
    }
}
