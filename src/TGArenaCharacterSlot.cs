/*
 * Shows one character in an arena slot and reports clicks and long presses on it. SetInfo stores
 * the character and hides the slot when given null; otherwise it shows the slot and calls Refresh,
 * which reads the stored character's table rows for the icon, level and rarity background.
 * Pressing starts a coroutine, started by name, that calls OnHold after about 0.75 seconds of
 * frames, and releasing stops it.
 */
using UnityEngine;
using System.Collections;

internal class TGArenaCharacterSlot : MonoBehaviour
{
    public int SlotIndex = -1;
	public UISprite CharIcon;
    public UISprite SpriteLevel;
    public UILabel LabelLevel;
    public UILabel LabelUpgrade;

    public delegate void ClickDelegate(long InIndex);
    public ClickDelegate OnClickDelegate;

    private TGCharacterInfo	CharacterInfo;

	private void Awake ()
	{
	}

    private void OnClick()
    {
        // Passes this slot's SlotIndex, which stays -1 until it is set, widened to long for the
        // delegate.
        OnClickDelegate(SlotIndex);
    }

    private IEnumerator CheckHold()
    {
        // Adds up frame deltas until 0.75 seconds have passed, so a release before then stops the
        // coroutine through OnReleased and OnHold never runs.
        float _accumTime = .0f;

        while (_accumTime < .75f)
        {
            _accumTime += Time.deltaTime;

            yield return TGUtil.WaitForEndOfFrame;
        }

        OnHold();
        yield break;
    }

    public void OnPressed()
    {
        // Started by name so that OnReleased can stop it with StopCoroutine using the same string.
        StartCoroutine("CheckHold");
    }

    public void OnReleased()
    {
        StopCoroutine("CheckHold");
    }

    private void OnHold()
    {
    }

	public void SetInfo (TGCharacterInfo InCharacterInfo)
    {
        CharacterInfo = InCharacterInfo;

        if (InCharacterInfo == null)
            gameObject.SetActive(false);
        else
        {
            gameObject.SetActive(true);
            Refresh();
        }
	}

    public void Refresh()
    {
        ((Component)SpriteLevel).gameObject.SetActive(true);
        ((Component)CharIcon).gameObject.SetActive(true);
        
        // Needs SetInfo to have stored a non-null character first; the prefab key in the
        // character's row picks the square icon sprite.
        CharIcon.spriteName = TGCharprefabsTable.Instance.GetCharPrefab(TGCharsTable.Instance.GetCharacter(CharacterInfo.CharacterID).CharPrefab).IconSquare;
        LabelUpgrade.text = string.Empty;
        LabelLevel.text = CharacterInfo.Level.ToString();
        SpriteLevel.spriteName = TGUtil.GetRarityLevelBG(TGCharsTable.Instance.GetCharacter(CharacterInfo.CharacterID).Rarity);
    }
}
