// Stand-in for Unity's Social API (UnityEngine, UnityEngine.SocialPlatforms): sign-in works on this
// machine only, and score and progress reports are recorded for the host instead of being sent.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }

        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
    }
}

namespace UnityEngine
{
    public static class Social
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

        class LocalPlatform : ISocialPlatform
        {
            public ILocalUser localUser { get; } = new LocalUser();
        }

        /// <summary>The reports made, as "score board value" and "progress id value".</summary>
        public static readonly List<string> reports = new List<string>();

        public static ISocialPlatform Active { get; set; } = new LocalPlatform();

        public static ILocalUser localUser { get { return Active.localUser; } }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            reports.Add("score " + board + " " + score);
            callback?.Invoke(true);
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            reports.Add("progress " + achievementID + " " + progress);
            callback?.Invoke(true);
        }

        /// <summary>Signs out and forgets the reports.</summary>
        internal static void Reset()
        {
            Active = new LocalPlatform();
            reports.Clear();
        }
    }
}
