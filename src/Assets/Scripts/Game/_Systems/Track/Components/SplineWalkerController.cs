/*
 * Moves a model and a physics body along a track spline at a signed speed until a set distance is
 * covered, then calls a callback. Initialise places both at a start distance and teleports the
 * body there. After that, Update advances the spline position by speed times frame time and poses
 * the model, and FixedUpdate moves the rigidbody to the pose for the distance already reached.
 * Each pose is the spline point and orientation plus fixed offsets and curve offsets sampled by
 * distance travelled. Gizmo drawing replays the path from the start point on copies of the state.
 */
using UnityEngine;
using FullInspector;
using System;

public class SplineWalkerController : MonoBehaviour
{
    /// <summary>
    /// CollisionTeleport takes precedence over CollisionMove when both bits are set.
    /// </summary>
    [Flags]
    public enum UpdateFlags: int
    {
        Model = 0,
        CollisionMove = 1 << 0,
        CollisionTeleport = 1 << 1
    }

    public const float maxOffsetX = 1.5f;
    public const float maxOffsetY = 15.0f;

    public TrackRefSpline spline;

    public Transform model; // Visual thing
    public Rigidbody collision; // Collision Box

    public float speed = 0.0f;

    public float maxDistance;

    public Vector2 offsetPos; // Offset the model in the model's local orientation
    public Vector3 offsetRot; // Modifies the model's rotation after all other calculations have been finished.

    //x offset curve
    [HideInInspector]
    public AnimationCurve xOffsetCurve;

    //y offset curve
    [HideInInspector]
    public AnimationCurve yOffsetCurve;

    /// <summary>
    /// Unsigned distance covered since Initialise; it is compared against maxDistance and is the
    /// input to the offset curves.
    /// </summary>
    protected float totalDistanceTravelled = 0.0f;

    /// <summary>
    /// Distance along the current spline; WalkSpline can hand back a different spline, so this only
    /// means something paired with spline.
    /// </summary>
    private float splineDistance = 0.0f;

    /// <summary>
    /// Invoked by UpdateSplineDistance on the step whose movement is clipped to reach maxDistance.
    /// </summary>
    public Action<SplineWalkerController> OnMaxDistanceReached;

    public bool useOffsetCurveRot = true;

    /// <summary>
    /// Fetches the baked, cached form of the spline through the spline's owner chain;
    /// UpdatePositions samples this rather than the spline itself.
    /// </summary>
    private ICurvyBaked GetCachedSpline( TrackRefSpline spline )
    {
        return spline.owner.owner.GetCachedSpline( spline );
    }

    void OnDrawGizmos()
    {
        DrawGizmos( false );
    }

    void OnDrawGizmosSelected()
    {
        DrawGizmos( true );
    }

    void DrawGizmos( bool selected )
    {
        // Don't bother.
        if ( maxDistance <= 0 )
        {
            return;
        }

        float drawSplineDistance = splineDistance;
        float drawTotalDistanceTravelled = totalDistanceTravelled;
        TrackRefSpline drawSpline = spline;

        if ( drawSpline )
        {
            // Walks back from the current point by the distance already travelled, against the
            // sign of speed, so the preview starts where the walk began.
            TrackSplineWalker.WalkSpline( drawSpline, drawSplineDistance, -Mathf.Abs( speed ) / speed * drawTotalDistanceTravelled, out drawSpline, out drawSplineDistance );
        }

        drawTotalDistanceTravelled = 0;

        const float stepsPerUnit = 10.0f;

        // Ten samples per unit of maxDistance: maxDistance 2 gives 20 steps, 21 sampled points and
        // 20 line segments.
        int steps = (int)(maxDistance * stepsPerUnit);

        Vector3 lastWorldPos = Vector3.zero; // We cache it so we don't have to query the spline a second time

        for ( int i = 0; i <= steps ; ++i )
        {
            // Get the offset x and y pos and get the rotation
            Vector2 xyOffsetPos;
            Quaternion rotOffset;
            TrackSplineWalker.GetCurvePosRot( xOffsetCurve, yOffsetCurve, drawTotalDistanceTravelled, maxDistance, speed > 0, out xyOffsetPos, out rotOffset );

            // Initialise base xy offset
            xyOffsetPos += this.offsetPos;

            // Initialise base rot offset
            Quaternion baseRotOffset = Quaternion.Euler( this.offsetRot );

            // If we should use the offset curve rot include it.
            if ( useOffsetCurveRot )
            {
                baseRotOffset = rotOffset * baseRotOffset;
            }

            // Figure out the current point.
            Vector3 currPointWorldPos;

            Quaternion currRot;
            if ( drawSpline )
            {
                // DistanceToTF turns a distance along the spline into the curve parameter that
                // InterpolateFast and GetOrientationFast take.
                float currSplineLength = drawSpline.DistanceToTF( drawSplineDistance );

                currPointWorldPos = drawSpline.InterpolateFast( currSplineLength );
                currRot = drawSpline.GetOrientationFast( currSplineLength );
            }
            else
            {
                currPointWorldPos = this.transform.TransformPoint( 0, 0, drawTotalDistanceTravelled ); // Simplification.
                currRot = Quaternion.identity;
            }

            currPointWorldPos += ( currRot * xyOffsetPos );

            Quaternion currWorldRot = currRot * baseRotOffset;

            // Draw it.
            if ( i > 0 )
            {
                Gizmos.DrawLine( lastWorldPos, currPointWorldPos );
            }

            float factor = Mathf.Abs( speed ) / speed * i / steps;

            if ( drawSpline != null )
            {
                TrackSplineWalker.WalkSpline( drawSpline, drawSplineDistance, factor, out drawSpline, out drawSplineDistance );
            }

            drawTotalDistanceTravelled += Mathf.Abs( factor );

            lastWorldPos = currPointWorldPos;
        }
    }

