// Stand-in for the HUDText add-on of NGUI: keeps the texts added, each with its colour, for its
// stay duration; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class HUDText : MonoBehaviour
{
    public class Entry
    {
        public string text;
        public Color color;
        public float until;
    }

    /// <summary>The texts shown now.</summary>
    public readonly List<Entry> entries = new List<Entry>();

    public void Add(object obj, Color c, float stayDuration)
    {
        entries.Add(new Entry { text = obj.ToString(), color = c, until = Time.time + stayDuration });
    }

    void Update()
    {
        entries.RemoveAll(e => e.until < Time.time);
    }
}
