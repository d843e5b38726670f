/*
 * Plays the "Base Stack" clip on every Animation under this object while a collider is inside its
 * trigger, and stops them all when any collider leaves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Obsolete("Can we delete this?")]
public class ScatterCrusher : MonoBehaviour
{
    private Animation[] animObj;

    void Awake()
    {
        // Passing true also collects Animation components on inactive children.
        animObj = gameObject.GetComponentsInChildren<Animation>(true);

    }

    private void OnTriggerEnter(Collider other)
    {
        for (int i=0; i<animObj.Length; i++)
        {
            animObj[i].Play("Base Stack");
            // Sample applies the clip's current pose right away instead of waiting for the next
            // animation update.
            animObj[i].Sample();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        for (int i = 0; i < animObj.Length; i++)
        {
            animObj[i].Stop();
        }
    }
}
