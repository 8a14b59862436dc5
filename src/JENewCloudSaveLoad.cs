/*
 * Keeps the game's locally stored data in step with Google Play Games saved games. OnEnable may
 * sign in and hooks up the UI buttons. Update fires status triggers every frame and, while signed
 * in, starts an autosave when LastCloudSave is between one and six hours old. A save runs
 * SaveCurrent, OpenSavedGame, OnSavedGameOpened, SaveGame and then OnSavedGameWritten. A load runs
 * ShowSelectUI, OnSavedGameSelected, OnSavedGameOpened, LoadGameData, OnSavedGameDataRead and then
 * LoadLatest. Each step is an asynchronous callback: working stays set until the chain ends and
 * blocks new requests, while saving and saveFileSelected pick the read or write branch in
 * OnSavedGameOpened.
 */
using UnityEngine;
using System.Text;
using System;
using System.Collections.Generic;
using Assets.Scripts.System.Security;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

public class JENewCloudSaveLoad : MonoBehaviour {
    /// <summary>
    /// If set, the save hook receives all local data on every save, and the load hook is invoked in
    /// OnEnable.
    /// </summary>
    public static Action<string> windowsCloudSave = null;//used by windows
    public static Action windowsCloudLoad = null;//used by windows
	public ButtonClicked signInButton;
	
	public ButtonClicked signOutButton;
	
	public ButtonClicked loadData;

	public ButtonClicked loadNewerData;
	
	public ButtonClicked saveData;
    /// <summary>
    /// DateTime.MinValue when no save time was ever stored, so CloudData then treats any dated
    /// cloud copy as newer.
    /// </summary>
    public static DateTime LastCloudSave
    {
        get { return JEDataAccess.GetDateTime("cloudLastSave", DateTime.MinValue); }
    }
    public static bool TriedToSignIn
    {
        get { return JEDataAccess.GetBool("triedSignIn", false); }
        set { JEDataAccess.SetBool("triedSignIn",value);}
    }
    public static bool AutoSignIn
    {
        get { return JEDataAccess.GetBool("autoSignIn", false); }
        set { JEDataAccess.SetBool("autoSignIn", value); }
    }
    /// <summary>
    /// Stores UTC now plus extra seconds; a negative extra moves the time back, which Update uses
    /// to shorten the wait for the next autosave.
    /// </summary>
    public static void SetSaveDate(double extra = 1.0f)
    {//add one second every time someone saves their game, or logs out.
        JEDataAccess.SetDateTime("cloudLastSave", DateTime.UtcNow.AddSeconds(extra));
    }
    /// <summary>
    /// The flag is cleared first, so a string of five characters or fewer, or one dated before
    /// LastCloudSave, withdraws any earlier offer. A qualifying string is kept in LastCloudData for
    /// LoadLatest.
    /// </summary>
    public static void CloudData(string currentData)
    {
        newerCloudSaveAvailable = false;
        if (currentData.Length > 5 && LastCloudSave <= JEDataAccess.ReadDateOfSave(currentData))
        {
            LastCloudData = currentData;
            newerCloudSaveAvailable = true;
        }
    }
    
