using System.Linq;
using UnityEngine;

/*
    Cached data for track layers so that it does not need to be repeatedly calculated.
*/
public class TrackLayerCache
{
    // Source layer that data was generated from.
    public string       sourceLayerPath;
    public TrackLayer   sourceLayer;

    // Track that took part in the mixing.
    public string           trackPrefabPath;
    public TrackBase        trackPrefab;
    public TrackBase        trackInstance;
    
    public float            trackLength;
        
    public int              iterations; // Number of times the spline needs to be tiled to fill the track.
    public float            scale; // Scale value of spline to be applied

    public TrackLayerCache(string pLayerPath, TrackLayer pLayerPrefab, string pTrackPath, TrackBase pTrackPrefab, TrackBase pTrackInstance)
    {
        // Dynamic tracks take their length from the path, and the layer's fill mode sets the
        // tiling and scale. Other tracks use the depth of their local bounds, with one iteration
        // and scale 1.
        if (pTrackInstance is DynamicTrack)
        {
            trackLength = (pTrackInstance as DynamicTrack).dynamicPath.Length;

            // Determine number of iterations
            DeformToSpline.CalculateScaleAndIterations(pLayerPrefab.dynamicFillMode, trackLength, pLayerPrefab.dynamicLength, out scale, out iterations);
        }
        else
        {
            trackLength = pTrackInstance.localBounds.size.z;
            iterations = 1;
            scale = 1.0f;
        }

        trackInstance = pTrackInstance;
        sourceLayerPath = pLayerPath;
        sourceLayer = pLayerPrefab;
        trackPrefabPath = pTrackPath;
        trackPrefab = pTrackPrefab;
    }

    class Bucket
    {
        Vector3                 trackPos;
        TrackObjectData[]       datas;

        public Bucket()
        {
        }
    }
}
