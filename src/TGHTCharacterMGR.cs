/*
 * Spawns and tracks the hero figures of the holy town. LoadChars rebuilds the free-position list
 * and returns early if no position is free; otherwise it shuffles the hero list of the current
 * town. It then creates heroes one per frame until the list ends, MAXHEROESCOUNT heroes are
 * placed, or free positions run out, reporting progress to the loader callback after each. Each
 * created hero is keyed by ID in ListCharacters, placed on a free grid cell, given sprite data and
 * started on a first wandering leg.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TGHTCharacterMGR : MonoBehaviour 
{
    public const int MAXHEROESCOUNT = 7;
    #region Instance
    /// <summary>
    /// Being weak, this reference makes Instance return null once the manager object has been
    /// collected; it is only set in Awake.
    /// </summary>
    private static System.WeakReference s_Instance = new System.WeakReference(null);
    public static TGHTCharacterMGR Instance { get { return (TGHTCharacterMGR)s_Instance.Target; } }

    #endregion

    #region Member && Properties
    private GameObject CharacterPrefab;

    [System.NonSerialized, HideInInspector]
    public Dictionary<long, TGHTCharacter> ListCharacters = new Dictionary<long, TGHTCharacter>();
    #endregion

    #region Functions

    void Awake()
    {
        s_Instance.Target = this;
    }
    /// <summary>
    /// Has to finish before any CreateNPCHeroes call, since those instantiate CharacterPrefab. The
    /// asset is loaded asynchronously first and then fetched synchronously.
    /// </summary>
    public IEnumerator InitCharacterPrefab()
    {
        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("TogData/Town/HTCharacter", "prf", TGLoader.AssetType.VOLITILE));
        CharacterPrefab = TGLoader.Load("TogData/Town/HTCharacter", "prf") as GameObject;
    }

    /// <summary>
    /// Both branches run an in-place Fisher–Yates shuffle: position i swaps with a random index
    /// from i to n−1. The shuffle reorders the shared list itself, not a copy.
    /// </summary>
    private void SortHeroes()
    {
        if (TGHolyTownManager.Instance.IsFriendTown())
        {
            //shuffle

            int n =  TGHolyTownManager.Instance.FriendHeroes.Count;
            System.Random rnd = new System.Random();
            List<int> FriendHeroes = TGHolyTownManager.Instance.FriendHeroes;
            for (int i = 0; i < n; i++)
            {
                int j = (rnd.Next(n - i)) + i;
                var temp = FriendHeroes[i];
                FriendHeroes[i] = FriendHeroes[j];
                FriendHeroes[j] = temp;
            }
        }
        else
        {        
            //shuffle

            int n = TGHeroes.Instance.Heroes.Count;
            System.Random rnd = new System.Random();
            List<TGHeroes.TGHeroSlot> NewCurHeroes = TGHeroes.Instance.Heroes;
            for (int i = 0; i < n; i++)
            {
                int j = (rnd.Next(n - i)) + i;
                var temp = NewCurHeroes[i];
                NewCurHeroes[i] = NewCurHeroes[j];
                NewCurHeroes[j] = temp;
            }

            List<TGHeroes.TGHeroSlot> curHeroes = TGHeroes.Instance.Heroes;
            // Because false sorts before true, heroes other than the reverence hero come first,
            // and within each group non-training heroes come before training ones. The shuffle
            // only varies the order among equal heroes insofar as the sort keeps it.
            curHeroes.Sort((TGHeroes.TGHeroSlot x, TGHeroes.TGHeroSlot y) =>
            {
                bool isXReverence  = ( TGHolyTownManager.Instance.ReverenceChars == x.SpawnID ? true : false );
                bool isYReverence = (TGHolyTownManager.Instance.ReverenceChars == y.SpawnID ? true : false);
                if (isYReverence != isXReverence)
                {
                    return isXReverence.CompareTo(isYReverence);
                }

                bool isXTraining = (TGHolyTownManager.Instance.TrainingChars.Contains(x.SpawnID));
                bool isYTraining = (TGHolyTownManager.Instance.TrainingChars.Contains(y.SpawnID));
                return isXTraining.CompareTo(isYTraining); 
            });
        }
    }

	/// <summary>
	/// If no free position exists after rebuilding the list, no hero is created and the callback is
	/// never called.
	/// </summary>
	public IEnumerator LoadChars(TGLoader.LoadingCallback callback)
    {
        TGHolyTownManager.Instance.InitCanCreatePos();
        
        if (TGHolyTownManager.Instance.CanPosCount() == 0)
        {
            yield break;
        }

        // get hero info
        SortHeroes();

        // Create HolyTown Heroes
        yield return StartCoroutine(CreateHolyTownHeroes(callback));
    }

    /// <summary>
    /// Progress is (i+1) divided by the hero count, or by 7 when there are more heroes than the
    /// cap. For example, 10 heroes give 1/7 after the first and 3 heroes give 1/3. The loop also
    /// stops once the placed count reaches CanPosCount.
    /// </summary>
    private IEnumerator CreateHolyTownHeroes(TGLoader.LoadingCallback callback)
    {
        if (TGHolyTownManager.Instance.IsFriendTown())
        {
            for (int i = 0; i < TGHolyTownManager.Instance.FriendHeroes.Count && ListCharacters.Count < MAXHEROESCOUNT && ListCharacters.Count < TGHolyTownManager.Instance.CanPosCount(); ++i)
            {
                yield return CreateNPCHeroes(TGHolyTownManager.Instance.FriendHeroes[i]);

                if (TGHolyTownManager.Instance.FriendHeroes.Count > MAXHEROESCOUNT)
                {
                    callback((i + 1) / 7.0f);
                }
                else
                {
                    callback( (i+1) / (float)TGHolyTownManager.Instance.FriendHeroes.Count);
                }

                yield return TGUtil.WaitForEndOfFrame;
            }
        }
        else
        {
            for (int i = 0; i < TGHeroes.Instance.Heroes.Count && ListCharacters.Count < MAXHEROESCOUNT && ListCharacters.Count < TGHolyTownManager.Instance.CanPosCount(); ++i)
            {
                yield return CreateNPCHeroes(TGHeroes.Instance.Heroes[i]);

                if (TGHeroes.Instance.Heroes.Count > MAXHEROESCOUNT)
                {
                    callback((i + 1) / 7.0f);
                }
                else
                {
                    callback((i + 1) / (float)TGHeroes.Instance.Heroes.Count);
                }

                yield return TGUtil.WaitForEndOfFrame;
            }
        }
    }

    /// <summary>
    /// Own-town version. It skips a hero already listed and takes a free cell. It instantiates the
    /// prefab on the WorldNode layer with a fixed controller capsule (radius 2, height 5, centre 2
    /// up). It registers the hero before loading its data, so an overlapping call for the same ID
    /// is skipped. It then builds the sprite and starts one wandering leg if a neighbour is free.
    /// </summary>
    public IEnumerator CreateNPCHeroes(TGHeroes.TGHeroSlot HeroSlot)
    {
        if (ListCharacters.ContainsKey(HeroSlot.SpawnID))   yield break;

        int[] pos = TGHolyTownManager.Instance.getCanCreatePos();
        int NPCHeroesPos = TGNavGridHelper.ComposePos(pos[0], pos[1]);

        TGHTCharacter HTCharacters = Instantiate(CharacterPrefab).GetComponent<TGHTCharacter>();
        HTCharacters.gameObject.layer = LayerMask.NameToLayer("WorldNode");
        CharacterController CControllcollider = HTCharacters.gameObject.GetComponent<CharacterController>();
        CControllcollider.radius = 2;
        CControllcollider.height = 5;
        CControllcollider.center = new Vector3(0, 2, 0);


        // The parent is looked up by name under this manager's own transform.
        HTCharacters.transform.parent = this.transform.FindChild("3DRoot");
        HTCharacters._Location = NPCHeroesPos;
        HTCharacters.transform.position = TGHolyTownSystem.Instance.GetHeroesPos(pos[0], pos[1]);
        HTCharacters.CharacterTable = HeroSlot.CharacterInfo.Table;
        HTCharacters.HeroID = HeroSlot.SpawnID;
        TGCharprefabsTable.CharPrefab CharPrefabTable = TGCharprefabsTable.Instance.GetCharPrefab(HTCharacters.CharacterTable.CharPrefab);
        ListCharacters.Add(HTCharacters.HeroID, HTCharacters);
        yield return StartCoroutine(TGLoader.LoadCharacterData(CharPrefabTable, false, false));

        HTCharacters.CreateSprite();
        HTCharacters.UpdateSprite();
        HTCharacters.StartCharacterBase();
        List<Vector2> possible_dir = HTCharacters.GetDirs();

        if (possible_dir.Count > 0) 
        {
            int[] NewGridPos = TGHolyTownSystem.Instance.GetRandomDestPos(pos[0], pos[1], possible_dir);
            HTCharacters.StartCoroutine(HTCharacters.StartFollowNode(TGNavGridHelper.ComposePos(NewGridPos[0], NewGridPos[1]), 5, TGHTCharacter.HeroState.Normal));
        }
    }

    /// <summary>
    /// Friend-town version keyed by character index: it takes the table row from TGCharsTable and
    /// registers the hero only after its data has loaded.
    /// </summary>
    public IEnumerator CreateNPCHeroes(int InCharIndex)
    {
        if (ListCharacters.ContainsKey(InCharIndex)) yield break;

        int[] pos = TGHolyTownManager.Instance.getCanCreatePos();
        int NPCHeroesPos = TGNavGridHelper.ComposePos(pos[0], pos[1]);

        TGHTCharacter HTCharacters = Instantiate(CharacterPrefab).GetComponent<TGHTCharacter>();
        HTCharacters.gameObject.layer = LayerMask.NameToLayer("WorldNode");
        CharacterController CControllcollider = HTCharacters.gameObject.GetComponent<CharacterController>();
        CControllcollider.radius = 2;
        CControllcollider.height = 5;
        CControllcollider.center = new Vector3(0, 2, 0);

        HTCharacters.transform.parent = this.transform.FindChild("3DRoot");
        HTCharacters._Location = NPCHeroesPos;
        HTCharacters.transform.position = TGHolyTownSystem.Instance.GetHeroesPos(pos[0], pos[1]);
        HTCharacters.CharacterTable = TGCharsTable.Instance.GetCharacter(InCharIndex);
        HTCharacters.HeroID = InCharIndex;
        TGCharprefabsTable.CharPrefab CharPrefabTable = TGCharprefabsTable.Instance.GetCharPrefab(HTCharacters.CharacterTable.CharPrefab);

        yield return StartCoroutine(TGLoader.LoadCharacterData(CharPrefabTable, false, false));
        ListCharacters.Add(HTCharacters.HeroID, HTCharacters);
        HTCharacters.CreateSprite();
        HTCharacters.UpdateSprite();
        HTCharacters.StartCharacterBase();
        List<Vector2> possible_dir = HTCharacters.GetDirs();

        if (possible_dir.Count > 0)
        {
            int[] NewGridPos = TGHolyTownSystem.Instance.GetRandomDestPos(pos[0], pos[1], possible_dir);
            HTCharacters.StartCoroutine(HTCharacters.StartFollowNode(TGNavGridHelper.ComposePos(NewGridPos[0], NewGridPos[1]), 5, TGHTCharacter.HeroState.Normal));
        }
    }

    /// <summary>
    /// Each sprite frame depends on the camera heading, so this re-evaluates the sprite of every
    /// spawned hero.
    /// </summary>
    public void HeroesUpdateSprite()
    {
        var enumator = ListCharacters.GetEnumerator();

        while(enumator.MoveNext())
        {
            enumator.Current.Value.UpdateSprite();
        }
    }
    #endregion
}
