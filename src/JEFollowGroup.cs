using UnityEngine;

/// <summary>
/// Objects that a skill shows while it runs, following the target it names.
/// </summary>
[System.Serializable]
public class JEFollowGroup
{
    public GlobalStatistics.JESkill.Skills connectedSkill;
    public string targetName;
    public GameObject group;

    public void Activate()
    {
        if (group != null)
            group.SetActive(true);
    }

    public void DeActivate()
    {
        if (group != null)
            group.SetActive(false);
    }
}
