/*
 * Pauses the editor with a log line when listenTag is written with valueShouldBe. It listens to
 * the static tag and notification write events, subscribed in OnEnable.
 */
using Assets.Scripts.System.Security;
using UnityEngine;

public class JETraceTagWrite : MonoBehaviour
{
    public JETag.JETagSimple listenTag; 
    public bool listenForTag = true;
    public bool listenForNotification = true;
    public bool valueShouldBe = true; 

    void OnEnable()
    {
        JETag.JETagSimple.tagWritten += WrittenTag;
        JETag.JETagSimple.notificationWritten += WrittenNotification;
    }

    public void WrittenTag(int idx, bool value)
    {
        if (idx == listenTag.idx && value == valueShouldBe)
        {
            Debug.Log("Tag Written"); 
            // Debug.Break pauses the editor at the end of the frame, so the writing call can be
            // inspected there.
            Debug.Break();
        }
    }

    public void WrittenNotification(int idx, bool value)
    {
        if (idx == listenTag.idx && value == valueShouldBe)
        {
            Debug.Log("Notification Written");
            Debug.Break();
        }
    }
}
