/*
 * Converts bytes to URL-safe Base64: swaps '+' for '-' and '/' for '_', then strips trailing '='
 * padding.
 */
using System;

public static class Base64Url
{
	public static string Encode(byte[] data)
	{
		string text = Convert.ToBase64String(data);
		string text2 = text.Replace('+', '-').Replace('/', '_');
		int length;
		for (length = text2.Length; length > 0 && text2[length - 1] == '='; length--)
		{
		}
		text2 = text2.Substring(0, length);
		return text2;
	}
}
