/*
 * Lists track prefab paths with instance counts; FindIndexOfTrack returns the index of the first
 * entry whose path equals the given one, or -1.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TrackPrefabInfo {
    [ResourceMan.ResManAsset("Prefabs/Track Prefabs/", ".prefab")]
    public string trackPrefabPath;
    public int instances;
}

[Serializable]
public class TrackSet : MonoBehaviour {
    public List<TrackPrefabInfo> entries;

    public int FindIndexOfTrack (string pTrackPath) {
        for (int i = 0; i < entries.Count; i++) {
            if (entries[i].trackPrefabPath == pTrackPath) {
                return i;
            }
        }
        return -1;
    }
}
