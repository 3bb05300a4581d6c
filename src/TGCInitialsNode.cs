/*
 * Sets up the stage for a cinematic. At load time it preloads a background prefab, or the town or
 * field scenery with its lightmaps. At play time it moves the cinematic root, spawns the
 * background, switches the BGM and then plays its children. A background prefab name takes
 * precedence over TownIndex, which takes precedence over FieldIndex, in both Play and
 * LoadRelAsset. The spawned background is kept in BackgroundObject so that Stop can destroy it.
 */
using System.Xml;
using System.Collections;
using UnityEngine;

public class TGCInitialsNode : TGCinematicNode {

	public GameObject BackgroundObject;
	public int BGMIndex = -1;

	public string BackGroundPrefab = string.Empty;
	public Vector3 CinematicPos = Vector3.zero;
	public int TownIndex = -1;
	public int FieldIndex = -1;
	
	public override void ParseXml(XmlNode node) {
		base.ParseXml( node );
		BGMIndex = GetInt( "BGMIndex", -1 );
		TownIndex = GetInt( "TownIndex", -1 );
		FieldIndex = GetInt( "FieldIndex", -1 );
		CinematicPos = GetVector3( "CinematicPos" );
		BackGroundPrefab = GetString( "BackGroundPrefab", string.Empty );
	}
	
	public override IEnumerator Play() {
		// Returns without any setup when no manager exists or when TGCinematic.Play has not raised
		// the shared playing flag.
		if (TGCinematicManager.Instance == null || !TGCinematic.isPlaying) { yield break; }
		
		TGCinematicManager.Instance.CinematicRoot.transform.position = CinematicPos;
		
		if (!string.IsNullOrEmpty(BackGroundPrefab)) {
			// The same path and asset type were fetched with LoadAsync in LoadRelAsset during
			// TGCinematic.Load; this synchronous call reads it back.
			GameObject Prefab = TGLoader.Load(BackGroundPrefab, "prf") as GameObject;
			if (Prefab) {
				BackgroundObject = GameObject.Instantiate(Prefab);
				// The background is parented to the root at its local origin, so it sits at the
				// CinematicPos set above.
				BackgroundObject.transform.parent = TGCinematicManager.Instance.CinematicRoot.transform;
				BackgroundObject.transform.localPosition = Vector3.zero;
			}
		}
		else if (TownIndex != -1) {
			if (TGTown.Instance) {
			}
		}
		else if (FieldIndex != -1) {
			if (TGField.Instance) {
			}
		}
		
		if (BGMIndex != -1) {
			TGBgmsTable.BGM bgmdata = TGBgmsTable.Instance.GetBGM( BGMIndex );
			TGSoundManager.Instance.ChangeBGM(bgmdata.Index);
		}
				
		yield return TGCinematicManager.Instance.StartCoroutine( PlayBaseRoutine() );
	}
	
	public override void  Stop() {
		base.Stop();
		if (BackgroundObject) {
			GameObject.Destroy(BackgroundObject);
		}
	}
	
	// 불러와야 할 정보 유무.
	public override bool NeedLoadAsset() {
		if (base.NeedLoadAsset()) {
			return true;
		}

		// A named background prefab counts as needing a load without any check that the asset
		// exists.
		if (!string.IsNullOrEmpty(BackGroundPrefab)) {
			return true;
		}
		else if (TownIndex != -1) {
			TGTownsTable.Town tempTownTable = TGTownsTable.Instance.GetTown( TownIndex );
			if (tempTownTable != null) {
				return true;
			}
		}
		// This is checked even when TownIndex is set, and is true when the field row exists.
		if (FieldIndex != -1) {
			TGFieldsTable.Field tempFieldTable = TGFieldsTable.Instance.GetField( FieldIndex );
			if (tempFieldTable != null) {
				return true;
			}
		}
		
		return false;
	}

	public override IEnumerator LoadRelAsset() {
		// Child assets are loaded first, then this node's own scenery.
		yield return LoadRelAssetBase();
		
		if (!string.IsNullOrEmpty(BackGroundPrefab)) {
			yield return TGLoader.LoadAsync(BackGroundPrefab, "prf", TGLoader.AssetType.VOLITILE);
		}
		else if (TownIndex != -1) {
			TGTownsTable.Town TownTable = TGTownsTable.Instance.GetTown( TownIndex );
			if (TownTable == null) { yield break; }
			
			// Loads LightMapTextureCnt day lightmaps one after another. With a Prefab value of
			// Harbor, the first path is Textures/LightMaps/Towns/Harbor/Day/Lightmap-0_comp_light.
			for( int i = 0; i < TGLightMapDataHandler.LightMapTextureCnt; i++ ) {
				yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("Textures/LightMaps/Towns/" + TownTable.Prefab + "/Day/Lightmap-" + i.ToString() + "_comp_light", "tex", TGLoader.AssetType.VOLITILE));
			}
			
			yield return TGLoader.LoadAsync("Models/Environment/Town/" + TownTable.Prefab, "prf", TGLoader.AssetType.VOLITILE);

		}
		else if (FieldIndex != -1) {
			TGFieldsTable.Field FieldTable = TGFieldsTable.Instance.GetField( FieldIndex );
			if (FieldTable == null) { yield break; }
			
			for( int i = 0; i < TGLightMapDataHandler.LightMapTextureCnt; i++ ) {
				yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("Textures/LightMaps/Fields/" + FieldTable.Prefab + "/Day/Lightmap-" + i.ToString() + "_comp_light", "tex", TGLoader.AssetType.VOLITILE));
			}
			
			yield return TGLoader.LoadAsync("Models/Environment/Field/" + FieldTable.Prefab, "prf", TGLoader.AssetType.VOLITILE);
			// Fields also load a companion prefab named with a NodeSet suffix.
			yield return TGLoader.LoadAsync("Models/Environment/Field/" + FieldTable.Prefab + "NodeSet", "prf", TGLoader.AssetType.VOLITILE);
		}
	}
}
