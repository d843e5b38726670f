using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The track building tools: the layer development helper, and the range tester over the host's scene 1's track.
    public class TrackToolTests : HostGame
    {
        // The theme's lane-item layers, laid under the helper in the order of their layer matrix, as a developer lays them to
        // look through them one at a time.
        [Fact]
        public void TheLayerHelperCyclesThroughTheShippedLayersAndFindsTheNextByNameOrCategory()
        {
            // The layers go under the helper in the matrix's order, so the child indices asserted
            // below are matrix positions.
            LayerDevelopmentHelper lHelper = new GameObject("Layers").AddComponent<LayerDevelopmentHelper>();
            foreach (TrackLayerMatrixData.LayerEntry lEntry in Resources.Load<GameObject>("Core/Prefabs/LaneItems.layermatrix").GetComponent<TrackLayerMatrixData>().layers)
            {
                // Resources.Load takes a path relative to a Resources folder and without the file
                // extension, so the matrix's prefab path loses ".prefab" and gains the "Core/"
                // prefix.
                Object.Instantiate(Resources.Load<GameObject>("Core/" + lEntry.trackLayerPath.Replace(".prefab", "")), lHelper.transform);
            }
            Assert.Equal(7, lHelper.transform.childCount);

            // One step forward shows the second child and hides all the others.
            lHelper.CycleNext();
            Assert.StartsWith("Magnet", lHelper.currentName);
            Assert.Equal(new[] { 1 }, Active(lHelper));
            lHelper.CyclePrevious();
            lHelper.CyclePrevious();
            Assert.StartsWith("Tutorial", lHelper.currentName);

            lHelper.searchName = "Coins";
            lHelper.CycleNameNext();
            Assert.StartsWith("CoinsThenBarrier", lHelper.currentName);
            Assert.Equal(1, lHelper.searchCount);
            // GetCurrent hands back the TrackLayer of the child being shown, here the first one.
            Assert.Same(lHelper.transform.GetChild(0).GetComponent<TrackLayer>(), lHelper.GetCurrent());

            lHelper.searchCategoryInclude = LayerCategory.TrackSpacer;
            lHelper.CycleCategoryPrevious();
            Assert.StartsWith("Gap", lHelper.currentName);
            // Searching backward by category shows the sixth child alone.
            Assert.Equal(new[] { 5 }, Active(lHelper));
        }

        // The range tester over the track that a run of the game scene laid, once the run is over: the pieces are joined by their
        // connection points; the builder takes the piece under the tester as its current one, with the ranges it is given.
        [Fact]
        public void TheRangeTesterOverTheScenesTrackFindsThePieceItStandsOnAmongPiecesJoinedEndToEnd()
        {
            StartGame();
            Send("MainMenuScreen", "Callback_StartGame");
            Step(30);
            Swipe(-1f);
            Assert.True(StepUntil(() => GameController.Instance.state == GameController.State.Result, 600));
            TrackBuilder lBuilder = GameController.Instance.endlessController.builder;
            TrackNode lFirst = lBuilder.activeTracks[0];
            TrackNode lSecond = lBuilder.activeTracks[1];
            TrackConnectionPoint lOutput = lFirst.trackInstance.outputConnections[0];
            Assert.Same(lSecond.trackInstance.inputConnections[0], lOutput.other);
            Vector3 lJoin = lSecond.trackInstance.transform.position;
            Assert.Equal(lJoin, lOutput.GetAlignSplineSpline().InterpolateFast(1f));
            Assert.Equal(3, lOutput.laneCount);

            TrackBuilderRangeTester lTester = new GameObject("RangeTester").AddComponent<TrackBuilderRangeTester>();
            lTester.target = lBuilder;
            lTester.objectRadius = 40f;
            lTester.assetRadius = 60f;
            // This spot is 20 units along z past the join and 1 unit to the side, so it lies on
            // the second piece rather than the first.
            lTester.transform.position = lJoin + new Vector3(1f, 0f, 20f);
            Step(1);
            Assert.Same(lSecond, lBuilder.current);
            // The builder's asset range ahead takes the tester's object radius (40), not its asset
            // radius (60).
            Assert.Equal(40f, lBuilder.assetRangeAhead);
            Assert.True(lBuilder.FindClosestNodeFast(lJoin.z + 10f, out TrackNode lNode, out float lTravel));
            Assert.Same(lSecond, lNode);
            // A point 10 units along z past the join gives a travel of 0.2 on the second piece,
            // checked to 3 decimals.
            Assert.Equal(0.2f, lTravel, 3);

            lOutput.Disconnect();
            // Disconnecting the output side also clears the matching input on the other piece.
            Assert.False(lSecond.trackInstance.inputConnections[0].HasConnection());
        }

        // The children of the helper that are shown.
        private static int[] Active(LayerDevelopmentHelper pHelper)
        {
            // This reads activeSelf, so the result does not depend on whether the helper's own
            // object is active.
            return Enumerable.Range(0, pHelper.transform.childCount).Where(i => pHelper.transform.GetChild(i).gameObject.activeSelf).ToArray();
        }
    }
}
