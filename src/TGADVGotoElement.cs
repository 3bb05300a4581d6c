/*
 * An ADV script step that sets the parent system's TargetLine to Target, unless the system is
 * skipping.
 */
using UnityEngine;
using System.Collections;

public class TGADVGotoElement : TGADVElement 
{
    
    public int Target = -1;

	public override IEnumerator Execute()
    {
        if (ParentSystem.NeedSkip)
            yield break;

        ParentSystem.TargetLine = Target;
        
    }
      
}
