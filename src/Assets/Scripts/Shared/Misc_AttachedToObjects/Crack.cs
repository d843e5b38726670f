/*
 * Each time it is enabled, the object gets a random size 1.5 to 3 times normal, a 180 degree turn
 * on Y and a random roll.
 */
using System;
using UnityEngine;

public class Crack : MonoBehaviour
{
    private Transform m_Transform;

    private void Awake()
    {
        m_Transform = transform;
    }

    private void OnEnable()
    {
        m_Transform.localScale = Vector3.one * UnityEngine.Random.Range(1.5f, 3.0f);
        m_Transform.localRotation = Quaternion.Euler(0.0f, 180.0f, UnityEngine.Random.Range(0.0f, 360.0f));
    }
}
