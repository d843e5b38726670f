/*
 * Turns off GameController's back button while this object is enabled, and back on once it is
 * disabled.
 */
using UnityEngine;

public class PurchaseTutorialBackBlocker : MonoBehaviour
{
    void OnEnable()
    {
        SingletonMonoBehaviour<GameController>.Instance.BackButtonEnabled = false;
    }

    void OnDisable()
    {
        SingletonMonoBehaviour<GameController>.Instance.BackButtonEnabled = true;
    }
}
