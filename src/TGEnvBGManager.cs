/*
 * Builds a textured background quad at the far end of the main camera's view whenever TGEnvSystem
 * reports a new time of day, and picks the texture by that time of day. The quad is parented to
 * the camera and sized from the field of view and screen aspect to cover the view. Its mesh is
 * destroyed before each rebuild and on destroy. A static weak reference exposes the latest
 * awakened instance without keeping it alive.
 */
using UnityEngine;
using System;

public class TGEnvBGManager : MonoBehaviour
{
	// Texture For Each TimeOfDay
	public Texture2D[]          TOGBGTextures;

    public Material             EnvBGMaterial;

	private Mesh 				BGMesh;

    private static WeakReference s_Instance = new WeakReference(null);

    void Awake()
    {
		s_Instance.Target   = this;

		TGEnvSystem.OnTODChanged	+= onTODChanged;
    }

	void onTODChanged(TGEnvSystem.TimeOfDay TOD)
	{
		CreateEnvBGObject(TOD);
	}

	void OnDestroy()
	{
		// The event is static, so without this it would keep calling into a destroyed component.
		TGEnvSystem.OnTODChanged	-= onTODChanged;

		if ( BGMesh ) {
			DestroyImmediate(BGMesh);
		}
		BGMesh = null;
	}

	void CreateEnvBGObject(TGEnvSystem.TimeOfDay TOD)
	{
		if ( BGMesh ) {
			DestroyImmediate(BGMesh);
		}
		BGMesh = null;

		// Only the field, dungeon field, massive dungeon field and town scenes get a background.
		if ( TGSceneManager.Instance.GetCurrentScene() != TGSceneManager.TGScene.TG_FIELD 
			&& TGSceneManager.Instance.GetCurrentScene() != TGSceneManager.TGScene.TG_DUNGEONFIELD 
			&& TGSceneManager.Instance.GetCurrentScene() != TGSceneManager.TGScene.TG_MASSIVEDUNGEONFIELD 
			&& TGSceneManager.Instance.GetCurrentScene() != TGSceneManager.TGScene.TG_TOWN)
			return;

		if ( Camera.main == null )
			return;

		const float MULTIPLIER		= 1.0f;

		float fovWHalf              = Camera.main.fieldOfView * 0.5f;
		float screenRatio			= (float) Screen.width/(float) Screen.height;

		// Frustum height at distance d is 2·tan(fov/2)·d; with fov 60 and a far plane of 102, this
		// gives about 115.5 at distance 100.
		float tan                 	= 2 * Mathf.Tan(fovWHalf * Mathf.Deg2Rad) * (Camera.main.farClipPlane - 2.0f) * MULTIPLIER;

		float tanV 					= tan; 
		float tanH 					= tan * screenRatio;

		Vector3 top					= Vector3.forward * (Camera.main.farClipPlane - 1);

		GameObject bg 				= new GameObject("EnbBG", new System.Type[] {typeof(MeshRenderer), typeof(MeshFilter)});
		bg.transform.parent         = Camera.main.transform;
		bg.transform.localPosition  = Vector3.zero;
		bg.transform.localRotation  = Quaternion.identity;
		bg.transform.localScale     = Vector3.one;
		EnvBGMaterial.mainTexture	= TOGBGTextures[(int)TOD];
		bg.GetComponent<MeshRenderer>().sharedMaterial      = EnvBGMaterial;

		BGMesh 						= new Mesh();

		Vector3 [] vertices			= new Vector3[4];
		// Each corner extends one unit past half the frustum size, so the quad's edges stay out of
		// view.
		vertices [0]				= top + new Vector3(-tanH*0.5f - 1.0f,  tanV*0.5f + 1.0f, 0.0f);
		vertices [1]				= top + new Vector3(-tanH*0.5f - 1.0f, -tanV*0.5f - 1.0f, 0.0f);
		vertices [2]				= top + new Vector3( tanH*0.5f + 1.0f,  tanV*0.5f + 1.0f, 0.0f);
		vertices [3]				= top + new Vector3( tanH*0.5f + 1.0f, -tanV*0.5f - 1.0f, 0.0f);

		BGMesh.vertices				= vertices;

		Vector2 [] uv				= new Vector2[4];
		uv[0]						= new Vector2(0f, 1f);
		uv[1]						= new Vector2(0f, 0f);
		uv[2]						= new Vector2(1f, 1f);
		uv[3]						= new Vector2(1f, 0f);
		BGMesh.uv					= uv;

		int [] triangles			= new int[6];
		triangles[0]				= 0;
		triangles[1]				= 2;
		triangles[2]				= 1;

		triangles[3]				= 1;
		triangles[4]				= 2;
		triangles[5]				= 3;
		BGMesh.triangles			= triangles;

		bg.GetComponent<MeshFilter>().sharedMesh   = BGMesh;
	}

    public static TGEnvBGManager Instance
    {
        get
        {
            return (TGEnvBGManager)s_Instance.Target;
        }
    }
}