    static string LastCloudData;
    static string clouDataToWrite;
	bool mAuthenticating = false;
	string mAuthProgressMessage = "Authenticating";
    string mAutoSaveName;
    static bool initialized = false;
    public static bool newerCloudSaveAvailable = false;
    public bool testData = false;
    public bool debugFakeData = false;
    public bool debugLoad = false;
    public bool debugSave = false;
    void Awake()
    {
        Init();
    }
    void OnEnable()
    {

        // Reading Authenticated fires the signed-in or signed-out trigger; any exception from the
        // platform is ignored.
        try
        {
            if (Authenticated)
            {
            }
        }
        catch (System.Exception e)
        {
        }
        // Sign-in starts automatically on the first enable ever, and after that only while
        // AutoSignIn is set; SignOut clears it.
        if (!TriedToSignIn || AutoSignIn)
        {
            // The one-second offset also means Update will not autosave until about an hour from
            // now.
            if (!TriedToSignIn) SetSaveDate();//give room for a fetch. But nothing to do at this point
            TriedToSignIn = true;
            Authenticate();
        }

        if (windowsCloudLoad != null) windowsCloudLoad();

        // Buttons left unassigned are skipped, and load and load-newer share the same handler.
        if (loadData != null)
            loadData.OnFullButtonClick += LoadNotificationStatus;
        if (saveData != null)
            saveData.OnFullButtonClick += SaveNotificationStatus;
        if (loadNewerData != null)
            loadNewerData.OnFullButtonClick += LoadNotificationStatus;
        if (signInButton != null)
            signInButton.OnFullButtonClick += SignInExtra;

        if (signOutButton != null)
            signOutButton.OnFullButtonClick += SignOutExtra;
        
    }
    public OnTriggerInteraction newerSaveAvailable;
    public OnTriggerInteraction dataSavedTrigger;
    public OnTriggerInteraction dataSavedSuccessTrigger,dataSavedFailedTrigger;
    public OnTriggerInteraction onStartedLoading, onLoadingEnded;
    public OnTriggerInteraction onStartedSaving, onEndedSaving;
    public OnTriggerInteraction isSignedIn, isSignedOut;
    public OnTriggerInteraction isWorking, isWorkingCompleted;
    [System.NonSerialized]
    bool working = false;
    [Header("Begin autosave")]
    public JETag.JETagSimple beginAutoSave;
    void Update()
    {
        // While a chain runs, only isWorking fires; the autosave, debug flags and newer-save
        // trigger below are skipped for that frame.
        if (working)
        {
            isWorking.Trigger();
            return;
        }
        else
        {
            isWorkingCompleted.Trigger();
            if (Authenticated)
            {
                // Between 60 minutes and 6 hours, a save starts and SaveNotificationStatus resets
                // the time to now. Past 6 hours, the time is set to now minus 3300 s, which is 55
                // minutes ago, so the 60-minute check passes again 5 minutes later.
                if (LastCloudSave.AddMinutes(60) < DateTime.UtcNow)
                {
                    if (LastCloudSave.AddHours(6) < DateTime.UtcNow)//with last access after six hours, we assume data has already been saved.
                    {
                        Debug.Log("Postpone cloud save 5 minutes. More than 6 hours since last access.");
                        SetSaveDate(-3300);//prevents recursive saves if play > 6h d, and will wait 5 minutes before attempting again
                        return;
                    }
                    else
                    SaveNotificationStatus(null,false);
                }
            }
        }
        // testData sends all local data through a read and a parse on every frame it stays set;
        // the debug flags below act once and clear themselves.
        if (testData)
        {
            string currentData = JEDataAccess.ReadALLData();
            JEDataAccess.ParseAndSetAllData(currentData);
        }
        if(debugFakeData)
        {
            debugFakeData = false;
            string currentData = JEDataAccess.ReadALLData();
            CloudData(currentData);
        }
        if (debugLoad)
        {
            debugLoad = false;
            if (newerCloudSaveAvailable)
            {
                LoadLatest(LastCloudData);
            }
        }
        if(debugSave)
        {
            debugSave = false;
            SaveNotificationStatus(null, true);
        }
        // Fires on every idle frame until the flag is cleared, for example by WriteData.
        if (newerCloudSaveAvailable)
        {            
            newerSaveAvailable.Trigger();
        }
    }
    
