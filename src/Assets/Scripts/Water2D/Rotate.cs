/*
 * Spins the transform every frame at rotateSpeed Euler degrees per second per axis.
 */
using UnityEngine;

public class Rotate : MonoBehaviour {
    public Vector3 rotateSpeed;
    void Update () {
        transform.Rotate( rotateSpeed*Time.deltaTime);
    }
}
