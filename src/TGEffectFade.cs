using System;
using UnityEngine;

/// <summary>
/// A full-screen colour layer (the UIWidget beside it) that skills and cinematic tracks fade in
/// and out: FadeIn takes it from clear to DestColor over duration seconds, FadeOut from its
/// current colour back to clear. SetDefault restores the colour and length it woke with.
/// </summary>
public class TGEffectFade : MonoBehaviour
{
	public Color DestColor = new Color(0f, 0f, 0f, 0.5f);
	public float duration = 0.3f;

	private static WeakReference s_Instance = new WeakReference(null);

	private UIWidget m_Widget;
	private Color m_DefaultColor;
	private float m_DefaultDuration;
	private Color m_From;
	private Color m_To;
	private float m_Elapsed;
	private bool m_Playing;

	public static TGEffectFade Instance
	{
		get { return s_Instance.Target as TGEffectFade; }
	}

	void Awake()
	{
		s_Instance.Target = this;
		m_Widget = GetComponent<UIWidget>();
		m_DefaultColor = DestColor;
		m_DefaultDuration = duration;
		m_Widget.color = Clear(DestColor);
	}

	public void SetDefault()
	{
		DestColor = m_DefaultColor;
		duration = m_DefaultDuration;
	}

	public void FadeIn()
	{
		Play(Clear(DestColor), DestColor);
	}

	public void FadeOut()
	{
		Play(m_Widget.color, Clear(m_Widget.color));
	}

	void Update()
	{
		if (!m_Playing)
		{
			return;
		}
		m_Elapsed += Time.deltaTime;
		float Rate = (duration > 0f) ? Mathf.Clamp01(m_Elapsed / duration) : 1f;
		m_Widget.color = Color.Lerp(m_From, m_To, Rate);
		m_Playing = Rate < 1f;
	}

	private void Play(Color InFrom, Color InTo)
	{
		m_From = InFrom;
		m_To = InTo;
		m_Elapsed = 0f;
		m_Playing = true;
		m_Widget.color = InFrom;
	}

	private static Color Clear(Color InColor)
	{
		return new Color(InColor.r, InColor.g, InColor.b, 0f);
	}
}
