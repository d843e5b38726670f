/*
 * Moves the object back and forth along _axis from its starting local position. _movementCurve
 * maps the looping fraction of _movementTime to a blend between _lowerDistance and _upperDistance.
 */
using UnityEngine;

public class GenericMover : MonoBehaviour
{
    public Vector3 _axis;
    public float _lowerDistance;
    public float _upperDistance;
    public float _movementTime;
    public AnimationCurve _movementCurve;

    private float _angle;
    private float _timer;

    private Vector3 _positionRoot;
    private float _preCalculatedDistance;
    private Vector3 _t_position;

    // Use this for initialization
    void Start()
    {
        _timer = 0;
        _positionRoot = transform.localPosition;
        _t_position = _positionRoot;
        _preCalculatedDistance = _upperDistance - _lowerDistance;
    }

    // Update is called once per frame
    void Update()
    {
        if ((_timer += Time.deltaTime) >= _movementTime)
        {
            // Subtracting one period instead of zeroing keeps the leftover time, so the phase does
            // not drift.
            _timer -= _movementTime;
        }

        float _normalizedAngle = _movementCurve.Evaluate(_timer / _movementTime);
        // Example: lower -1, upper 2 and a curve value of 0.5 give -1 + 3 × 0.5 = 0.5. _axis is
        // not normalized, so its length scales the offset.
        _angle = _lowerDistance + _preCalculatedDistance * _normalizedAngle;

        _t_position = _positionRoot + _angle * _axis;

        transform.localPosition = _t_position;
    }
}
