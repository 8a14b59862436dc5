using Assets.Scripts.System.Security;

/// <summary>
/// Counts the uses of each god skill, saved per skill tag idx.
/// </summary>
public static class JETDGodObject
{
    static string Key(JETag.JETagSimple tag)
    {
        return "godSkillUsed" + tag.idx;
    }

    public static int SkillUsed(JETag.JETagSimple tag)
    {
        return JEDataAccess.GetInt(Key(tag), 0);
    }
}
