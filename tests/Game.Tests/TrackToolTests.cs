using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Job 34: the track building tools: the layer development helper, track pieces made from a reference, the range tester.
    public class TrackToolTests : Player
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

        [Fact]
        public void PiecesAuthoredFromAReferenceJoinEndToEndAndTheRangeTesterFindsThePieceItStandsOn()
        {
            StaticTrackRef lStraight = Straight(50f);
            TrackBuilder lBuilder = new GameObject("Builder").AddComponent<TrackBuilder>();
            TrackNode lFirst = Node(lBuilder, lStraight);
            TrackNode lSecond = Node(lBuilder, lStraight);
            lFirst.ConnectChild(lSecond);

            // The second piece starts where the first one's output is, and the two connection points know each other.
            TrackConnectionPoint lOutput = lFirst.trackInstance.outputConnections[0];
            Assert.Same(lSecond.trackInstance.inputConnections[0], lOutput.other);
            Assert.Equal(new Vector3(0f, 0f, 50f), lSecond.trackInstance.transform.position);
            Assert.Equal(new Vector3(0f, 0f, 50f), lSecond.trackInstance.inputConnections[0].GetAlignSplineSpline().InterpolateFast(0f));
            Assert.Equal(3, lOutput.laneCount);
            Assert.Equal(new Vector3(2f, 0f, 100f), lSecond.trackInstance.outputConnections[0].GetLaneSpline(2).InterpolateFast(1f));

            TrackBuilderRangeTester lTester = new GameObject("RangeTester").AddComponent<TrackBuilderRangeTester>();
            lTester.target = lBuilder;
            lTester.objectRadius = 40f;
            lTester.assetRadius = 60f;
            lTester.transform.position = new Vector3(1f, 0f, 70f);
            PlayerLoop.Step(0.1f);
            Assert.Same(lSecond, lBuilder.current);
            Assert.Equal(40f, lBuilder.assetRangeAhead);
            Assert.True(lBuilder.FindClosestNodeFast(60f, out TrackNode lNode, out float lTravel));
            Assert.Same(lSecond, lNode);
            Assert.Equal(0.2f, lTravel, 3);

            lOutput.Disconnect();
            Assert.False(lSecond.trackInstance.inputConnections[0].HasConnection());
        }

        // A straight reference piece as the track tools make it: one input and one output, an alignment spline and three lanes.
        internal static StaticTrackRef Straight(float pLength)
        {
            StaticTrackRef lReference = TrackRefBase.Create<StaticTrackRef>("Straight");
            TrackRefSpline lAlignment = Spline("Alignment", lReference.alignmentSplineGroup, 0f, pLength);
            lReference.inputs[0].alignmentSplineCP = lAlignment.ControlPoints[0];
            lReference.outputs[0].alignmentSplineCP = lAlignment.ControlPoints[lAlignment.ControlPointCount - 1];
            for (int i = 0; i < 3; i++)
            {
                TrackRefSpline lLane = Spline("Lane" + i, lReference.laneSplineGroup, i * 2f - 2f, pLength);
                lReference.inputs[0].laneCPs.Add(lLane.ControlPoints[0]);
                lReference.outputs[0].laneCPs.Add(lLane.ControlPoints[lLane.ControlPointCount - 1]);
            }
            return lReference;
        }

        private static TrackRefSpline Spline(string pName, Transform pGroup, float pX, float pLength)
        {
            TrackRefSpline lSpline = TrackRefSpline.Create();
            lSpline.name = pName;
            lSpline.Add(new Vector3(pX, 0f, 0f), new Vector3(pX, 0f, pLength / 2f), new Vector3(pX, 0f, pLength));
            lSpline.transform.SetParent(pGroup);
            return lSpline;
        }

        // A piece made from the reference and put on a node of the builder, as its track pools do.
        internal static TrackNode Node(TrackBuilder pBuilder, StaticTrackRef pReference)
        {
            TrackNode lNode = new GameObject("Node").AddComponent<TrackNode>();
            TrackNodePool lPool = new GameObject("Pool").AddComponent<TrackNodePool>();
            lPool.Initialise(pBuilder, new TrackPrefabInfo { trackPrefabPath = "Prefabs/Track Prefabs/Straight.prefab", instances = 1 });
            lNode.Initialise(pBuilder, lPool, pReference.CreateTrackPiece());
            lNode.parentPool = lPool;
            pBuilder.activeTracks.Add(lNode);
            return lNode;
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
