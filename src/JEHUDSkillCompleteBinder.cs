using System.Collections.Generic;

/// <summary>
/// The skill buttons of the level's HUD that wait to be placed in their slots.
/// </summary>
public static class JEHUDSkillCompleteBinder
{
    public static List<JEGUISkillBinder> SkillsBound = new List<JEGUISkillBinder>();
}
