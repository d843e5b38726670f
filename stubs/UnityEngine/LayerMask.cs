// Stand-in for UnityEngine.LayerMask (Unity engine): the layers by name: the engine's own and the project's (as the
// game's GameController.GameLayers lists them).
using System;

namespace UnityEngine
{
    public struct LayerMask
    {
        // Index is the layer; empty names are unused layers.
        private static readonly string[] s_Names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "LaneWalkerObstacle", "Tap", "Track", "Obstacle", "Collectable", "Frontend", "Triggers", "KartRangeActivator",
            "KartRangeActivated", "RespawnZones", "DecorationOcclusion", "Cutscene", "Miderel", "MiderelCollect", "", "ShadowCast",
            "ShadowReceive", "Wingsuit", "UIFore", "CharacterDefault", "", "", "Avatar", ""
        };

        public static int NameToLayer(string layerName)
        {
            return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(s_Names, layerName);
        }
    }
}
