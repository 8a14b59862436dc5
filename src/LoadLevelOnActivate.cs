/*
 * On Start, runs the atlas pre-switch step, then either stores levelTag and loads the loading
 * scene asynchronously, or loads levelIndex directly when it is zero or more.
 */
using Assets.Scripts.System.Level;
using UnityEngine;

public class LoadLevelOnActivate : MonoBehaviour
{
    [Header("Level Tag")] 
    public JETag.JETagSimple levelTag;

    public int levelIndex = -1;

    private void Start()
    {
        JEAtlasSwitcher.RunBeforeLevelSwitch();

        if (levelIndex < 0)
        {
            var level = GlobalStatistics.levelList.GetCurrentLevel(levelTag);
            GlobalStatistics.CurrentLevelTagName = levelTag;
            Application.LoadLevelAsync(JEMenuLoader.LoadingLevelName);
        }
        else
        {
            Application.LoadLevel(levelIndex);
        }
    }
}
