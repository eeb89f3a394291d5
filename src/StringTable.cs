using System;

/// <summary>
/// The product's table of hidden texts. Its texts are not shipped with these sources, so each id
/// answers with a stable opaque key: the last four base-36 digits of the id, in lower case.
/// bzt, Get and GetString are three names under which the files read the same table.
/// </summary>
public static class StringTable
{
	private const string Digits = "0123456789abcdefghijklmnopqrstuvwxyz";

	public static string bzt(int id)
	{
		return GetString(id);
	}

	public static string Get(int id)
	{
		return GetString(id);
	}

	public static string GetString(int id)
	{
		char[] key = new char[4];
		long value = Math.Abs((long)id);
		for (int i = key.Length - 1; i >= 0; i--)
		{
			key[i] = Digits[(int)(value % 36)];
			value /= 36;
		}
		return new string(key);
	}
}
