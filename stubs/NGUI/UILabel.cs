// Stands in for NGUI (a Unity UI library no registry serves): UILabel, the text widget, and
// NGUIText, its text helpers. Text is measured with fixed advances (a full-width character is one
// font size wide, any other half of it, one line is one font size high) since there are no fonts.
using System.Text;
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Effect
	{
		Outline,
	}

	/// <summary>
	/// ClampContent keeps the label's size; the others size it to its text.
	/// </summary>
	public enum Overflow
	{
		ClampContent,
		ResizeFreely,
		ResizeHeight,
	}

	/// <summary>
	/// While set, text assigned to the label is taken as a localization key and shown in the
	/// current language (an unknown key shows as itself). Labels that show raw text clear it.
	/// </summary>
	public bool mAutoSetLocalizedString = true;

	// the text as shown, never null
	string mText = "";
	int mFontSize;
	Overflow mOverflow;

	public FontStyle fontStyle;
	public Effect effectStyle;
	public Color effectColor;
	public bool applyGradient;
	public Color gradientTop;
	public Color gradientBottom;

	/// <summary>
	/// The font, bitmap (UIFont) or dynamic.
	/// </summary>
	public Object ambigiousFont;

	public string text
	{
		get { return mText; }
		set { SetText(mAutoSetLocalizedString ? Localization.Get(value) : value); }
	}

	/// <summary>
	/// Shows the text as given, never as a localization key.
	/// </summary>
	public void SetText(string value)
	{
		if (value == null) value = "";
		if (mText == value) return;
		mText = value;
		MarkAsChanged();
		FitText();
	}

	public int fontSize
	{
		get { return mFontSize; }
		set
		{
			if (mFontSize == value) return;
			mFontSize = value;
			MarkAsChanged();
			FitText();
		}
	}

	public Overflow overflowMethod
	{
		get { return mOverflow; }
		set
		{
			if (mOverflow == value) return;
			mOverflow = value;
			MarkAsChanged();
			FitText();
		}
	}

	/// <summary>
	/// The size the text takes, wrapped at the label's width unless the label resizes freely.
	/// </summary>
	public Vector2 printedSize
	{
		get { return NGUIText.CalculatePrintedSize(mText, mFontSize, mOverflow == Overflow.ResizeFreely ? 0 : width); }
	}

	void FitText()
	{
		if (mOverflow == Overflow.ClampContent) return;
		Vector2 size = printedSize;
		if (mOverflow == Overflow.ResizeFreely) width = Mathf.CeilToInt(size.x);
		height = Mathf.CeilToInt(size.y);
	}
}

static public class NGUIText
{
	/// <summary>
	/// The text without its markup: colour tags ([rrggbb], [rrggbbaa], [-]), style tags ([b], [i],
	/// [u], [s], [sub], [sup], [c] and their closings) and links ([url=...], [/url]).
	/// </summary>
	static public string StripSymbols(string text)
	{
		if (text == null) return null;
		StringBuilder sb = new StringBuilder(text.Length);
		for (int i = 0; i < text.Length; )
		{
			int len = text[i] == '[' ? SymbolLength(text, i) : 0;
			if (len > 0)
			{
				i += len;
				continue;
			}
			sb.Append(text[i]);
			i++;
		}
		return sb.ToString();
	}

	static int SymbolLength(string text, int index)
	{
		int close = text.IndexOf(']', index);
		if (close < 0) return 0;
		string tag = text.Substring(index + 1, close - index - 1);
		switch (tag)
		{
			case "-":
			case "b": case "/b":
			case "i": case "/i":
			case "u": case "/u":
			case "s": case "/s":
			case "sub": case "/sub":
			case "sup": case "/sup":
			case "c": case "/c":
			case "/url":
				return tag.Length + 2;
		}
		if (tag.StartsWith("url=")) return tag.Length + 2;
		if ((tag.Length == 6 || tag.Length == 8) && IsHex(tag)) return tag.Length + 2;
		return 0;
	}

	static bool IsHex(string s)
	{
		for (int i = 0; i < s.Length; i++)
		{
			char c = s[i];
			if (!((c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F'))) return false;
		}
		return true;
	}

	/// <summary>
	/// Width of the widest line and height of all lines, wrapping at maxWidth when it is above 0.
	/// </summary>
	static internal Vector2 CalculatePrintedSize(string text, int fontSize, int maxWidth)
	{
		if (string.IsNullOrEmpty(text)) return Vector2.zero;
		text = StripSymbols(text);
		float widest = 0f, x = 0f;
		int lines = 1;
		for (int i = 0; i < text.Length; i++)
		{
			char c = text[i];
			if (c == '\n')
			{
				lines++;
				x = 0f;
				continue;
			}
			float advance = c >= 0x1100 ? fontSize : fontSize * 0.5f;
			if (maxWidth > 0 && x > 0f && x + advance > maxWidth)
			{
				lines++;
				x = 0f;
			}
			x += advance;
			if (x > widest) widest = x;
		}
		return new Vector2(widest, lines * fontSize);
	}
}
