using UnityEngine;

/// <summary>
/// The game's text and UI colours: NGUI colour tags to put before a label's text, and colours for
/// attributes, counts and the holy town grid.
/// </summary>
public class TGColors
{
	public const string StrPositive = "[88ff44]";
	public const string StrNegative = "[ff4444]";
	public const string StrSky = "[55aaff]";
	public const string StrGray = "[808080]";
	public const string StrGraylight = "[aaaaaa]";
	public const string StrEquipText = "[ffffff]";

	public static readonly TGColors Instance = new TGColors();

	public Color AttrFire = ConvertColor(255, 96, 64, 255);
	public Color AttrAqua = ConvertColor(64, 160, 255, 255);
	public Color AttrEarth = ConvertColor(96, 208, 64, 255);
	public Color AttrDark = ConvertColor(176, 96, 255, 255);
	public Color AttrLight = ConvertColor(255, 224, 64, 255);

	public Color CountPositive = Color.white;
	public Color CountNegative = ConvertColor(255, 68, 68, 255);

	public Color Positive = ConvertColor(136, 255, 68, 255);
	public Color Negative = ConvertColor(255, 68, 68, 255);
	public Color HTGrid = ConvertColor(255, 255, 255, 128);

	/// <summary>
	/// A colour from 0-255 channel values.
	/// </summary>
	public static Color ConvertColor(float r, float g, float b, float a)
	{
		return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
	}
}
