using UnityEngine;
using System;
using System.Collections.Generic;

public class JETagManager : MonoBehaviour
{
    public bool forceReadFile = true;

    [SerializeField]
    [HideInInspector]
    public string mText = string.Empty;

    public enum MainTags
    {
        notifications,
        items,
        sniper2,
        units,
        general,
        levels,
    }

    [Serializable]
    public class JETagItem
    {
        public MainTags mainTag;
        public string group;
        public string subGroup;
        public string item;
        public int idx;
        public bool itemHasAConflictingName;
    }


    public class TagChain
    {
        public MainTags tag;
        public string tagName;
        public Dictionary<string, Dictionary<string, Dictionary<string, JETagItem>>> itemDictionary = new Dictionary<string, Dictionary<string, Dictionary<string, JETagItem>>>();

        public void ClearAndSet(MainTags tag)
        {
            this.tag = tag;
            tagName = mainTags[(int)tag];
            itemDictionary = new Dictionary<string, Dictionary<string, Dictionary<string, JETagItem>>>();
        }

        public string[] GetAllGroups()
        {
            List<string> groups = new List<string>();
            foreach(KeyValuePair<string, Dictionary<string, Dictionary<string, JETagItem>>> pair in this.itemDictionary)
            {
                groups.Add(pair.Key);
            }
             
            return groups.ToArray();

        }

        public string[] GetAllSubGroups(string group)
        {
            List<string> SubGroups = new List<string>();

            Dictionary<string, Dictionary<string, JETagItem>> dicSubChains;
            if(this.itemDictionary.TryGetValue(group, out dicSubChains))
            {
                foreach (KeyValuePair<string, Dictionary<string, JETagItem>> pairSubs in dicSubChains)
                {
                    SubGroups.Add(pairSubs.Key);
                }
            }

            return SubGroups.ToArray();

        }

        public JETagItem GetItem(string newGroup, string newsubgroup, string newItem, out bool found)
        {
            Dictionary<string, Dictionary<string, JETagItem>> dicSubChains = new Dictionary<string, Dictionary<string, JETagItem>>();
            Dictionary<string, JETagItem> dicItems = new Dictionary<string, JETagItem>();
            JETagItem finalItem;

            found = false;

            // Look for group
            if (!this.itemDictionary.TryGetValue(newGroup, out dicSubChains))
            {
                return null;
            }

            // Look for subGroup
            if(!dicSubChains.TryGetValue(newsubgroup, out dicItems))
            {
                return null;
            }

            // Look for Item
            if (!dicItems.TryGetValue(newItem, out finalItem))
            {
                return null;
            }

            found = true;
            return finalItem;

        }

        public string[] GetAllItems(string newGroup, string newsubgroup, out bool found)
        {
            found = false;
            List<string> items = new List<string>();
            Dictionary<string, Dictionary<string, JETagItem>> dicSubChains = new Dictionary<string, Dictionary<string, JETagItem>>();

            // Look for group
            if (this.itemDictionary.TryGetValue(newGroup, out dicSubChains))
            {
                Dictionary<string, JETagItem> dicItems = new Dictionary<string, JETagItem>();

                // Look for subGroup
                if (dicSubChains.TryGetValue(newsubgroup, out dicItems))
                {
                    foreach (KeyValuePair<string, JETagItem> pairItems in dicItems)
                    {
                        items.Add(pairItems.Key);
                    }
                    found = true;
                }
            }

            return items.ToArray();
        }

        public String[] GetAllItemsSearch(string newGroup, string subgroup, out bool found, out List<string> groupsMatching, out List<string> subgroupsMatching, bool findBestMatch = false)
        {
            groupsMatching = new List<string>();
            subgroupsMatching = new List<string>();

            groupsMatching.Add(newGroup);

            List<string> items = new List<string>(GetAllItems(newGroup, subgroup, out found));
            if (found)
            {
                return items.ToArray();
            }
            else if (findBestMatch)
            {
                List<string> mGroups = new List<string>(GetAllGroups());
                List<string> mGroupsMatching = new List<string>();

                foreach (string iGroup in mGroups)
                {
                    if (iGroup.StartsWith(newGroup))
                    {
                        mGroupsMatching.Add(iGroup);
                    }
                }

                groupsMatching = mGroupsMatching;

                if (mGroupsMatching.Count == 1)
                {
                    List<string> mSubGroups = new List<string>(GetAllSubGroups(mGroupsMatching[0]));
                    List<string> mSubGroupsMatching = new List<string>();

                    foreach (string iSubGroup in mSubGroups)
                    {
                        if (iSubGroup.StartsWith(subgroup))
                        {
                            mSubGroupsMatching.Add(iSubGroup);
                        }
                    }

                    subgroupsMatching = mSubGroupsMatching;

                    if(mSubGroupsMatching.Count == 1)
                    {
                        items = new List<string>(GetAllItems(mGroupsMatching[0], mSubGroupsMatching[0], out found));
                        if(found)
                        {
                            return items.ToArray();
                        }
                    }
                }

            }

           return items.ToArray();

        }

