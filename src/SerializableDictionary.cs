/*
 * Lets Unity serialize dictionaries by mirroring entries into two lists. OnBeforeSerialize copies
 * each pair into keys and values, and OnAfterDeserialize rebuilds the dictionary from them by
 * index. Two closed subclasses, string to int-list wrapper and int to string, give Unity concrete
 * types it can serialize.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

[Serializable()]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
{
    [SerializeField]
    private List<TKey> keys = new List<TKey>();
    [SerializeField]
    private List<TValue> values = new List<TValue>();
    
    public void OnBeforeSerialize()
    {
        keys.Clear();
        values.Clear();
        foreach(KeyValuePair<TKey, TValue> pair in this)
        {
            keys.Add(pair.Key);
            values.Add(pair.Value);
        }
    }
    
    public void OnAfterDeserialize()
    {
        this.Clear();
        
        // Unequal counts mean pairing by index would be wrong.
        if(keys.Count != values.Count)
            throw new Exception(string.Format("there are {0} keys and {1} values after deserialization. Make sure that both key and value types are serializable.", keys.Count, values.Count));
            
        // Add throws on a duplicate key.
        for(int i = 0; i < keys.Count; i++)
            this.Add(keys[i], values[i]);
    }
}


[Serializable()]
public class SerializableDictionaryList{
	public List<int> list = new List<int>();
}

[Serializable()]
public class SerializableDictionaryOfStringListInt : SerializableDictionary<string, SerializableDictionaryList>
{
	public SerializableDictionaryOfStringListInt() : base() {}
}

[Serializable()]
public class SerializableDictionaryOfIntString : SerializableDictionary<int, string>
{
	public SerializableDictionaryOfIntString() : base() {}
}
