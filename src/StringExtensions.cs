using System.Linq;
using UnityEngine;

public static class StringExtensions
{
	/// <summary>
	/// Reverses by UTF-16 char. Strings of length 0 or 1 are returned unchanged.
	/// </summary>
	public static string Reverse(this string str)
	{
		if (str.Length <= 1)
		{
			return str;
		}
		char[] array = new char[str.Length];
		for (int i = 0; i < array.Length; i++)
		{
			array[i] = str[str.Length - i - 1];
		}
		return new string(array);
	}

	public static string ReverseLines(this string str)
	{
		// Splits on either '\r' or '\n', so "a\r\nb" gives "a", "" and "b". Output always joins
		// with "\n".
		string[] array = str.Split("\r\n".ToCharArray());
		string[] array2 = new string[array.Length];
		for (int i = 0; i < array.Length; i++)
		{
			array2[i] = array[array.Length - i - 1];
		}
		return string.Join("\n", array2);
	}

	public static string ReverseEachLine(this string str)
	{
		string[] array = str.Split("\r\n".ToCharArray());
		string[] array2 = new string[array.Length];
		for (int i = 0; i < array.Length; i++)
		{
			array2[i] = array[i].Reverse();
		}
		return string.Join("\n", array2);
	}

	public static string Get(this string key, params object[] args) => Localize.Get(key, args);
}
