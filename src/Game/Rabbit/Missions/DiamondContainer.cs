// The end-of-run gem counter that the mission gems fly to.
using UnityEngine;

public class DiamondContainer : MonoBehaviour
{
}
