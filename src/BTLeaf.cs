/*
 * Leaf node with a per-node key/value store, so a runnable can keep state across calls by casting
 * its node argument to BTLeaf and using Get and Set.
 */
using System.Collections.Generic;
using System;

public class BTLeaf : BTNode
{
    private Dictionary<string, object> mDict = new Dictionary<string, object>();

    public BTLeaf(Func<BTNode, float, BTState> r) : base(r)
    {

    }

    /// <summary>
    /// Returns defaultValue when the key is absent or the stored object is not a T. For example,
    /// Get("i", 0) on a stored long returns 0, not the long.
    /// </summary>
    public T Get<T>(string key,T defaultValue = default)
    {
        if (mDict.ContainsKey(key))
        {
            object obj = mDict[key];
            if (obj is T)
            {
                return (T)obj;
            }
        }

        return defaultValue;
    }

    /// <summary>
    /// Adds the key the first time and overwrites it after that, so repeated Set calls never throw
    /// on a duplicate key.
    /// </summary>
    public void Set(string key,object value)
    {
        if (!mDict.ContainsKey(key))
        {
            mDict.Add(key, value);
            return;
        }
        mDict[key] = value;
    }
}
