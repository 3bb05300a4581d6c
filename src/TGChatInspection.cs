using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// NG word check of chat lines and nicknames. The words are the lines of the text table
/// Table/ngwords, read on first use; a word matches in any letter case.
/// </summary>
public class TGChatInspection
{
	static List<string> NGWords;

	static List<string> GetNGWords()
	{
		if (NGWords == null)
		{
			NGWords = new List<string>();
			TextAsset table = TGLoader.Load("Table/ngwords", "txt") as TextAsset;
			if (table != null)
			{
				foreach (string line in table.text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
				{
					string word = line.Trim();
					if (word.Length > 0)
						NGWords.Add(word);
				}
			}
		}
		return NGWords;
	}

	/// <summary>
	/// True when InText holds an NG word.
	/// </summary>
	public static bool IsMatched(string InText)
	{
		if (string.IsNullOrEmpty(InText))
			return false;

		List<string> words = GetNGWords();
		for (int i = 0; i < words.Count; i++)
		{
			if (InText.IndexOf(words[i], StringComparison.OrdinalIgnoreCase) >= 0)
				return true;
		}
		return false;
	}

	/// <summary>
	/// InText with every NG word in it masked by '*', one per letter.
	/// </summary>
	public static string ChattingFilter(string InText)
	{
		if (string.IsNullOrEmpty(InText))
			return InText;

		List<string> words = GetNGWords();
		for (int i = 0; i < words.Count; i++)
		{
			int at = InText.IndexOf(words[i], StringComparison.OrdinalIgnoreCase);
			while (at >= 0)
			{
				InText = InText.Substring(0, at) + new string('*', words[i].Length) + InText.Substring(at + words[i].Length);
				at = InText.IndexOf(words[i], at + words[i].Length, StringComparison.OrdinalIgnoreCase);
			}
		}
		return InText;
	}
}
