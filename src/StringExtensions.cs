/*
 * String helpers for reversing characters and lines, used in right-to-left layout, plus a shortcut
 * to Localize.Get.
 */
using System.Linq;
using UnityEngine;

public static class StringExtensions
{
	public static string Reverse(this string str)
	{
		if (str.Length <= 1)
		{
			return str;
		}
		char[] reversed = new char[str.Length];
		for (int i = 0; i < reversed.Length; i++)
		{
			reversed[i] = str[str.Length - i - 1];
		}
		return new string(reversed);
	}

	public static string ReverseLines(this string str)
	{
		// Splits on '\r' and '\n' separately, so "a\r\nb" gives ["a", "", "b"] and then "b\n\na".
		string[] lines = str.Split("\r\n".ToCharArray());
		string[] reversed = new string[lines.Length];
		for (int i = 0; i < lines.Length; i++)
		{
			reversed[i] = lines[lines.Length - i - 1];
		}
		return string.Join("\n", reversed);
	}

	public static string ReverseEachLine(this string str)
	{
		string[] lines = str.Split("\r\n".ToCharArray());
		string[] reversed = new string[lines.Length];
		for (int i = 0; i < lines.Length; i++)
		{
			reversed[i] = lines[i].Reverse();
		}
		return string.Join("\n", reversed);
	}

	/// <summary>
	/// Passes the string as the key and args to Localize.Get.
	/// </summary>
	public static string Get(this string key, params object[] args) => Localize.Get(key, args);
}
