using UnityEngine;

/// <summary>
/// One research of the research tree. A research is done when its tag (saveId) is set.
/// </summary>
public class JEResearchTreeNode : MonoBehaviour
{
    public JETag.JETagSimple saveId = new JETag.JETagSimple();

    public static bool ResearchCompleted(JETag.JETagSimple tag)
    {
        return tag.IsSet;
    }
}
