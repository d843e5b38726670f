using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Job 34: the track building tools: the layer development helper, and the range tester over the host's scene 1's track.
    public class TrackToolTests : HostGame
    {
        [Fact]
        public void TheLayerHelperCyclesThroughItsLayersAndFindsTheNextByNameOrDifficulty()
        {
            LayerDevelopmentHelper lHelper = new GameObject("Layers").AddComponent<LayerDevelopmentHelper>();
            GameObject[] lLayers = { Layer(lHelper, "Coins Easy", 0.2f), Layer(lHelper, "Jumps", 0.5f), Layer(lHelper, "Coins Hard", 0.8f) };

            lHelper.CycleNext();
            Assert.Equal("Jumps", lHelper.currentName);
            Assert.Equal(new[] { false, true, false }, System.Array.ConvertAll(lLayers, pLayer => pLayer.activeSelf));

            lHelper.searchName = "Coins";
            lHelper.CycleNameNext();
            Assert.Equal("Coins Hard", lHelper.currentName);
            Assert.Equal(0.8f, lHelper.currentDifficulty);
            Assert.Equal(2, lHelper.searchCount);
            Assert.Same(lLayers[2].GetComponent<TrackLayer>(), lHelper.GetCurrent());

            lHelper.CycleNext();
            Assert.Equal("Coins Easy", lHelper.currentName);
            lHelper.searchDifficulty = 0.5f;
            lHelper.CylcleDifficultyPrevious();
            Assert.Equal("Jumps", lHelper.currentName);
            Assert.Equal(new[] { false, true, false }, System.Array.ConvertAll(lLayers, pLayer => pLayer.activeSelf));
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
            lTester.transform.position = lJoin + new Vector3(1f, 0f, 20f);
            Step(1);
            Assert.Same(lSecond, lBuilder.current);
            Assert.Equal(40f, lBuilder.assetRangeAhead);
            Assert.True(lBuilder.FindClosestNodeFast(lJoin.z + 10f, out TrackNode lNode, out float lTravel));
            Assert.Same(lSecond, lNode);
            Assert.Equal(0.2f, lTravel, 3);

            lOutput.Disconnect();
            Assert.False(lSecond.trackInstance.inputConnections[0].HasConnection());
        }

        private static GameObject Layer(LayerDevelopmentHelper pHelper, string pName, float pDifficulty)
        {
            GameObject lLayer = new GameObject(pName);
            lLayer.transform.SetParent(pHelper.transform);
            lLayer.AddComponent<TrackLayer>().difficultyRating = pDifficulty;
            return lLayer;
        }
    }
}
