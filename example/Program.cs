// The start: plays Unity's part. It registers the level scene (built in code, since scenes are not
// shipped), loads it, runs the player loop for a bounded number of frames and prints what the
// scene's components did.
using System;
using Assets.Scripts.System.Level;
using UnityEngine;

public static class Program
{
    const int MaxFrames = 300;

    public static int Main()
    {
        PlayerLoop.Reset();
        PlayerLoop.RegisterScene("Level", BuildLevel);
        PlayerLoop.LoadScene("Level");
        Console.WriteLine("Loaded scene '" + Application.loadedLevelName + "'.");

        var torch = GameObject.Find("Torch").GetComponent<Light>();
        var unit = GameObject.Find("Unit");
        var healthBar = GameObject.Find("HealthBar");
        float low = float.MaxValue, high = float.MinValue;
        int frame = 0;
        while (!Application.quitRequested && frame < MaxFrames)
        {
            unit.transform.position = unit.transform.position + new Vector3(0.1f, 0f, 0f);
            PlayerLoop.Frame();
            frame++;
            low = Mathf.Min(low, torch.intensity);
            high = Mathf.Max(high, torch.intensity);
            if (frame == 90) GameObject.Find("QuitButton").GetComponent<EnableDisableButton>().OnClick();
        }

        Console.WriteLine("Game camera registered: " + JECameraManager.GameCamera.name);
        Console.WriteLine("Tags file read: tag 1001 is '" + JETagManager.GetItem(1001).item + "'.");
        Console.WriteLine("Pools registered: " + GameObject.Find("Pools").GetComponent<JERecyclePoolManager>().registeredPools + ".");
        Console.WriteLine("Launches counted by the rate prompt (saved): " + JEAppRate.TriggeredTimes + ".");
        var record = new JELevelData("Level", LevelTag);
        Console.WriteLine("Level record (saved): completed " + record.LevelCompleted + ", retries " + record.Retries + ", best score " + record.bestHighScore + ".");
        Console.WriteLine("HUD shows " + GameObject.Find("Coins").GetComponent<UILabel>().text + " coins and " + GameObject.Find("Stars").GetComponent<UILabel>().text + " stars.");
        Console.WriteLine("Torch flickered between " + low.ToString("F3") + " and " + high.ToString("F3") + ".");
        Console.WriteLine("Unit walked to " + unit.transform.position + "; its health bar hangs at " + healthBar.transform.position + ".");
        Console.WriteLine("A kill worth 10 coins pays " + JETDUnitPreferenceManager.ModifiedValue(10) + " at this level's coin factor.");
        var wave = GameObject.Find("Wave").GetComponent<JETDSpawnGroup>();
        Console.WriteLine("Wave lanes laid out; the wave releases over " + wave.CalculateReleaseDuration() + " s.");
        Console.WriteLine(Application.quitRequested ? "Quit after " + frame + " frames." : "Stopped after " + frame + " frames.");
        foreach (Exception e in PlayerLoop.errors) Console.WriteLine("Script error: " + e.Message);
        return PlayerLoop.errors.Count == 0 ? 0 : 1;
    }

    static readonly JETag.JETagSimple LevelTag = new JETag.JETagSimple { idx = 1001 };

    static void BuildLevel()
    {
        var levels = new GameObject("Levels").AddComponent<JELevelList>();
        levels.levels.Add(new JELevelData.JELevelRelationData { title = "Farm", levelName = "Level", tagName = LevelTag });
        var hud = new GameObject("HUD").AddComponent<JEGUIStars>();
        hud.coins = new GameObject("Coins").AddComponent<UILabel>();
        hud.stars = new GameObject("Stars").AddComponent<UILabel>();
        hud.rubies = new GameObject("Rubies").AddComponent<UILabel>();
        new GameObject("Tags").AddComponent<JETagManager>();
        new GameObject("Pools").AddComponent<JERecyclePoolManager>();
        var spark = new GameObject("Spark");
        spark.SetActive(false);
        new GameObject("PreSpawn").AddComponent<JEPreSpawnManager>().preSpawns.Add(new JEPreSpawnManager.PreSpawnItem { prefab = spark, nbrToPreSpawn = 3 });
        var rate = new GameObject("RatePrompt").AddComponent<JEAppRate>();
        rate.rateButton = new GameObject("Rate").AddComponent<ButtonClicked>();
        rate.neverRateButton = new GameObject("Never").AddComponent<ButtonClicked>();
        rate.notRightNowButton = new GameObject("NotNow").AddComponent<ButtonClicked>();
        rate.timesReachedBeforeTrigger = 3;

        var camera = new GameObject("Main Camera").AddComponent<Camera>();
        camera.gameObject.AddComponent<JESwitchCamera>();
        var manager = new GameObject("Cameras").AddComponent<JECameraManager>();
        manager.gameCamera = camera;

        new GameObject("Torch").AddComponent<SoftFlicker>();
        new GameObject("Preferences").AddComponent<JETDUnitPreferenceManager>().coinFactor = 1.5f;

        var unit = new GameObject("Unit");
        var offset = unit.AddComponent<JETDUnitHeightOffset>();
        offset.height = 2f;
        offset.objectsToRaise = new[] { new GameObject("HealthBar") };

        var wave = new GameObject("Wave").AddComponent<JETDSpawnGroup>();
        for (int lane = 0; lane < 2; lane++)
        {
            var path = new JETDSpawnGroup.PathNode();
            for (int i = 0; i < 3; i++)
            {
                path.spawnObjects.Add(new GameObject("Zombie " + lane + "." + i));
                path.positions.Add(Vector3.zero);
                path.releaseTime.Add(i * 1.5f + lane);
            }
            wave.paths.Add(path);
        }
        wave.FixPositions();

        var quit = new GameObject("Quit");
        quit.AddComponent<JEApplicationQuit>();
        quit.SetActive(false);
        var button = new GameObject("QuitButton").AddComponent<EnableDisableButton>();
        button.activate = new UnityEngine.Object[] { quit };
        button.delayActivate = new float[0];
        button.deactivate = new UnityEngine.Object[0];
        button.delayDeactivate = new float[0];
    }
}