        public void AddGroup(string newGroup)
        {

            Dictionary<string, Dictionary<string, JETagItem>> dicSubChains = new Dictionary<string, Dictionary<string, JETagItem>>();
         

            // Look for group
            if (!this.itemDictionary.TryGetValue(newGroup, out dicSubChains))
            {
                this.itemDictionary.Add(newGroup, new Dictionary<string, Dictionary<string, JETagItem>>());
                this.itemDictionary.TryGetValue(newGroup, out dicSubChains);
            }

        }
        public JETagItem AddItem(string newGroup, string newsubgroup, string newItem, int idx)
        {
  
            JETagItem finalItem = new JETagItem { group = newGroup, subGroup = newsubgroup, item = newItem };
            finalItem.mainTag = tag;
            finalItem.idx = idx;

            Dictionary<string, Dictionary<string, JETagItem>> dicSubChains = new Dictionary<string, Dictionary<string, JETagItem>>();
            Dictionary<string, JETagItem> dicItems = new Dictionary<string, JETagItem>();

            // Look for group
            if(!this.itemDictionary.TryGetValue(newGroup, out dicSubChains))
            {
                this.itemDictionary.Add(newGroup, new Dictionary<string, Dictionary<string,JETagItem>>());
                this.itemDictionary.TryGetValue(newGroup, out dicSubChains);
            }

            // Look for subGroup
            if (!dicSubChains.TryGetValue(newsubgroup, out dicItems))
            {
                dicSubChains.Add(newsubgroup, new Dictionary<string,JETagItem>());
                dicSubChains.TryGetValue(newsubgroup, out dicItems);
            }

            // Look for Item
            JETagItem itemContainer;
            if (dicItems.TryGetValue(newItem, out itemContainer))
            {
                finalItem.itemHasAConflictingName = true;
                Debug.LogError("Error reading the following tag, it has already been added "+newGroup+"\\"+newsubgroup+"\\"+newItem);
            }
            else
            {
                dicItems.Add(newItem, finalItem);
            }

            return finalItem;

        }

         
    }

    static TagChain[] _tags = null;
    public static TagChain[] Tags
    {
        get
        {
            if(_tags != null)
            {
                return (_tags);
            }
            else
            {
                mainTags = Enum.GetNames(typeof(MainTags));

                int mTagAmt = mainTags.Length;
                _tags = new TagChain[mTagAmt];

                for (int i = 0; i < mTagAmt; i++)
                {
                    _tags[i] = new TagChain();
                }


                LoadData();
                return (_tags);
            }
        }
    }

    public static TagChain GetTags(MainTags tag, bool forceRead = false)
    {

        if (forceRead)
        {
            initialized = false;
            _tags = null;
        }

       
        return Tags[(int)tag];
    }

    public static List<JETagItem> allItemsRead = new List<JETagItem>();
    public static Dictionary<int, JETagItem> dicAllItems = new Dictionary<int, JETagItem>();

    public static JETagItem GetItem(int idx)
    {
        JETagItem output;
        dicAllItems.TryGetValue(idx, out output);
        return output;
    }

    public static void AddItem(MainTags tag, string newGroup, string newsubgroup, string currentItem, string newItem, bool addPost=true)
    {
        int index = 0;
        foreach(JETagItem item in allItemsRead)
        {
            if(item.mainTag == tag && item.group == newGroup && item.subGroup == newsubgroup && item.item == currentItem)
            {
                JETagItem newTag = new JETagItem();
                newTag.mainTag = item.mainTag;
                newTag.group = item.group;
                newTag.subGroup = item.subGroup;
                newTag.item = newItem;

                if (addPost)
                {
                    index++;
                }

                allItemsRead.Insert(index, newTag);
                break;
            }
            index++;
        }

        UpdateDictionary();

    }

    public static JETagItem GetItem(MainTags tag, string newGroup, string newsubgroup, string newItem)
    {
        bool found;
        return GetTags(tag).GetItem(newGroup, newsubgroup, newItem, out found);
    }

    public static void UpdateDictionary()
    {

        dicAllItems.Clear();
        foreach (JETagItem item in allItemsRead)
        {
            if (!dicAllItems.ContainsKey(item.idx))
            {
                dicAllItems.Add(item.idx, item);
            }
        }
    }

   
#if UNITY_EDITOR

	private void OnValidate()
    {
        GetTags(MainTags.items, forceReadFile);
        forceReadFile = false;
    }
#endif    
    public static string resourceFile = "Tags/GeneratedAssets/tags";
    private static string xmlHeader = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<root>";
    static bool initialized = false;
    static bool updateXMLWithIDs = false;
    static string [] mainTags;

    static public void LoadData()
    {
        LoadResources();
    }
	

    void Start()
    {
        initialized = false;
        _tags = null;
        TagChain[] tags = Tags;
    }

