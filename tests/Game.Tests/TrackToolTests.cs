using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Job 34: the track building tools. The layer development helper shows one layer of its children at a time.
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

        private static GameObject Layer(LayerDevelopmentHelper pHelper, string pName, float pDifficulty)
        {
            GameObject lLayer = new GameObject(pName);
            lLayer.transform.SetParent(pHelper.transform);
            lLayer.AddComponent<TrackLayer>().difficultyRating = pDifficulty;
            return lLayer;
        }
    }
}
