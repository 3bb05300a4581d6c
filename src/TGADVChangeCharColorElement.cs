/*
 * An ADV script step that tints one character illustration toward Color over Duration seconds,
 * waits that long, then puts back the illustration's earlier color.
 */
using UnityEngine;
using System.Collections;

public class TGADVChangeCharColorElement : TGADVElement 
{
    
    public int Target = -1;
    public Color Color = Color.white;
    public float Duration;

    private Color ThisOriColor;
	public override IEnumerator Execute()
    {
        if (ParentSystem.NeedSkip)
            yield break;

     
            // Target is 1-based, so Target 1 maps to CharSprites[0]; 0, the default -1, or a value
            // past the array end ends the step without tinting.
            if (Target  - 1 < 0 || Target - 1 >= TGADVSystem.Instance.CharSprites.Length)
                yield break;
       
            GameObject ActiveChar = TGADVSystem.Instance.CharSprites[Target-1].gameObject;
            TGUICharIllust IllustChar = ActiveChar.GetComponent<TGUICharIllust>();
            ThisOriColor = IllustChar.color;

            TweenColor.Begin(ParentSystem.CharSprites[Target-1].gameObject, Duration, Color,false);
            
        

        if (ParentSystem.NeedSkip)
            yield break;

        yield return TGUtil.GetWaitForSeconds(Duration);
        IllustChar.color = ThisOriColor;
    }
      
}
