/*
 * Holds a list of track section settings and a repeat count.
 */
using UnityEngine;

public class TrackSectionListData : MonoBehaviour {

    public TrackSectionData[] sections;

    public int repeatListCount = 0;
}
