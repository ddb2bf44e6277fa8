/*
 * Keeps localized strings from a text asset in Resources as a key-to-value table. load must run
 * before any lookup because properties is null until then. get logs a missing key and rethrows,
 * while getWithNull returns null instead.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System;

public static class Language
{
	private static Dictionary<string, string> properties;

	public static string get(string key)
	{
		try
		{
			return properties[key];
		}
		catch(KeyNotFoundException e)
		{
			Debug.LogError("Key not found: " + key);
			throw e;
		}
	}

	public static string getWithNull(string key)
    {
		if(properties.ContainsKey(key))
        {
			return properties[key];
        }

		return null;
    }

	public static string get(string key, params string[] values)
	{
		try
		{
			string line = properties[key];

			for(int i = 0; i < values.Length; i++)
			{
				// With the line "{#0} rubits" and values ["500"], the result is "500 rubits".
				line = line.Replace("{#" + i + "}", values[i]);
			}

			return line;
		}
		catch(KeyNotFoundException e)
		{
			Debug.LogError("Key not found: " + key);
			throw e;
		}
	}

	public static void load(string languageCode)
	{
		TextAsset text = Resources.Load("Languages/" + languageCode) as TextAsset;

		properties = new Dictionary<string, string>();

		string[] lines = Regex.Split(text.text, "\n|\r|\r\n");

		foreach(string line in lines)
		{
			// Splitting "\r\n" on "\r" and then "\n" leaves an empty string between them, which
			// this skips.
			if(line.Equals(string.Empty))
			{
				continue;
			}

			string[] keyValue = Regex.Split(line, " ?= ?");
			// Dictionary.Add throws on a duplicate key.
			properties.Add(keyValue[0], keyValue[1]);
		}

		NumberUtils.init();
	}
}
