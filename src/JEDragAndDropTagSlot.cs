/*
 * Saves which tagged item sits in this slot and puts that item back into the slot later, using
 * JEDataAccess with the slot's tag idx as the key. OnEnable or setting overrideItem raises a
 * placement request. The next Update then calls RedoPlace, which finds the stored or override tag
 * among possibleTags, or asks NeedAdditionalTag for it. RedoPlace moves that item into the slot
 * and sends any earlier child to the trashbin. After placement, every Update reads the JETag on
 * the slot's first child and stores its idx, but only when writer is true and the item has
 * changed.
 */
using Assets.Scripts.System.Security;
using System;
using System.Collections.Generic;
using UnityEngine;

public class JEDragAndDropTagSlot : MonoBehaviour
{
    const string identifier = "dtrtatg";

    [Tooltip("How to use this class:\nPlace a JETag-script on all the possible slot items that may be placed on this slot.\nThis will then automatically save and load these items")]
    public JETag.JETagSimple slotName = null;

    public List<JETag> possibleTags = new List<JETag>();

    bool findContainerAndPlace;

    [Tooltip("Is allowed to write information to the disc")]
    public bool writer = true;

    public ButtonClicked button;
    public bool continiousUpdate = false;
    public Func<int, JETag> NeedAdditionalTag;

    public GameObject trashbin; 
    JETag currentJETag;

    public OnTriggerInteraction onItemSet, onItemNotSet;

    void OnEnable()
    {
        currentJETag = null;
        lastItem = null;
        findContainerAndPlace = true;
    }
 
    /// <summary>
    /// Returns -1 when nothing has been stored for this slot, the same value that WritePlaceTag
    /// writes for an empty slot.
    /// </summary>
    public static int ReadPlacedTag(JETag.JETagSimple slotName)
    {
        return JEDataAccess.GetInt(identifier + slotName.idx, -1);
    }

    JETag intOverrideItem; 
    public JETag overrideItem
    {
        get
        {
            return intOverrideItem;
        }

        // Activates the object and component and asks for a placement, so Update runs and
        // RedoPlace picks up the override.
        set
        {
            intOverrideItem = value;
            findContainerAndPlace = true;

            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
            if (!enabled)
            {
                enabled = true; 
            }
        }
    }

    /// <summary>
    /// An override takes priority over the stored value. An id of -1, or one that no entry in
    /// possibleTags matches, is passed on to NeedAdditionalTag if that callback is set.
    /// </summary>
    public JETag ReadPlacedTag()
    {
        int prevID = -1;

        if (overrideItem == null)
        {
            prevID = JEDataAccess.GetInt(identifier + slotName.idx, -1);
        } else
        {
            prevID = overrideItem.simple.idx; 
        }

        foreach (JETag tag in possibleTags)
        {
            if (prevID == tag.simple.idx)
            {
                return tag;
            }
        }

        if (NeedAdditionalTag != null)
        {
            return NeedAdditionalTag.Invoke(prevID); 
        }

        return null;
    }

    public static void WritePlaceTag(JETag.JETagSimple slotName, JETag tag)
    {
        // A null tag is stored as -1, which ReadPlacedTag later reads back as an empty slot.
        int idx = -1;
        if (tag != null)
        {
            idx = tag.simple.idx;
        }

        WritePlaceTag(slotName, idx); 
    }

    public static void WritePlaceTag(JETag.JETagSimple slotName, int value)
    {
        JEDataAccess.SetInt(identifier + slotName.idx, value);
        // Saves straight after every write, so each change in the slot goes to disk at once.
        JEDataAccess.Save();
    }

    public void WritePlacedTag(JETag tag)
    {
        if (!writer)
        {
            return;
        }

        // Update calls this every frame, so the check limits disk writes to frames where the item
        // changes. OnEnable resets currentJETag to null, so a slot that is still empty writes
        // nothing.
        if (tag == currentJETag)
            return;

        WritePlaceTag(slotName, tag);

        currentJETag = tag;
    }

    void PlaceVisuals()
    {
        if (findContainerAndPlace)
        {
            RedoPlace(); 
        }
    }

    JETag lastItem = null;
    public void RedoPlace()
    {
        JETag tag = ReadPlacedTag(); 
        // If the resolved tag equals the last one handled, nothing happens. With nothing stored,
        // tag and lastItem are both null, so placement is retried every frame without doing
        // anything until a tag resolves.
        if(lastItem != tag)
        {
            if (tag != null)
            {
                {
                    OnTriggerExtensions.Trigger(onItemSet);
                    tag.gameObject.transform.position = gameObject.transform.position;

                    DragDropContainer ddc = (gameObject.GetComponent<DragDropContainer>());
                    JEDragDropItem jeDrop = (tag.gameObject.GetComponent<JEDragDropItem>());

                    if (ddc != null && jeDrop != null && tag.gameObject.activeInHierarchy)
                    {
                        jeDrop.Drop(true, ddc);
                    }
                    else
                    {
                        // This path runs when there is no container, no JEDragDropItem, or the
                        // item is inactive in the hierarchy. The old child goes to the trash
                        // first, and then the item is parented directly at the slot's origin.
                        PlaceItemInTrash(); 
                        tag.gameObject.transform.parent = gameObject.transform;
                        tag.gameObject.transform.localPosition = Vector3.zero;
                        tag.gameObject.SetActive(true);
                    }
                }

                // The request is cleared only after a tag was found, so an empty result keeps it
                // open.
                findContainerAndPlace = false;
            }
            else
            {
                OnTriggerExtensions.Trigger(onItemNotSet);
                PlaceItemInTrash();
            }
            
            lastItem = tag; 
        }
    }

    DragDropContainer itemsOriginalOwner;
    JEDragDropItem currdragAndDrop;

    public void ForceEmpty()
    {
        lastItem = null;
        if (gameObject.transform.childCount > 0)
        {
            lastItem = (gameObject.transform.GetChild(0)).GetComponent<JETag>();
            JEDragDropItem jeDrop = (lastItem.gameObject.GetComponent<JEDragDropItem>());
            DragDropContainer ddc = (gameObject.GetComponent<DragDropContainer>());

            if (jeDrop != null)
            {
                // Hands the slot's first child back to the container's itemsActualOwner through
                // Drop.
                jeDrop.Drop(true, ddc.itemsActualOwner);
            }

            lastItem = null;
        }
    }

    void PlaceItemInTrash()
    {
        // Only the first child is moved. It is deactivated so it no longer shows, and nothing
        // happens without a trashbin.
        if (trashbin != null && gameObject.transform.childCount > 0)
        {
            var trs = gameObject.transform.GetChild(0);
            trs.parent = trashbin.transform;
            trs.localPosition = Vector3.zero;
            trs.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Lets other code run the same placement and write step outside Unity's own Update call.
    /// </summary>
    public void RunUpdate()
    {
        Update();
    }

    int count = 0;

    JETag prevItem;
    void Update()
    {
        if (continiousUpdate)
        {
            findContainerAndPlace = true;
        }

        // Placement runs before the child is read, so an item parented directly during this frame
        // is written in the same frame.
        PlaceVisuals();

        JETag tag = null;
        if (gameObject.transform.childCount > 0)
        {
            tag = (gameObject.transform.GetChild(0)).GetComponent<JETag>();
        }

        WritePlacedTag(tag); 
    }
}
