using System;
using System.Collections.Generic;

/// <summary>
/// A dictionary that components keep as a serialized field; derived classes pick the key and value
/// types.
/// </summary>
[Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
{
}
