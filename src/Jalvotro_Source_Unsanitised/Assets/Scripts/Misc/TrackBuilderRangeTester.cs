/*
 * Uses Update, which ExecuteInEditMode also runs in the editor, to push its two radii into the
 * target TrackBuilder's asset and object ranges. It then makes the track node nearest this object
 * current and updates that node's layers from the travel distance along it. Gizmos mark the
 * object, a ray to the nearest spline point, and wire spheres for both radii around that point.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TrackBuilderRangeTester : MonoBehaviour 
{
    public TrackBuilder     target;
    public float objectRadius;
    public float assetRadius;

    void Start()
    {
    }

    void Update()
    {
        if (target)
        {
            // Asset range is clamped to 0..objectRadius, so assetRadius 50 with objectRadius 30
            // gives 30 and the asset range never exceeds the object range.
            target.assetRangeBehind = Mathf.Clamp(assetRadius, 0, objectRadius);
            target.assetRangeAhead = Mathf.Clamp(assetRadius, 0, objectRadius);

            target.objectRangeAhead = objectRadius;
            target.objectRangeBehind = objectRadius;

            ClosestSplineResult closestTrackInfo;
            target.SetCurrentNode(target.FindClosestNode(transform.position, out closestTrackInfo), int.MaxValue);
            if (target.current != null)
            {
                // The spline and tf come from the FindClosestNode call above and give a point that
                // is turned into travel distance within the current node.
                ICurvyBaked bakedSpline = target.current.trackInstance.GetCachedSpline((CurvySpline)closestTrackInfo.spline);
                float travelAmount = target.current.GetApproximateTravelInTrack(bakedSpline.Interpolate(closestTrackInfo.tf));
                target.UpdateFromCurrentNode(travelAmount, TrackNode.LayerMgrFlags.All);
            }
        }
    }

    void OnDrawGizmos()
    {
        DoGizmos(false);
    }
    void OnDrawGizmosSelected()
    {
        DoGizmos(true);
    }

    void DoGizmos(bool selected)
    {
        Gizmos.matrix = Matrix4x4.identity;
        Gizmos.color = Color.yellow;

        Gizmos.DrawSphere(transform.position, 2);

        
        // Both wire spheres are centred on the nearest spline point when one is found, otherwise
        // on this object.
        Vector3 closestSplinePosition = transform.position;
        if (target != null)
        {
            ClosestSplineResult closestTrackInfo;
            target.FindClosestNode(transform.position, out closestTrackInfo);
            if (closestTrackInfo.HasResult())
            {
                closestSplinePosition = closestTrackInfo.spline.InterpolateFast(closestTrackInfo.tf);
                
                Gizmos.color = Color.yellow;
                Gizmos.DrawRay(transform.position, closestSplinePosition - transform.position);
            }
        }

        
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(closestSplinePosition, objectRadius);

        

        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(closestSplinePosition, assetRadius);


        

        Gizmos.matrix = Matrix4x4.identity;
        

    }
}
