using System.Collections.Generic;
using System.Reflection;
using ResourceMan;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Job 2: the endless track. The controller queues a zone's sections from the layer matrices that the builder loaded and lays
    // them as track pieces ahead of the troll.
    public class EndlessTrackTests : Player
    {
        private static readonly Context s_Day = new Context { themes = new[] { "Core", "VegasDay" } };

        [Fact]
        public void AZoneIsQueuedAsLaneItemSectionsBetweenSpacersWithTheSetPieceInTheMiddle()
        {
            TrackBuilder lBuilder = new GameObject("Builder").AddComponent<TrackBuilder>();
            StaticTrack lTrack = Track("Straight", TrackCategory.Random, 50f);
            lBuilder.laneItemMatrix = Matrix("LaneItems", lTrack,
                Layer("LaneItems/Coins", LayerCategory.None), Layer("LaneItems/Jumps", LayerCategory.None), Layer("LaneItems/Ducks", LayerCategory.None),
                Layer("LaneItems/CrocoBoss", LayerCategory.SetPiece), Layer("LaneItems/Gap", LayerCategory.TrackSpacer),
                Layer("LaneItems/Tutorial", LayerCategory.Tutorial));
            lBuilder.boostLayerMatrix = Matrix("Boosts", lTrack);
            lBuilder.themedLayerMatrices[s_Day] = new TrackBuilder.ThemedLayerMatrices { theme = s_Day, baseMesh = Matrix("BaseMeshes", lTrack, Layer("BaseMeshes/Road", LayerCategory.None)), decorations = Matrix("Decorations", lTrack) };
            EndlessTrackController lEndless = new GameObject("EndlessTrackController").AddComponent<EndlessTrackController>();
            lEndless.builder = lBuilder;
            lEndless.ignoreRepeatingZoneLayers = true;
            lEndless.SetQueueThemeContext(s_Day);

            int lAdded = 0;
            float lLength = lEndless.EnqueueZoneTracks(ref lAdded, new ZoneDimensions { approxZoneLength = 200f });

            // The set piece, three lane-item sections for the rest of the zone, and a spacer after each of the four.
            Assert.Equal(8, lAdded);
            Assert.Equal(8, lEndless.trackQueueCount);
            Assert.Equal(400f, lLength);
            Assert.Equal(lLength, lEndless.FindLengthInQueue());
            List<string> lLaneItems = new List<string>();
            for (int i = 0; i < lEndless.trackQueueCount; i++)
            {
                TrackQueueItem lItem = lEndless.GetTrackQueueItem(i);
                lLaneItems.Add(lItem.laneitem);
                Assert.Equal("Prefabs/Track Prefabs/Straight.prefab", lItem.trackPrefabPath);
                Assert.Equal("BaseMeshes/Road", lItem.baseMesh);
                Assert.Same(s_Day, lItem.themeContext);
            }
            Assert.Equal("LaneItems/CrocoBoss", lLaneItems[3]);
            Assert.Equal(4, lLaneItems.FindAll(pLayer => pLayer == "LaneItems/Gap").Count);
            List<string> lSections = lLaneItems.FindAll(pLayer => pLayer != "LaneItems/Gap" && pLayer != "LaneItems/CrocoBoss");
            lSections.Sort();
            Assert.Equal(new[] { "LaneItems/Coins", "LaneItems/Ducks", "LaneItems/Jumps" }, lSections);
        }

        [Fact]
        public void TracksAreLaidAheadOfTheTrollAndCulledBehindHimAsHeMoves()
        {
            const string kPath = "Prefabs/Track Prefabs/Straight.prefab";
            StaticTrackRef lStraight = TrackToolTests.Straight(50f);
            TrackBuilder lBuilder = new GameObject("Builder").AddComponent<TrackBuilder>();
            lBuilder.data = new GameObject("Data").AddComponent<TrackBuilderData>();
            lBuilder.data.trackNodesAhead = 3;
            lBuilder.data.trackSet = lBuilder.data.gameObject.AddComponent<TrackSet>();
            // The track pool, warmed with pieces as loading the track prefab would.
            TrackNodePool lPool = TrackToolTests.Node(lBuilder, lStraight).parentPool;
            lBuilder.activeTracks.Clear();
            for (int i = 0; i < 8; i++)
            {
                TrackNode lNode = TrackToolTests.Node(lBuilder, lStraight);
                lBuilder.activeTracks.Remove(lNode);
                lNode.parentPool = lPool;
                lNode.gameObject.SetActive(false);
                lPool.available.Add(lNode);
            }
            lPool.approxTrackLength = 50f;
            lBuilder.trackPools.Add(lPool);
            StaticTrack lTrack = (StaticTrack)lPool.available[0].trackInstance;
            lTrack.categories = TrackCategory.Start | TrackCategory.Random;
            Run(lBuilder.BuildTrackPools(YieldTimer.NeverYield));
            TrackLayer lCoins = Layer("LaneItems/Coins", LayerCategory.None);
            lBuilder.laneItemMatrix = Matrix("LaneItems", lTrack, kPath, lCoins, Layer("LaneItems/Gap", LayerCategory.TrackSpacer));
            lBuilder.boostLayerMatrix = Matrix("Boosts", lTrack, kPath);
            lBuilder.themedLayerMatrices[s_Day] = new TrackBuilder.ThemedLayerMatrices { theme = s_Day, baseMesh = Matrix("BaseMeshes", lTrack, kPath, Layer("BaseMeshes/Road", LayerCategory.None)), decorations = Matrix("Decorations", lTrack, kPath) };
            Run(lBuilder.UpdatePoolsForThemes(new[] { s_Day }, YieldTimer.NeverYield));
            GameObject lTroll = new GameObject("Miderel");
            MiderelController lMiderel = lTroll.AddComponent<MiderelController>();
            lMiderel.enabled = false;
            EndlessTrackController lEndless = new GameObject("EndlessTrackController").AddComponent<EndlessTrackController>();
            lEndless.builder = lBuilder;
            lEndless.builderData = lBuilder.data;
            lEndless.zoneDimensions.Add(new ZoneDimensions { approxZoneLength = 200f });
            lEndless.ignoreRepeatingZoneLayers = true;

            // The game's start: the start track, then the zone's tracks until three are ahead.
            int lAdded = 0;
            lEndless.Reset();
            lEndless.SetQueueThemeContext(s_Day);
            lEndless.EnqueueStartTrack(ref lAdded, 10000f);
            lEndless.UpdateLayersAhead(ref lAdded);
            Assert.Equal(4, lBuilder.activeTracks.Count);
            Assert.Same(lBuilder.activeTracks[0], lEndless.currentNode);
            Assert.Equal(4, lBuilder.FindLayersAhead());
            Assert.Equal(new Vector3(0f, 0f, 150f), lBuilder.activeTracks[3].trackInstance.transform.position);
            // After the start track, the zone's sections each followed by a spacer.
            Assert.Same(lCoins, lBuilder.activeTracks[1].GetLayerMgr(TrackNode.LayerMgrId.LaneItem).layerMeta.layerPrefab);
            Assert.Equal("LaneItems/Gap", lBuilder.activeTracks[2].GetLayerMgr(TrackNode.LayerMgrId.LaneItem).layerMeta.layerPath);

            // The troll runs 120 metres: the piece under him is current, three are ahead and one is kept behind.
            typeof(MiderelController).GetField("m_InterpolatedLanePosition", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(lMiderel, new Vector3(0f, 0f, 120f));
            PlayerLoop.Step(0.1f);
            Assert.Equal(new Vector3(0f, 0f, 100f), lEndless.currentNode.trackInstance.transform.position);
            Assert.Equal(4, lBuilder.FindLayersAhead());
            Assert.Equal(5, lBuilder.activeTracks.Count);
            Assert.Equal(new Vector3(0f, 0f, 50f), lEndless.currentNode.parentNode.trackInstance.transform.position);
            Assert.Null(lEndless.currentNode.parentNode.parentNode);
            Assert.Equal(3, lPool.count);
        }

        // Runs a loading job to its end within the frame.
        private static void Run(System.Collections.IEnumerator pJob)
        {
            while (pJob.MoveNext())
            {
            }
        }

        // A track prefab as the track set names it, of the given length.
        private static StaticTrack Track(string pName, TrackCategory pCategories, float pLength)
        {
            StaticTrack lTrack = new GameObject(pName).AddComponent<StaticTrack>();
            lTrack.categories = pCategories;
            typeof(TrackBase).GetField("_localBounds", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(lTrack, new Bounds(Vector3.zero, new Vector3(10f, 1f, pLength)));
            return lTrack;
        }

        private static TrackLayer Layer(string pPath, LayerCategory pCategories)
        {
            TrackLayer lLayer = new GameObject(pPath).AddComponent<TrackLayer>();
            lLayer.categoryFlags = pCategories;
            lLayer.AddConfiguration("Normal");
            return lLayer;
        }

        // A loaded layer matrix: each layer cached against the track.
        private static TrackLayerMatrix Matrix(string pName, StaticTrack pTrack, params TrackLayer[] pLayers)
        {
            return Matrix(pName, pTrack, "Prefabs/Track Prefabs/" + pTrack.name + ".prefab", pLayers);
        }

        private static TrackLayerMatrix Matrix(string pName, StaticTrack pTrack, string pPath, params TrackLayer[] pLayers)
        {
            TrackLayerMatrix lMatrix = new GameObject(pName).AddComponent<TrackLayerMatrix>();
            lMatrix.layerMetas = new List<TrackLayerMeta>();
            foreach (TrackLayer lLayer in pLayers)
            {
                TrackLayerMeta lMeta = new TrackLayerMeta();
                lMeta.Initialise(lLayer.name, lLayer, DecorationLevel.Fantastic, new System.Random(1));
                lMeta.AddTrack(pPath, pTrack, pTrack);
                lMatrix.layerMetas.Add(lMeta);
            }
            typeof(TrackLayerMatrix).GetMethod("GenerateDictionaries", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(lMatrix, null);
            return lMatrix;
        }
    }
}
