// Stand-in for NGUI's example DragDropContainer: marks an object that dragged items drop into;
// itemsActualOwner names the container that owns the items.
using UnityEngine;

public class DragDropContainer : MonoBehaviour
{
    public DragDropContainer itemsActualOwner;
}
