// Stands in for NGUI (a Unity UI library no registry serves): the widgets. They keep their state
// (text, colour, alpha, sprite and texture, size, depth) and the layout sizes that the game
// computes with; nothing is drawn. A widget under a panel that has a material or texture gets a
// draw-call record on the frame after it changes, as NGUI builds its draw calls a frame late.
using System.Collections.Generic;
using System.Text;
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
			Transform t = transform.parent;
			while (t != null)
			{
				UIRect r = t.GetComponent<UIRect>();
				if (r != null) return r;
				t = t.parent;
			}
			return null;
		}
	}
}

public class UIWidget : UIRect
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	public delegate void OnRenderCallback(Material mat);

	/// <summary>
	/// Called with the draw call's material each frame the widget has one.
	/// </summary>
	public OnRenderCallback onRender;

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth = 0;

	protected bool mChanged = true;
	UIDrawCall mDrawCall;

	public virtual Color color
	{
		get { return mColor; }
		set
		{
			if (mColor != value)
			{
				mColor = value;
				MarkAsChanged();
			}
		}
	}

	public override float alpha
	{
		get { return mColor.a; }
		set
		{
			Color c = mColor;
			c.a = value;
			color = c;
		}
	}

	public Pivot pivot
	{
		get { return mPivot; }
		set
		{
			if (mPivot != value)
			{
				mPivot = value;
				MarkAsChanged();
			}
		}
	}

	public int width
	{
		get { return mWidth; }
		set
		{
			value = Mathf.Max(value, 0);
			if (mWidth != value)
			{
				mWidth = value;
				MarkAsChanged();
			}
		}
	}

	public int height
	{
		get { return mHeight; }
		set
		{
			value = Mathf.Max(value, 0);
			if (mHeight != value)
			{
				mHeight = value;
				MarkAsChanged();
			}
		}
	}

	public int depth
	{
		get { return mDepth; }
		set
		{
			if (mDepth != value)
			{
				mDepth = value;
				MarkAsChanged();
			}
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
	/// The widget's rectangle in its own space (x, y the lower-left corner), from its pivot and size.
	/// </summary>
	internal Rect localRect
	{
		get
		{
			Vector2 po = PivotOffset(mPivot);
			return new Rect(-po.x * mWidth, -po.y * mHeight, mWidth, mHeight);
		}
	}

	/// <summary>
	/// The pivot as a fraction of the size from the lower-left corner.
	/// </summary>
	static Vector2 PivotOffset(Pivot pv)
	{
		Vector2 v = Vector2.zero;
		if (pv == Pivot.Top || pv == Pivot.Center || pv == Pivot.Bottom) v.x = 0.5f;
		else if (pv == Pivot.TopRight || pv == Pivot.Right || pv == Pivot.BottomRight) v.x = 1f;
		if (pv == Pivot.Left || pv == Pivot.Center || pv == Pivot.Right) v.y = 0.5f;
		else if (pv == Pivot.TopLeft || pv == Pivot.Top || pv == Pivot.TopRight) v.y = 1f;
		return v;
	}

	public virtual void MarkAsChanged()
	{
		mChanged = true;
	}

	/// <summary>
	/// Puts the widget on whole pixels.
	/// </summary>
	public virtual void MakePixelPerfect()
	{
		Vector3 pos = transform.localPosition;
		pos.x = Mathf.Round(pos.x);
		pos.y = Mathf.Round(pos.y);
		pos.z = Mathf.Round(pos.z);
		transform.localPosition = pos;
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
		UIPanel p;
		if (mChanged && (material != null || mainTexture != null) && (p = panel) != null)
		{
			if (mDrawCall == null)
			{
				mDrawCall = new UIDrawCall();
				mDrawCall.widgetCount = 1;
				p.AddDrawCall(mDrawCall);
			}
			// a new material gets a new copy to draw with
			Material source = material;
			if (mDrawCall.dynamicMaterial == null || mDrawCall.baseMaterial != source)
			{
				mDrawCall.baseMaterial = source;
				mDrawCall.dynamicMaterial = source != null ? new Material(source) : new Material(shader);
			}
			mDrawCall.dynamicMaterial.mainTexture = mainTexture;
		}
		mChanged = false;
		if (mDrawCall != null && onRender != null) onRender(mDrawCall.dynamicMaterial);
	}

	protected virtual void OnDisable()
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
/// What a UIPanel draws its widgets with: the render queue and the material in use.
/// </summary>
public class UIDrawCall
{
	public int finalRenderQueue;
	public int widgetCount;
	public Material dynamicMaterial;
	internal Material baseMaterial;
}

public class UIPanel : UIRect
{
	[SerializeField] float mAlpha = 1f;
	[SerializeField] int mDepth = 0;

	/// <summary>
	/// The clipping rectangle: x, y its centre and z, w its size, in the panel's space.
	/// </summary>
	public Vector4 baseClipRegion = Vector4.zero;

	/// <summary>
	/// Moves the clipping rectangle; a scroll view shifts it opposite to the panel's position.
	/// </summary>
	public Vector2 clipOffset = Vector2.zero;

	public int startingRenderQueue = 3000;

	public List<UIDrawCall> drawCalls = new List<UIDrawCall>();

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public Vector4 finalClipRegion
	{
		get { return new Vector4(baseClipRegion.x + clipOffset.x, baseClipRegion.y + clipOffset.y, baseClipRegion.z, baseClipRegion.w); }
	}

	/// <summary>
	/// The size of the clipped area, or of the screen when the panel does not clip.
	/// </summary>
	public Vector2 GetViewSize()
	{
		if (baseClipRegion.z > 0f && baseClipRegion.w > 0f) return new Vector2(baseClipRegion.z, baseClipRegion.w);
		return new Vector2(Screen.width, Screen.height);
	}

	/// <summary>
	/// The height of the view.
	/// </summary>
	public float height
	{
		get { return GetViewSize().y; }
	}

	/// <summary>
	/// How far content spanning min..max (in the panel's space) must move to sit inside the clip
	/// region: content larger than the region is moved to cover it, smaller content to lie in it.
	/// Zero when the panel does not clip.
	/// </summary>
	public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
	{
		if (baseClipRegion.z <= 0f || baseClipRegion.w <= 0f) return Vector3.zero;
		Vector4 clip = finalClipRegion;
		float x = ConstrainAxis(min.x, max.x, clip.x - clip.z * 0.5f, clip.x + clip.z * 0.5f);
		float y = ConstrainAxis(min.y, max.y, clip.y - clip.w * 0.5f, clip.y + clip.w * 0.5f);
		return new Vector3(x, y, 0f);
	}

	static float ConstrainAxis(float min, float max, float clipMin, float clipMax)
	{
		if (max - min > clipMax - clipMin)
		{
			if (min > clipMin) return clipMin - min;
			if (max < clipMax) return clipMax - max;
		}
		else
		{
			if (min < clipMin) return clipMin - min;
			if (max > clipMax) return clipMax - max;
		}
		return 0f;
	}

	internal void AddDrawCall(UIDrawCall dc)
	{
		drawCalls.Add(dc);
		dc.finalRenderQueue = startingRenderQueue + drawCalls.Count - 1;
	}
}

public class UIBasicSprite : UIWidget
{
	[SerializeField] protected float mFillAmount = 1f;

	public float fillAmount
	{
		get { return mFillAmount; }
		set
		{
			float val = Mathf.Clamp01(value);
			if (mFillAmount != val)
			{
				mFillAmount = val;
				MarkAsChanged();
			}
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
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName;

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set
		{
			if (mAtlas != value)
			{
				mAtlas = value;
				MarkAsChanged();
			}
		}
	}

	public string spriteName
	{
		get { return mSpriteName; }
		set
		{
			if (mSpriteName != value)
			{
				mSpriteName = value;
				MarkAsChanged();
			}
		}
	}
}

public class UITexture : UIBasicSprite
{
	[SerializeField] protected Rect mRect = new Rect(0f, 0f, 1f, 1f);
	[SerializeField] protected Texture mTexture;
	[SerializeField] protected Material mMat;
	[SerializeField] protected Shader mShader;
	[SerializeField] protected Vector4 mBorder = Vector4.zero;
	Texture mSecondTexture;

	public override Texture mainTexture
	{
		get { return mTexture != null ? mTexture : (mMat != null ? mMat.mainTexture : null); }
		set
		{
			if (mTexture != value)
			{
				mTexture = value;
				MarkAsChanged();
			}
		}
	}

	/// <summary>
	/// A second texture the material samples besides the main one.
	/// </summary>
	public virtual Texture secondTexture
	{
		get { return mSecondTexture; }
		set { mSecondTexture = value; }
	}

	public override Material material
	{
		get { return mMat; }
		set
		{
			if (mMat != value)
			{
				mMat = value;
				MarkAsChanged();
			}
		}
	}

	public override Shader shader
	{
		get { return mMat != null ? mMat.shader : mShader; }
		set
		{
			if (mShader != value)
			{
				mShader = value;
				MarkAsChanged();
			}
		}
	}

	public Rect uvRect
	{
		get { return mRect; }
		set
		{
			if (mRect != value)
			{
				mRect = value;
				MarkAsChanged();
			}
		}
	}

	public override Vector4 border
	{
		get { return mBorder; }
		set { mBorder = value; }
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
	[SerializeField] Sprite mSprite;

	public Sprite sprite2D
	{
		get { return mSprite; }
		set
		{
			if (mSprite != value)
			{
				mSprite = value;
				MarkAsChanged();
			}
		}
	}

	public override Texture mainTexture
	{
		get { return mSprite != null ? mSprite.texture : null; }
		set { }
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
