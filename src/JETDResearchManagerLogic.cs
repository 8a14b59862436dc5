using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the research tree's nodes; the last one awake is instance.
/// </summary>
public class JETDResearchManagerLogic : MonoBehaviour
{
    public static JETDResearchManagerLogic instance;
    public static bool proVersionActive;

    public List<JEResearchTreeNode> allResearchNodes = new List<JEResearchTreeNode>();

    void Awake()
    {
        instance = this;
    }
}
