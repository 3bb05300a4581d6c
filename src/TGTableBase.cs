/*
 * Base for data tables; subclasses override these empty load and index-rebuild hooks.
 */
using UnityEngine;

public class TGTableBase : ScriptableObject {
    
	public TGTableBase() {}
    
    public virtual void PopulateDataTable() {
    }
    
    public virtual void ResetDictionary() {
    }
}
