using System.Collections.Generic;
using System.Reflection;
using ResourceMan;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Job 2: the endless track. The controller queues a zone's sections ahead from the layer matrices that the builder loaded.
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
            return lLayer;
        }

        // A loaded layer matrix: each layer cached against the track.
        private static TrackLayerMatrix Matrix(string pName, StaticTrack pTrack, params TrackLayer[] pLayers)
        {
            TrackLayerMatrix lMatrix = new GameObject(pName).AddComponent<TrackLayerMatrix>();
            lMatrix.layerMetas = new List<TrackLayerMeta>();
            foreach (TrackLayer lLayer in pLayers)
            {
                TrackLayerMeta lMeta = new TrackLayerMeta();
                lMeta.Initialise(lLayer.name, lLayer, DecorationLevel.Fantastic, new System.Random(1));
                lMeta.AddTrack("Prefabs/Track Prefabs/" + pTrack.name + ".prefab", pTrack, pTrack);
                lMatrix.layerMetas.Add(lMeta);
            }
            return lMatrix;
        }
    }
}
