using System;
using UnityEngine;

/// <summary>
/// Types out the text of the UILabel beside it: whenever another script sets the label's text,
/// the label is emptied and the text comes back a few characters at a time. Colour and other
/// [..] tags are shown whole, never cut. OnAnimFinished fires once the whole text shows, whether
/// it typed out or SetTextForce completed it.
/// </summary>
public class TGLabelTextDirector : MonoBehaviour
{
	public float CharsPerSecond = 30f;

	public event Action OnAnimFinished;

	private UILabel m_Label;
	private string m_FullText = string.Empty;
	private string m_Shown = string.Empty;
	private int m_Length = 0;
	private float m_Elapsed = 0f;
	private bool m_InProgress = false;

	public bool IsInProgress
	{
		get { return m_InProgress; }
	}

	void Awake()
	{
		m_Label = GetComponent<UILabel>();
		m_Shown = m_Label.text;
	}

	void Update()
	{
		if (m_Label.text != m_Shown)
		{
			// Someone set a new text: start typing it from the beginning.
			m_FullText = m_Label.text;
			m_Length = 0;
			m_Elapsed = 0f;
			m_InProgress = m_FullText.Length > 0;
			Show(string.Empty);
		}
		if (!m_InProgress)
		{
			return;
		}

		m_Elapsed += Time.deltaTime;
		int Wanted = (int)(m_Elapsed * CharsPerSecond);
		while (m_Length < m_FullText.Length && Wanted > 0)
		{
			m_Length = NextLength(m_Length);
			Wanted--;
			m_Elapsed -= 1f / CharsPerSecond;
		}
		Show(m_FullText.Substring(0, m_Length));
		if (m_Length >= m_FullText.Length)
		{
			Finish();
		}
	}

	/// <summary>
	/// Shows the whole text at once.
	/// </summary>
	public void SetTextForce()
	{
		if (m_Label.text != m_Shown)
		{
			m_FullText = m_Label.text;
		}
		m_Length = m_FullText.Length;
		Show(m_FullText);
		Finish();
	}

	private void Finish()
	{
		m_InProgress = false;
		if (OnAnimFinished != null)
		{
			OnAnimFinished();
		}
	}

	private void Show(string InText)
	{
		m_Shown = InText;
		m_Label.text = InText;
	}

	/// <summary>
	/// The length after one more visible character, taking any tags that follow it along.
	/// </summary>
	private int NextLength(int InLength)
	{
		InLength = SkipTags(InLength);
		if (InLength < m_FullText.Length)
		{
			InLength++;
		}
		return SkipTags(InLength);
	}

	private int SkipTags(int InLength)
	{
		while (InLength < m_FullText.Length && m_FullText[InLength] == '[')
		{
			int Close = m_FullText.IndexOf(']', InLength);
			if (Close < 0)
			{
				break;
			}
			InLength = Close + 1;
		}
		return InLength;
	}
}
