/*
 * Waits _flickerDelayTime seconds, then toggles _target's active state _flickerToggleCount times,
 * _flickerToggleTime apart, and repeats this cycle for as long as the component runs. Each toggle
 * inverts the current state, so an odd count leaves the target in the opposite state when the next
 * cycle begins.
 */
using UnityEngine;

public class GenericFlicker : MonoBehaviour
{
    private enum STATE
    {
        DELAY,
        FLICKER
    }

    public float _flickerDelayTime;
    public float _flickerToggleTime;
    public int _flickerToggleCount;

    public GameObject _target;

    private float _timer;
    private int _flickerCounter;

    private STATE _state;

    // Use this for initialization
    void Start()
    {
        _state = STATE.DELAY;
        _timer = 0.0f;
    }

    // Update is called once per frame
    void Update()
    {
        _timer += Time.deltaTime;

        switch (_state)
        {
            case STATE.DELAY:
                {
                    if (_timer >= _flickerDelayTime)
                    {
                        _state = STATE.FLICKER;
                        _flickerCounter = 0;
                        // Setting the timer to the toggle time makes the first toggle fire on the
                        // next frame in which time advances.
                        _timer = _flickerToggleTime;
                    }
                }
                break;
            case STATE.FLICKER:
                {
                    if (_timer > _flickerToggleTime)
                    {
                        // Uses activeInHierarchy, so a target under an inactive parent reads as
                        // inactive and gets activated.
                        _target.SetActive(!_target.activeInHierarchy);

                        ++_flickerCounter;
                        // Example: count 4 with toggle time 0.1 gives four toggles about 0.1s
                        // apart, then the delay starts again.
                        if (_flickerCounter >= _flickerToggleCount)
                        {
                            _state = STATE.DELAY;
                            _flickerCounter = 0;
                            _timer = 0.0f;
                        }
                        else
                        {
                            _timer = 0.0f;
                        }
                    }
                }
                break;
        }
    }
}
