// Stand-in for NGUI's PropertyBinding (outside code, not served): holds the property it reads.
using UnityEngine;

public class PropertyBinding : MonoBehaviour
{
    public PropertyReference source;
}
