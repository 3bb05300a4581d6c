// Stands in for NGUI (a Unity UI library no registry serves): the widgets. They keep their state
// (colour, alpha, sprite and texture, size, depth) and the layout sizes that the game computes
// with; nothing is drawn. A widget under a panel that has a material or texture gets a draw-call
// record on the frame after it changes, a frame late as the code expects.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of widgets and panels: something with an alpha inside the UI tree.
/// </summary>
public abstract class UIRect : MonoBehaviour
{
	public abstract float alpha { get; set; }

	/// <summary>
	/// The nearest UIRect above this one in the hierarchy.
	/// </summary>
	public UIRect parent
	{
		get
		{
			for (Transform t = transform.parent; t != null; t = t.parent)
			{
				UIRect r = t.GetComponent<UIRect>();
				if (r != null) return r;
			}
			return null;
		}
	}
}

public class UIWidget : UIRect
{
	/// <summary>
	/// Where the widget's position sits on its top edge.
	/// </summary>
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
	}

	/// <summary>
	/// Called with the draw call's material each frame the widget has one.
	/// </summary>
	public System.Action<Material> onRender;

	Color mColour;
	Pivot mPivot;
	int mWidth;
	int mHeight;
	int mDepth;
	bool mChanged = true;
	UIDrawCall mDrawCall;
	Material mDrawnFrom;

	public virtual Color color
	{
		get { return mColour; }
		set
		{
			if (mColour == value) return;
			mColour = value;
			MarkAsChanged();
		}
	}

	public override float alpha
	{
		get { return mColour.a; }
		set { color = new Color(mColour.r, mColour.g, mColour.b, value); }
	}

	public Pivot pivot
	{
		get { return mPivot; }
		set
		{
			if (mPivot == value) return;
			mPivot = value;
			MarkAsChanged();
		}
	}

	public int width
	{
		get { return mWidth; }
		set
		{
			value = Mathf.Max(value, 0);
			if (mWidth == value) return;
			mWidth = value;
			MarkAsChanged();
		}
	}

	public int height
	{
		get { return mHeight; }
		set
		{
			value = Mathf.Max(value, 0);
			if (mHeight == value) return;
			mHeight = value;
			MarkAsChanged();
		}
	}

	public int depth
	{
		get { return mDepth; }
		set
		{
			if (mDepth == value) return;
			mDepth = value;
			MarkAsChanged();
		}
	}

	/// <summary>
	/// The panel the widget belongs to: the nearest one on itself or above it.
	/// </summary>
	public UIPanel panel
	{
		get { return GetComponentInParent<UIPanel>(); }
	}

	public UIDrawCall drawCall
	{
		get { return mDrawCall; }
	}

	public virtual Material material { get; set; }
	public virtual Texture mainTexture { get; set; }
	public virtual Shader shader { get; set; }

	/// <summary>
	/// The widget's rectangle in its own space (x, y the lower-left corner): below its position,
	/// which is its top-left corner, the middle of its top edge or its top-right corner.
	/// </summary>
	internal Rect localRect
	{
		get
		{
			float left = mPivot == Pivot.TopLeft ? 0f : mPivot == Pivot.Top ? -mWidth / 2f : -mWidth;
			return new Rect(left, -mHeight, mWidth, mHeight);
		}
	}

	public void MarkAsChanged()
	{
		mChanged = true;
	}

	/// <summary>
	/// Puts the widget on whole pixels.
	/// </summary>
	public virtual void MakePixelPerfect()
	{
		Vector3 pos = transform.localPosition;
		transform.localPosition = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), Mathf.Round(pos.z));
	}

	/// <summary>
	/// Adds the widget's geometry; the base widget has none.
	/// </summary>
	public virtual void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Vector2> uvs2, BetterList<Color32> cols)
	{
	}

	protected virtual void Awake()
	{
	}

	/// <summary>
	/// Runs every frame before the draw call is looked at.
	/// </summary>
	protected virtual void OnUpdate()
	{
	}

	void Update()
	{
		OnUpdate();
	}

	void LateUpdate()
	{
		UIPanel p = panel;
		if (mChanged && (material != null || mainTexture != null) && p != null)
		{
			if (mDrawCall == null)
			{
				mDrawCall = new UIDrawCall();
				p.drawCalls.Add(mDrawCall);
				mDrawCall.finalRenderQueue = p.drawCalls.Count - 1;
			}
			// the draw call draws with its own copy of the widget's material, made anew when that
			// material changes
			if (mDrawCall.dynamicMaterial == null || mDrawnFrom != material)
			{
				mDrawnFrom = material;
				mDrawCall.dynamicMaterial = material != null ? new Material(material) : new Material(shader);
			}
			mDrawCall.dynamicMaterial.mainTexture = mainTexture;
		}
		mChanged = false;
		if (mDrawCall != null && onRender != null) onRender(mDrawCall.dynamicMaterial);
	}

	void OnDisable()
	{
		if (mDrawCall != null)
		{
			UIPanel p = panel;
			if (p != null) p.drawCalls.Remove(mDrawCall);
			mDrawCall = null;
		}
		mChanged = true;
	}
}

/// <summary>
/// What a UIPanel draws a widget with: its place in the panel's drawing order and its material.
/// </summary>
public class UIDrawCall
{
	public int finalRenderQueue;
	public Material dynamicMaterial;