    // Load the resources once if we have not yet done s
    static void LoadResources()
    {
        if (initialized)
        {
            return;
        }
        allItemsRead.Clear(); 
      
        int mTagAmt = Enum.GetValues(typeof(MainTags)).Length;

        // Initialize all the tags to create empty chains
        for (int itag = 0; itag < mTagAmt; itag++)
        {
            _tags[itag].ClearAndSet((MainTags)itag);

        }

        // get the xml file
        TextAsset xmlFile = Resources.Load(resourceFile) as TextAsset;

        // Check the file is not empty
        if (!xmlFile)
        {
            Debug.LogError("ERROR: Language file:" + resourceFile + ".txt could not be found!");
            initialized = true;
            return;
        }
        int EndOfxsdSchemaTag = "</xsd:schema>".Length;

        // ignore everything till the end of the xsd schema
        string xmlData = xmlFile.text;
        int xmlContentStart = xmlData.IndexOf("</xsd:schema>");
        xmlContentStart += EndOfxsdSchemaTag;
        string xmlDataWithoutXSD = xmlData.Substring(xmlContentStart);

        // add a replace xml heading
        xmlDataWithoutXSD = xmlHeader + xmlDataWithoutXSD;

        System.Xml.XmlReader reader = System.Xml.XmlReader.Create(new System.IO.StringReader(xmlDataWithoutXSD));

        // read the file and build the dictionary chains
        ReadElements(reader);
        reader.Close();

        // Update the dictionary
        UpdateDictionary();

        // mark as initialized
        initialized = true;
    }

    static void ReadElements(System.Xml.XmlReader reader)
    {
        // Parse the file and display each of the nodes.
        try
        {
            while (reader.Read())
            {

                switch (reader.NodeType)
                {

                    case System.Xml.XmlNodeType.Element:
                        if (reader.Name == "d")
                        {
                            ReadDataMainTag(reader);
                        }
                        break;
                }
            }
        }
        catch (Exception e)
        {
            // this is just a dirty fix when reading the end of files
            // for some reason it gets called multiple times during then end of a file
            // causing the app to crash
            if (!reader.EOF)
            {
                Debug.Log("Parsed Tag File " + e.Message + " Reader: " + reader.Name);
            }
        }
    }

    static void ReadDataMainTag(System.Xml.XmlReader reader)
    {
        string identifier = "ERROR";

        // check the first level and make sure it's a d-tag
        if (reader.HasAttributes)
        {
            while (reader.MoveToNextAttribute())
            {
                if (reader.Name == "mt")
                {
                    identifier = reader.Value;
                }
            }
        }

        // select active sub chain based on the main tag
        TagChain currentTagChain = null;
        foreach (TagChain tc in _tags)
        {
            if (identifier == tc.tagName)
            {
                currentTagChain = tc;
                break;
            }
        }

        // move to bottom element
        // if the above succeeded "should be true"
        reader.MoveToElement();

        // iterate through the siblings
        bool endReached = false;
        string groupName = string.Empty;
        do
        {
            switch (reader.NodeType)
            {
                case System.Xml.XmlNodeType.Element:
                    if (reader.Name != "d")
                    {
                        groupName = reader.Name;
                        ReadDataSubGroupTag(reader, currentTagChain, groupName);
                    }
                    break;
                case System.Xml.XmlNodeType.EndElement:
                    if (reader.Name == "d")
                    {
                        endReached = true;
                    }
                    break;

            }

        } while (!endReached && reader.Read());

    }


    static void ReadDataSubGroupTag(System.Xml.XmlReader reader, TagChain activeMainTag, string groupName)
    {
        // Move to contents of the group, selects items inside
        reader.Read();
        bool endReached = false;
        string itemName = string.Empty;
        do
        {
            switch (reader.NodeType)
            {
                case System.Xml.XmlNodeType.Element:
                    itemName = reader.Name;
                    break;


                case System.Xml.XmlNodeType.Text:
                    if (!string.IsNullOrEmpty(reader.Value))
                    {
                        string[] tagNames = reader.Value.Split(new string[] { "\r\n", "\n", "\t" }, StringSplitOptions.None);
                        foreach(string item in tagNames)
                        {
                            if (!string.IsNullOrEmpty(item) && item != "\t" && item.Length > 1)
                            {
                                // check to see if we have a number beside this tag
                                string[] tag = item.Split(';');
                                int involventNumber = -1;
                                string itemValue = string.Empty;

                                // if we did not find an involvent id
                                if(tag.Length <= 1 || !int.TryParse(tag[1], out involventNumber) || involventNumber == -1)
                                {
                                    // add the full item name
                                    if (tag.Length > 1)
                                    {
                                        itemValue = tag[0];
                                    }
                                    else
                                    {
                                        itemValue = item;
                                    }

                                    
                                    involventNumber =  (groupName + itemName + itemValue).GetHashCode();
                                    updateXMLWithIDs = true;
                                }else
                                {
                                    itemValue = tag[0];
                                }



                                allItemsRead.Add( activeMainTag.AddItem(groupName, itemName, itemValue, involventNumber));
                            }
                        }

                    }
                    break;
                case System.Xml.XmlNodeType.EndElement:
                    if (reader.Name == groupName)
                    {
                        endReached = true;
                    }
                    break;


            }

        } while (!endReached && reader.Read());
    }

}
