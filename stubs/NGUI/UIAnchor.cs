// Stand-in for NGUI's UIAnchor: marks the object that UI pieces are anchored under; nothing is laid out.
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
}