    /// <summary>
    /// Sets the spline, start distance and limit, then resets progress. It poses the model and body
    /// at the start point, setting the body's transform directly instead of moving it in the
    /// physics step.
    /// </summary>
    public virtual void Initialise( TrackRefSpline pSpline, float pSplineDistance, float pMaxDistance, Action<SplineWalkerController> pOnMaxDistanceReached )
    {
        //Set spline
        this.spline = pSpline;

        //Reset distance
        totalDistanceTravelled = 0.0f;
        splineDistance = pSplineDistance;
        maxDistance = pMaxDistance;
   
        //Init
        totalDistanceTravelled = 0.0f;

        OnMaxDistanceReached = pOnMaxDistanceReached;

        // Zero time moves nothing, and with pMaxDistance at or below zero this returns at once.
        UpdateSplineDistance( 0 );
        UpdatePositions( UpdateFlags.CollisionTeleport );
    }

    public virtual void Update()
    {
        if ( spline == null )
        {
            return;
        }

        // A negative limit becomes zero, which makes UpdateSplineDistance return straight away.
        if ( maxDistance < 0 )
        {
            maxDistance = 0;
        }

        UpdateSplineDistance( Time.deltaTime );
        UpdatePositions( UpdateFlags.Model );
    }

    public void FixedUpdate()
    {
        if ( spline == null )
        {
            return;
        }

        // Only the body moves here, to the pose for the distance Update last computed; the
        // distance advances once per rendered frame.
        UpdatePositions( UpdateFlags.CollisionMove );
    }

    void UpdatePositions( UpdateFlags flags )
    {
        Vector2 xyOffsetPos;
        Quaternion rotOffset;

        TrackSplineWalker.GetCurvePosRot( xOffsetCurve, yOffsetCurve, totalDistanceTravelled, maxDistance, speed > 0, out xyOffsetPos, out rotOffset );

        // With zero or negative speed the pose is turned 180 degrees about Y, applied after the
        // curve rotation and offsetRot.
        Quaternion rot180 = (speed > 0) ? Quaternion.identity : Quaternion.Euler( 0, 180, 0 );

        xyOffsetPos = xyOffsetPos + offsetPos;
        rotOffset = rotOffset * Quaternion.Euler( offsetRot ) * rot180;

        ICurvyBaked bakedSpline = GetCachedSpline( spline );
        float splineLength = bakedSpline.DistanceToTF( splineDistance );
        Quaternion orientationSpline = bakedSpline.GetOrientationFast( splineLength );
        Vector3 newPos = bakedSpline.Interpolate( splineLength ) + ( orientationSpline * xyOffsetPos );
        Quaternion newRot = orientationSpline * rotOffset;
        
        // Update the model
        if ( ( flags & UpdateFlags.Model ) == 0 )
        {
            model.position = newPos;
            model.rotation = newRot;
        }
    
        // Update the collision
        if ( ( flags & UpdateFlags.CollisionTeleport ) == UpdateFlags.CollisionTeleport )
        {
            Transform collisionTransform = collision.transform;
            collisionTransform.position = newPos;
            collisionTransform.rotation = newRot;
        }
        else if ( ( flags & UpdateFlags.CollisionMove ) == UpdateFlags.CollisionMove )
        {
            collision.MovePosition( newPos );
            collision.MoveRotation( newRot );
        }
    }

    /// <summary>
    /// Advances by speed times timeDelta and clips the last step so the total lands on maxDistance.
    /// Example: maxDistance 10, travelled 9.5, speed -2 and timeDelta 0.5 give -1, which is clipped
    /// to -0.5. The walker steps 0.5 backwards, the total reaches 10 and the callback fires.
    /// </summary>
    public void UpdateSplineDistance( float timeDelta )
    {
        // Finished
        if ( totalDistanceTravelled >= maxDistance )
        {
            return;
        }

        bool maxDistTravelled = false;

        float amountTravelled = timeDelta * speed;

        if ( totalDistanceTravelled + Mathf.Abs( amountTravelled ) >= maxDistance )
        {
            amountTravelled = Mathf.Sign( amountTravelled ) * ( maxDistance - totalDistanceTravelled );
            maxDistTravelled = true;
        }

        TrackSplineWalker.WalkSpline( spline, splineDistance, amountTravelled, out spline, out splineDistance );

        // Progress counts as a magnitude, so walking backwards still uses up maxDistance.
        totalDistanceTravelled += Mathf.Abs( amountTravelled );

        if ( maxDistTravelled && OnMaxDistanceReached != null )
        {
            OnMaxDistanceReached( this );
        }
    }
}
