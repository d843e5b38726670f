/*
 * Swings the local rotation from its starting Euler angles, adding _axis times an angle that
 * _rotationCurve blends between _minAngle and _maxAngle over each _rotationTime loop.
 */
using UnityEngine;

public class GenericRotator : MonoBehaviour
{
    public Vector3 _axis;
    public float _minAngle;
    public float _maxAngle;
    public float _rotationTime;
    public AnimationCurve _rotationCurve;

    private float _angle;
    private float _timer;

    private Vector3 _rotationRoot;
    private float _preCalculatedAngle;
    private Vector3 _t_rotation;

    // Use this for initialization
    void Start()
    {
        _timer = 0;
        // The Euler root is read once. Offsets are added per component in degrees, and the result
        // is rebuilt with Quaternion.Euler every frame.
        _rotationRoot = transform.localRotation.eulerAngles;
        _t_rotation = _rotationRoot;
        _preCalculatedAngle = _maxAngle - _minAngle;
    }

    // Update is called once per frame
    void Update()
    {
        if ((_timer += Time.deltaTime) >= _rotationTime)
        {
            _timer -= _rotationTime;
        }

        float _normalizedAngle = _rotationCurve.Evaluate(_timer / _rotationTime);
        // Example: min 10, max 30 and a curve value of 0.25 give 15 degrees, multiplied by each
        // component of _axis.
        _angle = _minAngle + _preCalculatedAngle * _normalizedAngle;

        _t_rotation = _rotationRoot + _angle * _axis;

        transform.localRotation = Quaternion.Euler(_t_rotation);
    }
}
