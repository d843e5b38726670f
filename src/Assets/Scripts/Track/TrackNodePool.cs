using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TrackNodePool : MonoBehaviour {
    public TrackBuilder parentBuilder;
    public TrackPrefabInfo trackPrefabInfo;
    public TrackBase trackPrefab;

    /// <summary>
    /// List of available track instances
    /// </summary>
    public List<TrackNode> available;

    public float approxTrackLength;
    public int playCount;

    #region Initialise

    /// <summary>
    /// Call first to set up parent references and create containers
    /// </summary>
    /// <param name="pParentBuilder"></param>
    public void Initialise (TrackBuilder pParentBuilder, TrackPrefabInfo pTrackPrefabInfo) {
        parentBuilder = pParentBuilder;
        trackPrefabInfo = pTrackPrefabInfo;
        // The list starts empty with Capacity set to instances. WarmPools builds until Count
        // reaches that Capacity.
        available = new List<TrackNode>(trackPrefabInfo.instances);
    }

    /// <summary>
    /// Generates track prefab instances
    /// </summary>
    /// <returns></returns>
    public IEnumerator WarmPools (YieldTimer timer, System.Action<float> OnProgressReport = null) {
        // If the prefab is missing, the error is logged and warming stops with no instances added.
        trackPrefab = ResourceMan.ResMan.Instance.LoadObjectWithTheme<TrackBase>("Core", trackPrefabInfo.trackPrefabPath);
        if (trackPrefab == null) {
            Debug.LogError(string.Format("Cannot find track prefab at: {0}", trackPrefabInfo.trackPrefabPath), gameObject);
            yield break;
        }

        int start = available.Count;
        int built = 0;
        while (available.Count < available.Capacity) {
            TrackNode node = BuildTrackInstance(trackPrefab, trackPrefabInfo, available.Count + 1);
            node.name = trackPrefab.name + " " + (available.Count + 1);
            node.parentPool = this;

            available.Add(node);
            // This holds the length of the most recently built instance.
            approxTrackLength = node.GetApproxLength();
            node.transform.parent = transform;
            if (OnProgressReport != null) {
                // Progress is reported before built increments. With 4 instances from empty, it
                // reports 0, 0.25, 0.5 and 0.75.
                OnProgressReport((float)built/(available.Capacity - start));
            }

            // Yields when the timer asks, which spreads instantiation across frames.
            if (timer.ShouldYield()) {
                yield return new WaitForSeconds(0f);
                timer.ResumedFromYield();
            }
            ++built;
        }
    }

    private TrackNode BuildTrackInstance(TrackBase pTrackPrefab, TrackPrefabInfo pInfo, int pInstanceNumber) {
        TrackNode node = new GameObject().AddComponent<TrackNode>();
        node.transform.position = Vector3.zero;

        TrackBase track = Instantiate(pTrackPrefab.gameObject).GetComponent<TrackBase>();
        track.name = pTrackPrefab.name + " " + pInstanceNumber;

        node.Initialise(parentBuilder, this, track);

        return node;
    }

    #endregion

    public int count {
        get {
            return available.Count;
        }
    }

    /// <summary>
    /// Take a track instance from the pool. Ensure that there are available instances or this'll throw
    /// </summary>
    /// <returns></returns>
    public TrackNode TakeFromPool() {
        // Last in, first out. Calling this on an empty list throws ArgumentOutOfRangeException.
        TrackNode track = available[available.Count - 1];
        available.RemoveAt(available.Count - 1);
        track.OnTrackTakenFromPool();
        return track;
    }

    /// <summary>
    /// Look at the top track from the available pool.
    /// </summary>
    /// <returns></returns>
    public TrackNode Peek() {
        return available[available.Count - 1];
    }

    /// <summary>
    /// Return a track instance to pool.
    /// </summary>
    /// <param name="pNode"></param>
    public void ReturnToPool(TrackNode pNode) {
        pNode.OnTrackReturnToToPool();
        // Deactivates the node and reparents it under the pool before making it available again.
        pNode.gameObject.SetActive(false);
        pNode.transform.parent = transform;
        available.Add(pNode);
    }
}
