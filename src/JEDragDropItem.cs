using UnityEngine;

/// <summary>
/// An item that can be dragged between containers. Drop puts it into a container: it becomes the
/// container's child, at the container's place when resetPosition is set.
/// </summary>
public class JEDragDropItem : MonoBehaviour
{
    public void Drop(bool resetPosition, DragDropContainer container)
    {
        if (container == null)
            return;
        transform.parent = container.transform;
        if (resetPosition)
            transform.localPosition = Vector3.zero;
        gameObject.SetActive(true);
    }
}
