/*
 * Lists bone names as strings, assigned in the Inspector.
 */
using UnityEngine;

public class OutfitItem : MonoBehaviour
{
    public string[] bones;
}
