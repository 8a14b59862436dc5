using UnityEngine;

/// <summary>
/// The flag shown where troops are sent.
/// </summary>
public class JETDRallyPointFlag : MonoBehaviour
{
    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
