/*
 * Serializable settings for one track section: a name, an ignore flag, a repeat count, lane item
 * layer paths, category flags to require or exclude, and a theme.
 */
using System;
using UnityEngine;

[Serializable]
public class TrackSectionData {
    [Serializable]
    public class Criteria {
        [EnumFlags(typeof(TrackCategory))]
        public TrackCategory trackCatsRequire;
        [EnumFlags(typeof(TrackCategory))]
        public TrackCategory trackCatsExclude;
    }

    public string name;
    public bool ignore;
    public int repeatLaneItems;

    [ResourceMan.ResManAsset("Prefabs/Track Layers/LaneItems/", ".prefab")]
    public string[] laneItems;
    public Criteria laneItemCriteria;

    public ThemeEnum laneItemTheme = ThemeEnum.None;
}