	/// <summary>
	/// Each widget draws with a draw call of its own here.
	/// </summary>
	public int widgetCount
	{
		get { return 1; }
	}
}

/// <summary>
/// A panel of widgets. No clip region is set here (it comes with a scene), so a panel shows all of
/// its content; its clip offset is kept for the code that moves it.
/// </summary>
public class UIPanel : UIRect
{
	// shown in full until faded: TGUIConv reads it before anything sets it
	float mAlpha = 1f;

	public Vector2 clipOffset;
	public int depth;

	public List<UIDrawCall> drawCalls = new List<UIDrawCall>();

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	/// <summary>
	/// The size of the view: with no clip region, the screen.
	/// </summary>
	public Vector2 GetViewSize()
	{
		return new Vector2(Screen.width, Screen.height);
	}

	public float height
	{
		get { return Screen.height; }
	}

	/// <summary>
	/// How far content spanning min..max must move to sit in the view: never, as nothing clips it.
	/// </summary>
	public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
	{
		return Vector3.zero;
	}
}

public class UIBasicSprite : UIWidget
{
	float mFillAmount;

	public float fillAmount
	{
		get { return mFillAmount; }
		set
		{
			value = Mathf.Clamp01(value);
			if (mFillAmount == value) return;
			mFillAmount = value;
			MarkAsChanged();
		}
	}

	public virtual Vector4 border { get; set; }

	/// <summary>
	/// Adds one quad over the widget's rectangle with the outer texture coordinates.
	/// </summary>
	protected void Fill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols, Rect outer, Rect inner)
	{
		Rect r = localRect;
		verts.Add(new Vector3(r.xMin, r.yMin));
		verts.Add(new Vector3(r.xMin, r.yMax));
		verts.Add(new Vector3(r.xMax, r.yMax));
		verts.Add(new Vector3(r.xMax, r.yMin));
		uvs.Add(new Vector2(outer.xMin, outer.yMin));
		uvs.Add(new Vector2(outer.xMin, outer.yMax));
		uvs.Add(new Vector2(outer.xMax, outer.yMax));
		uvs.Add(new Vector2(outer.xMax, outer.yMin));
		Color32 c = color;
		for (int i = 0; i < 4; i++) cols.Add(c);
	}
}

public class UISprite : UIBasicSprite
{
	UIAtlas mAtlas;
	string mName;

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set
		{
			if (mAtlas == value) return;
			mAtlas = value;
			MarkAsChanged();
		}
	}

	public string spriteName
	{
		get { return mName; }
		set
		{
			if (mName == value) return;
			mName = value;
			MarkAsChanged();
		}
	}
}

public class UITexture : UIBasicSprite
{
	// the part of the texture shown (0..1 of it) and the material drawn with: TGUICharIllust
	// reads both fields
	protected Rect mRect;
	protected Material mMat;
	Texture mTexture;
	Shader mShader;

	public override Texture mainTexture
	{
		get { return mTexture != null ? mTexture : (mMat != null ? mMat.mainTexture : null); }
		set
		{
			if (mTexture == value) return;
			mTexture = value;
			MarkAsChanged();
		}
	}

	/// <summary>
	/// A second texture the material samples besides the main one.
	/// </summary>
	public virtual Texture secondTexture { get; set; }

	public override Material material
	{
		get { return mMat; }
		set
		{
			if (mMat == value) return;
			mMat = value;
			MarkAsChanged();
		}
	}

	public override Shader shader
	{
		get { return mMat != null ? mMat.shader : mShader; }
		set
		{
			if (mShader == value) return;
			mShader = value;
			MarkAsChanged();
		}
	}

	public Rect uvRect
	{
		get { return mRect; }
		set
		{
			if (mRect == value) return;
			mRect = value;
			MarkAsChanged();
		}
	}

	/// <summary>
	/// Sizes the widget to the shown part of its texture, then puts it on whole pixels.
	/// </summary>
	public override void MakePixelPerfect()
	{
		Texture tex = mainTexture;
		if (tex != null)
		{
			width = Mathf.RoundToInt(tex.width * mRect.width);
			height = Mathf.RoundToInt(tex.height * mRect.height);
		}
		base.MakePixelPerfect();
	}
}

public class UI2DSprite : UIBasicSprite
{
	Sprite mSprite;

	public Sprite sprite2D
	{
		get { return mSprite; }
		set
		{
			if (mSprite == value) return;
			mSprite = value;
			MarkAsChanged();
		}
	}

	public override Texture mainTexture
	{
		get { return mSprite != null ? mSprite.texture : null; }
	}

	/// <summary>
	/// Sizes the widget to its sprite, then puts it on whole pixels.
	/// </summary>
	public override void MakePixelPerfect()
	{
		if (mSprite != null)
		{
			width = Mathf.RoundToInt(mSprite.rect.width);
			height = Mathf.RoundToInt(mSprite.rect.height);
		}
		base.MakePixelPerfect();
	}
}

/// <summary>
/// A sprite sheet; the sprites' pixels are art this stand-in does not hold.
/// </summary>
public class UIAtlas : MonoBehaviour
{
}

/// <summary>
/// A bitmap font; its glyphs are art this stand-in does not hold.
/// </summary>
public class UIFont : MonoBehaviour
{
}

/// <summary>
/// A renderer (an effect) placed among the widgets by depth.
/// </summary>
public class UIRenderer : MonoBehaviour
{
	public int depth;
}
