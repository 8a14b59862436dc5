using UnityEngine;

/// <summary>
/// The power charge on the scope: its levels switch on as the value rises past them; at full it
/// fires onFull, once per charge.
/// </summary>
public class SniperPowerUpScope : MonoBehaviour
{
    public GameObject[] levels = new GameObject[0];
    public OnTriggerInteraction onFull;
    bool full;

    /// <summary>Shows the levels up to the value, from 0 to 1.</summary>
    public void SetValue(float value)
    {
        for (int i = 0; i < levels.Length; i++)
            levels[i].SetActive(value >= (i + 1f) / levels.Length);
    }

    public void OnFull()
    {
        if (!full)
            onFull.Trigger();
        full = true;
    }

    public void DisableAll()
    {
        full = false;
        foreach (GameObject level in levels)
            level.SetActive(false);
    }
}
