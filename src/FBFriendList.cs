/*
 * Keeps one shared map from friend ID to display name, ordered by ID. FBHelper's friend request
 * callback clears and refills it. Callers read a name by ID, or take a copy of the IDs in key
 * order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;

public class FBFriendList
{
    private static FBFriendList _instance;
    private SortedDictionary<string, string> friends = new SortedDictionary<string, string>();


    private FBFriendList() { }

    public static FBFriendList Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new FBFriendList();
            }

            return _instance;
        }
    }

    public void Clear()
    {
        friends.Clear();
    }

    public void Add(string pID, string pName)
    {
        // A repeated ID overwrites the earlier name instead of throwing.
        friends[pID] = pName;
    }

    public string GetName(string pID)
    {
        string result;
        if (friends.TryGetValue(pID, out result) == true)
        {
            return result;
        }
        else
        {
            // An unknown ID gives an empty string, not null.
            return string.Empty;
        }
    }

    public List<string> GetIDList()
    {
        return new List<string>(friends.Keys);
    }
}
