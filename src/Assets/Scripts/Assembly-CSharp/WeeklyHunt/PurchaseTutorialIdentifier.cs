/*
 * Holds one public IdentifierName string that marks this object.
 */
using UnityEngine;

public class PurchaseTutorialIdentifier : MonoBehaviour
{
    public string IdentifierName;
}