    void SignOutExtra(ButtonClicked sender, bool Clicked)
    {
        if(Authenticated)
        SignOut();
    }
    void SignInExtra(ButtonClicked sender, bool Clicked)
    {
        if (!Authenticated)
            Authenticate();
    }
    /// <summary>
    /// Entry point for both the save button and autosave. A name is generated only when none is
    /// stored, so later saves reuse the same cloud file. The order of steps matters: SaveCurrent
    /// assigns saveFileName, whose setter stores a date 60 s ahead, and the SetSaveDate(1) after it
    /// replaces that with now plus one second.
    /// </summary>
    void SaveNotificationStatus(ButtonClicked sender, bool Clicked)
    {
        if (working) return;
        if (!Authenticated)
        {
            Authenticate();
            return;  // post signin continues
        }
        if (windowsCloudSave != null) windowsCloudSave(JEDataAccess.ReadALLData());
        dataSavedTrigger.Trigger();
        
        working = true;
        SaveCurrent(string.IsNullOrEmpty(saveFileName));
        SetSaveDate(1);
    }
    void LoadNotificationStatus(ButtonClicked sender,bool Clicked)
    {
        if (working) return;
        if (!Authenticated)
        {
            Authenticate();
            return;  // post signin continues
        }
        ShowSelectUI(false);
    }
    /// <summary>
    /// Applies the string last staged by LoadLatest. Validation runs before PlayerPrefs.DeleteAll,
    /// so invalid data leaves local data untouched; valid data replaces all of it, is saved, and
    /// the level file is read again.
    /// </summary>
    public static void WriteData()
    {
        if (!JEDataAccess.ParseAndCheckAllData(clouDataToWrite)) return;
        PlayerPrefs.DeleteAll();
        JEDataAccess.ParseAndSetAllData(clouDataToWrite);
        JEDataAccess.Save();
        GlobalStatistics.ReadLevelFile();
        newerCloudSaveAvailable = false;
        SetSaveDate();
    }
    /// <summary>
    /// Only validates and stages the data; writing it is left to WriteData, which reads
    /// clouDataToWrite. Valid data clears the unique keys dictionary and destroys the level list,
    /// unit prefab and achievement manager objects, nulling their static references, before the
    /// TD_Cloud scene loads. A false result means the data was invalid and nothing except the
    /// staged string changed.
    /// </summary>
    public bool LoadLatest(string data)
    {
        clouDataToWrite = data;
        if (JEDataAccess.ParseAndCheckAllData(clouDataToWrite))
        {            
            JELevelActivateOnceMenu.uniqueKeys = new Dictionary<string, bool>();//removing "level completed " tags            
            if (GlobalStatistics.levelList != null)
            {
                Destroy(GlobalStatistics.levelList.gameObject);
                GlobalStatistics.levelList = null;
            }
            if (JEUnitPrefabManager.manager != null)
            {
                Destroy(JEUnitPrefabManager.manager.gameObject);
                JEUnitPrefabManager.manager = null;
            }
            if (JEAchievementManager.manager != null)
            {
                Destroy(JEAchievementManager.manager.gameObject);
                JEAchievementManager.manager = null;
            }
			Application.LoadLevel("TD_Cloud");
            return true;
		}		
		return false;
	}
    public string saveFileName
    {
        get { return JEDataAccess.GetString("cloudsaveFileName"); }
        // Every assignment pushes the save date 60 s ahead, so storing a name also delays the next
        // autosave.
        set { SetSaveDate(60); JEDataAccess.SetString("cloudsaveFileName", value); }
    }

    #region Platform Accessors

    public bool Authenticating
    {
        get { return mAuthenticating; }
    }

    /// <summary>
    /// Each read fires isSignedIn or isSignedOut as a side effect, so every read, including the
    /// per-frame one in Update, refreshes those triggers.
    /// </summary>
    public bool Authenticated
    {
        get {
            if (Social.Active.localUser.authenticated)
            {
                isSignedIn.Trigger();
                return true;
            }
            isSignedOut.Trigger();
            return false; }
    }

    #endregion

    /// <summary>
    /// Clearing AutoSignIn stops OnEnable from signing in automatically, while TriedToSignIn stays
    /// true. The cast relies on Init having made Play Games the active platform.
    /// </summary>
    public void SignOut()
    {
        AutoSignIn = false;
        mAuthenticating = false;
        ((GooglePlayGames.PlayGamesPlatform)Social.Active).SignOut();
        isSignedOut.Trigger();
    }

