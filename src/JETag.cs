using System;
using Assets.Scripts.System.Security;
using UnityEngine;

/// <summary>
/// Names one tag of the tags file (JETagManager) on an object.
/// </summary>
public class JETag : MonoBehaviour
{
    public JETagSimple simple = new JETagSimple();

    /// <summary>
    /// A tag by its idx, with its place in the tags file. Its set and notification states are
    /// saved through JEDataAccess; every write is announced through tagWritten and
    /// notificationWritten with the idx and the value.
    /// </summary>
    [Serializable]
    public class JETagSimple
    {
        public int idx = -1;
        public JETagManager.MainTags mainTag;
        public string group;
        public string subGroup;
        public string item;

        public static Action<int, bool> tagWritten;
        public static Action<int, bool> notificationWritten;

        public bool IsSet
        {
            get { return JEDataAccess.GetBool("tag" + idx, false); }
        }

        public void Set(bool value)
        {
            JEDataAccess.SetBool("tag" + idx, value);
            if (tagWritten != null)
                tagWritten(idx, value);
        }

        public void SetNotification(bool value)
        {
            JEDataAccess.SetBool("tagNotification" + idx, value);
            if (notificationWritten != null)
                notificationWritten(idx, value);
        }

        /// <summary>True when no tag is named.</summary>
        public bool IsEmpty()
        {
            return idx == -1;
        }

        public void Copy(JETagSimple other)
        {
            idx = other.idx;
            mainTag = other.mainTag;
            group = other.group;
            subGroup = other.subGroup;
            item = other.item;
        }

        /// <summary>Looks the idx up in the tags file by the tag's names.</summary>
        public void Calculate()
        {
            if (group == null || subGroup == null || item == null)
                return;
            JETagManager.JETagItem found = JETagManager.GetItem(mainTag, group, subGroup, item);
            if (found != null)
                idx = found.idx;
        }
    }
}
