using UnityEngine;

/// <summary>
/// The level's grid drawing, shown while building.
/// </summary>
public class JEBuilderLevelGridObject : MonoBehaviour
{
    public void SetActive()
    {
        gameObject.SetActive(true);
    }

    public void SetDeactive()
    {
        gameObject.SetActive(false);
    }
}
