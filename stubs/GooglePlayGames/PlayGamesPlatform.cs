// Stand-in for the Google Play Games plugin (GooglePlayGames, GooglePlayGames.BasicApi and its
// SavedGame API): no game service is reached. Sign-in works on this machine only, and the saved
// games are kept by the stand-in, in memory, and handed back as they were written.
using System;
using System.Collections.Generic;
using System.Linq;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
    public enum DataSource
    {
        ReadCacheOrNetwork,
        ReadNetworkOnly,
    }

    public struct PlayGamesClientConfiguration
    {
        public bool savedGames;

        public class Builder
        {
            bool savedGames;

            public Builder EnableSavedGames()
            {
                savedGames = true;
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration { savedGames = savedGames };
            }
        }
    }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    public enum ConflictResolutionStrategy
    {
        UseLongestPlaytime,
        UseOriginal,
        UseUnmerged,
    }

    public enum SavedGameRequestStatus
    {
        Success,
        AuthenticationError,
        BadInputError,
    }

    public enum SelectUIStatus
    {
        SavedGameSelected,
        UserClosedUI,
    }

    public interface ISavedGameMetadata
    {
        /// <summary>
        /// Only Filename is offered here; the plugin's metadata also exposes Description,
        /// TotalTimePlayed and IsOpen.
        /// </summary>
        string Filename { get; }
    }

    public struct SavedGameMetadataUpdate
    {
        public string description;
        public TimeSpan? playedTime;

        public struct Builder
        {
            string description;
            TimeSpan? playedTime;

            public Builder WithUpdatedDescription(string description)
            {
                this.description = description;
                return this;
            }

            public Builder WithUpdatedPlayedTime(TimeSpan newPlayedTime)
            {
                playedTime = newPlayedTime;
                return this;
            }

            public SavedGameMetadataUpdate Build()
            {
                return new SavedGameMetadataUpdate { description = description, playedTime = playedTime };
            }
        }
    }

    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void FetchAllSavedGames(DataSource source, Action<SavedGameRequestStatus, List<ISavedGameMetadata>> callback);
        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
        void ShowSelectSavedGameUI(string uiTitle, uint maxDisplayedSavedGames, bool showCreateSaveUI, bool showDeleteSaveUI, Action<SelectUIStatus, ISavedGameMetadata> callback);
    }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        class LocalUser : ILocalUser
        {
            public bool authenticated { get; set; }

            public void Authenticate(Action<bool> callback)
            {
                authenticated = true;
                callback?.Invoke(true);
            }
        }

        class SavedGameFile : ISavedGameMetadata
        {
            public string Filename { get; set; }
            public string Description;
            public TimeSpan PlayedTime;
            public DateTime Modified;
            public byte[] Data = new byte[0];
        }

        /// <summary>The saved games kept on this machine, newest last.</summary>
        class LocalSavedGames : ISavedGameClient
        {
            public readonly List<SavedGameFile> files = new List<SavedGameFile>();

            /// <summary>
            /// The data source and conflict strategy are ignored, and a name not yet kept opens as
            /// a new empty file.
            /// </summary>
            public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
            {
                SavedGameFile file = files.Find(f => f.Filename == filename);
                if (file == null)
                    files.Add(file = new SavedGameFile { Filename = filename, Modified = DateTime.UtcNow });
                callback(SavedGameRequestStatus.Success, file);
            }

            public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
            {
                // Nothing checks that the file is open. The plugin closes metadata on commit and
                // wants it reopened, while here the same file can be committed or read again.
                var file = (SavedGameFile)metadata;
                file.Data = (byte[])updatedBinaryData.Clone();
                file.Description = updateForMetadata.description ?? file.Description;
                file.PlayedTime = updateForMetadata.playedTime ?? file.PlayedTime;
                file.Modified = DateTime.UtcNow;
                callback(SavedGameRequestStatus.Success, file);
            }

            public void FetchAllSavedGames(DataSource source, Action<SavedGameRequestStatus, List<ISavedGameMetadata>> callback)
            {
                callback(SavedGameRequestStatus.Success, files.Cast<ISavedGameMetadata>().ToList());
            }

            public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
            {
                completedCallback(SavedGameRequestStatus.Success, (byte[])((SavedGameFile)metadata).Data.Clone());
            }

            /// <summary>There is no picker here: the newest saved game is chosen, if there is one.</summary>
            public void ShowSelectSavedGameUI(string uiTitle, uint maxDisplayedSavedGames, bool showCreateSaveUI, bool showDeleteSaveUI, Action<SelectUIStatus, ISavedGameMetadata> callback)
            {
                SavedGameFile newest = files.OrderBy(f => f.Modified).LastOrDefault();
                callback(newest != null ? SelectUIStatus.SavedGameSelected : SelectUIStatus.UserClosedUI, newest);
            }
        }

        static PlayGamesPlatform instance;
        readonly LocalUser user = new LocalUser();
        readonly LocalSavedGames savedGames = new LocalSavedGames();

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance
        {
            get { return instance ?? (instance = new PlayGamesPlatform()); }
        }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            // The configuration is ignored, so saved games work here whether or not
            // EnableSavedGames was called.
            instance = new PlayGamesPlatform();
        }

        /// <summary>Makes the platform the one Social reports to.</summary>
        public static PlayGamesPlatform Activate()
        {
            UnityEngine.Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser { get { return user; } }

        public ISavedGameClient SavedGame { get { return savedGames; } }

        public void SignOut()
        {
            user.authenticated = false;
        }
    }
}
