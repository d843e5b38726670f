// Stand-in for NGUI's PropertyBinding (outside code, not served): copies the property it reads to its target each frame.
using UnityEngine;

public class PropertyBinding : MonoBehaviour
{
    public PropertyReference source;
    public PropertyReference target;

    private void Update()
    {
        if (source != null && target != null && source.isValid && target.isValid)
        {
            target.Set(source.Get());
        }
    }
}
