/*
 * Abstract generic class over a key type and a value type, with no members.
 */
using UnityEngine;

public abstract class DictionaryDrawer<TK, TV>
{
}
