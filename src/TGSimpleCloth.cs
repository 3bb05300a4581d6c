/*
 * Passes the renderer's sprite region to its material as _MainTexUVOffset once at Start,
 * normalized as (xMin, yMin, width, height) within the sprite's texture; renderers without a
 * SpriteRenderer get the full (0, 0, 1, 1).
 */
using UnityEngine;

[AddComponentMenu( "TG/Common/SimpleCloth" )]
public class TGSimpleCloth : MonoBehaviour
{
	void Start()
	{
		SetMainTexUVOffset();
	}

	private void SetMainTexUVOffset()
	{
		SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
		if( spriteRenderer )
		{
			Rect rect = spriteRenderer.sprite.textureRect;
			Texture2D texture = spriteRenderer.sprite.texture;

			// For example, a rect of (64, 128, 32, 32) in a 256 by 256 texture gives (0.25, 0.5,
			// 0.125, 0.125). Reading material gives this renderer its own material instance.
			spriteRenderer.material.SetVector( "_MainTexUVOffset", new Vector4( rect.xMin / texture.width, rect.yMin / texture.height, rect.width / texture.width, rect.height / texture.height ) );
		}
		else
		{
			Renderer mr = GetComponent<Renderer>();
			if( mr )
			{
				mr.material.SetVector( "_MainTexUVOffset", new Vector4( 0.0f, 0.0f, 1.0f, 1.0f ) );
			}
		}
	}



}