    /// <summary>
    /// Init runs first so the Play Games platform is active before Social.localUser is used.
    /// mAuthenticating blocks a second request while one is pending, and the callback clears it
    /// whatever the outcome. On success, AutoSignIn is set, and when no save file name is stored
    /// yet, FetchAll checks whether cloud saves already exist.
    /// </summary>
    public void Authenticate()
    {
        Init();
        if (Authenticated || mAuthenticating)
        {
            Debug.LogWarning("Ignoring repeated call to Authenticate().");
            return;
        }

        mAuthenticating = true;

        Social.localUser.Authenticate((success) =>
        {
            mAuthenticating = false;
            if (success)
            {
                Debug.Log("Login successful!");
                AutoSignIn = true;
                isSignedIn.Trigger();
                if(string.IsNullOrEmpty(saveFileName))
                FetchAll();
            }
            else
            {
                isSignedOut.Trigger();

                Debug.LogWarning("Failed to sign in with Google Play Games.");
            }
        });
    }
    /// <summary>
    /// Configures Play Games with saved games enabled and makes it the active Social platform; the
    /// static flag limits this to once per process.
    /// </summary>
    public void Init()
    {
        if (initialized) return;
        GooglePlayGames.BasicApi.PlayGamesClientConfiguration config = new
                        GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder()
                            .EnableSavedGames().Build();
        GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);
        GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
        GooglePlayGames.PlayGamesPlatform.Activate();
        Debug.Log("GPG initalized");
        initialized = true;
    }
    /// <summary>
    /// Called here only with false, which means load mode without the create-new option. Up to four
    /// saves are listed with a delete button. working is set before the picker opens, and
    /// OnSavedGameSelected clears it again if no save is chosen.
    /// </summary>
    void ShowSelectUI(bool createNew)
    {
        uint maxNumToDisplay = 4;
        bool showCreateSaveUI = createNew;
        saving = createNew;
        bool showDeleteButton = true;
        Debug.Log("Show Selection UI");
        if (saving) onStartedSaving.Trigger();
        else onStartedLoading.Trigger();
        ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
        string title = "Select saved game to save";
        working = true;
        if (!createNew)
            title = "Select saved game to load";
        savedGameClient.ShowSelectSavedGameUI(title,
            maxNumToDisplay,
            showCreateSaveUI,
            showDeleteButton,
            OnSavedGameSelected);
    }
    bool saving;

    bool saveFileSelected;
    /// <summary>
    ///   Opens the saved game for saving/loading.
    /// </summary>
    public void SaveCurrent(bool generateSaveFile = false)
    {
        // Setting saving to true with saveFileSelected false sends OnSavedGameOpened down the
        // write branch. A generated name is save followed by the binary form of the local time, so
        // it differs for each clock tick.
        saving = true;
        saveFileSelected = false;
        if (generateSaveFile)
        {
            // since we are not writing to a specific file, we can write anything we want.
            saveFileName = "save" + DateTime.Now.ToBinary();
        }
        OpenSavedGame(saveFileName);
    }


    /// <summary>
    /// Runs after a successful sign-in with no stored file name; OnFetchedSavedGame fires
    /// newerSaveAvailable when at least one cloud save exists.
    /// </summary>
    public void FetchAll()
    {
        ISavedGameClient client = PlayGamesPlatform.Instance.SavedGame;
        client.FetchAllSavedGames(DataSource.ReadCacheOrNetwork, OnFetchedSavedGame);
    }

    public void OnFetchedSavedGame(SavedGameRequestStatus status, List<ISavedGameMetadata> games)
    {
        
        if (status == SavedGameRequestStatus.Success)
        {
            if (games != null && games.Count > 0)
            {
                newerSaveAvailable.Trigger();
            }
        }
    }
    /// <summary>
    /// Handles metadata fetched for saved games. Saved game files contain metadata
    /// about the player that created the game, and other properties, like a
    /// descriptive name for the saved game.
    /// </summary>
    /// <param name="status">Callback status.</param>
    /// <param name="game">Metadata about the saved game being opened.</param>
    public void OnSavedGameSelected(SelectUIStatus status, ISavedGameMetadata game)
    {
        

        // A selection sets saveFileSelected, which OnSavedGameOpened requires before reading. Any
        // other status ends the chain: the matching end trigger fires and working is cleared.
        if (status == SelectUIStatus.SavedGameSelected)
        {
            saveFileSelected = true;
            string filename = game.Filename;
            Debug.Log("opening saved game:  " + game);

            if (saving)
            {
                if ((filename == null) || (filename.Length == 0))
                {
                    // if the game selected did not have a name, then use this.
                    filename = "save" + DateTime.Now.ToBinary();
                }

            }

            OpenSavedGame(filename);
        }
        else
        {
            if (!saving) onLoadingEnded.Trigger();
            else onEndedSaving.Trigger();
            working = false;
        }
    }
    /// <summary>
    /// Stores the name through saveFileName, so the save date also moves 60 s ahead. When the cloud
    /// holds conflicting copies, the one with the longest playtime is kept.
    /// </summary>
    private void OpenSavedGame(string filename)
    {
        saveFileName = filename;
        ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
        savedGameClient.OpenWithAutomaticConflictResolution(filename,
            DataSource.ReadCacheOrNetwork,
            ConflictResolutionStrategy.UseLongestPlaytime,
            OnSavedGameOpened);
    }

    /// <summary>
    /// Handles metadata fetched for a previously opened saved game.
    /// </summary>
    /// <param name="status">Callback status.</param>
    /// <param name="game">Metadata about the saved game being opened.</param>
    public void OnSavedGameOpened(SavedGameRequestStatus status, ISavedGameMetadata game)
    {
        Debug.Log("Save File Opened status : " + status.ToString());
        if (status == SavedGameRequestStatus.Success)
        {
            working = true;
            // handle reading or writing of saved game.
            if (!(saving) && (saveFileSelected))
            {
                if(game !=null)
                saveFileName = game.Filename;
                if (game == null || string.IsNullOrEmpty(saveFileName))
                {
                    Debug.Log("Save File Opened : Loading stopped(empty file)");                    
                    onLoadingEnded.Trigger();
                    working = false;
                }
                else
                {
                    Debug.Log("Save File Opened : Loading stopped(empty file)");
                    LoadGameData(game);
                }
            }
            else
            {

                string data = JEDataAccess.ReadALLData();
                // Play time is passed as whole seconds; for example, 3725.6 becomes 1 h 2 min 5 s.
                SaveGame(game, GetBytes(data), new TimeSpan(0, 0, (int)GlobalStatistics.TotalPlayTime));
                
            }
        }
        else
        {
            if(!saving && saveFileSelected)
                onLoadingEnded.Trigger();
            else
                onEndedSaving.Trigger();
            working = false;
        }
        
        // Reset so that a later open without a choice in the picker is not treated as a load.
        if (saveFileSelected)
        {
            saveFileSelected = false;
        }
    }
    /// <summary>
    /// Saves the data to the currently open saved game, together with the play time
    /// and a description holding the save time, stars and coins.
    /// </summary>
    /// <param name="game">Metadata for the saved game to write.</param>
    private void SaveGame(ISavedGameMetadata game, byte[] savedData, TimeSpan totalPlaytime)
    {
        // The description records the local save time, stars and coins; OnSavedGameWritten
        // receives the result of the commit.
        ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
            SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder();
        builder = builder
                .WithUpdatedPlayedTime(totalPlaytime)
                .WithUpdatedDescription("Saved at " + DateTime.Now + " Stars " + GlobalStatistics.Stjarnor
                + " Coins " + GlobalStatistics.AllaMynt);

        SavedGameMetadataUpdate updatedMetadata = builder.Build();

        // commit update: finally, write the data to the cloud.
        savedGameClient.CommitUpdate(game, updatedMetadata, savedData, OnSavedGameWritten);
    }

    /// <summary>
    /// Handles metadata fetched for a previously opened saved game that was
    /// updated.
    /// </summary>
    /// <param name="status">Callback status.</param>
    /// <param name="game">Metadata about the saved game being opened.</param>
   
	public void OnSavedGameWritten(SavedGameRequestStatus status, ISavedGameMetadata game)
    {
        // working is cleared before the triggers fire, so the next autosave or button press is
        // accepted; onEndedSaving fires on both outcomes.
        working = false;
        if (status == SavedGameRequestStatus.Success)
        {
           dataSavedSuccessTrigger.Trigger();
        }
        else
        {
            dataSavedFailedTrigger.Trigger();
        }
        onEndedSaving.Trigger();
    }
    public Texture2D _savedImage;
    Texture2D savedImage
    {
        get
        {
            if (_savedImage == null)
            {               
                _savedImage = getScreenshot();
            }
            return _savedImage;
        }
    }
    #region Utility functions
    /// <summary>
    ///  Reads the screen pixels into a 1024x700 texture.
    /// </summary>
    /// <returns>The screenshot as a texture.</returns>
    public Texture2D getScreenshot() //is NOT required as we ar an autosave
    {
        int width = 1024;
        int height = 700;
        Texture2D image = new Texture2D(width, height);
        // The read height keeps the texture's 1024:700 shape at the screen's width; for example, a
        // width of 1920 gives 1920*700/1024 = 1312 in integer division.
        image.ReadPixels(new Rect(0, 0, Screen.width, Screen.width * 700 / 1024), 0, 0);
        return image;
    }
    /// <summary>
    /// Loads the data for the given game.
    /// </summary>
    private void LoadGameData(ISavedGameMetadata game)
    {
        ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
        savedGameClient.ReadBinaryData(game, OnSavedGameDataRead);
    }

    /// <summary>
    ///  Handles reading game state from a saved game.
    /// </summary>
    /// <param name="status">Status.</param>
    /// <param name="data">Data.</param>
    public void OnSavedGameDataRead(SavedGameRequestStatus status, byte[] data)
    {
        // After a successful read, LoadLatest loads a scene and working stays set. Invalid data,
        // an exception or a failed read clears working and fires onLoadingEnded.
        if (status == SavedGameRequestStatus.Success)
        {
            
            string loadedData = GetString(data);
            
            try
            {
                if (!LoadLatest(loadedData))
                {
                    working = false;
                    onLoadingEnded.Trigger();
                }
            }
            catch(Exception e)
            {
                working = false;
                onLoadingEnded.Trigger();
            }
        }
        else
        {
            
            working = false;
            onLoadingEnded.Trigger();
        }
    }

    /// <summary>
    /// Copies the raw UTF-16 code units, two bytes per char, with no encoding step, and GetString
    /// reverses it; for example, "ab" becomes 4 bytes and back.
    /// </summary>
    private static byte[] GetBytes(string str)
    {
        byte[] convertedBytes = new byte[str.Length * sizeof(char)];
        System.Buffer.BlockCopy(str.ToCharArray(), 0, convertedBytes, 0, convertedBytes.Length);
        return convertedBytes;
    }

    private static string GetString(byte[] bytes)
    {
        char[] chars = new char[bytes.Length / sizeof(char)];
        System.Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
        return new string(chars);
    }

    #endregion
    
    internal static bool SaveFile(string filename, byte[] bytes)
    {
        return false;
    }
    internal static bool HasFile(string filename)
    {
        return false;
    }
    internal static byte[] ReadFile(string filename)
    {
        return null;
    }
    internal static void DeleteFile(string filename)
    {
    }
    internal static string[] GetFiles()
    {
        return null;
    }
}
