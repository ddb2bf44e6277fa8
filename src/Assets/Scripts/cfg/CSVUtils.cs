/*
 * Downloads each cfg table as a CSV from the server's files path, saves it under the persistent
 * data folder, and reads the rows back for the DAOs. download is a coroutine: it fetches the
 * version first, then each table in FILES order, and it stops at the first failure, which sets
 * withError and exception. percentage rises with each saved table, but it reaches 1 only after
 * every file is written and the version number is stored; init clears this state for a new run.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;

// The cfg tables: downloaded from the server into the device's storage, then read back by the DAOs.
public static class CSVUtils {
	private static readonly string[] FILES = {
		"cfg_hint", "cfg_properties", "cfg_experience_level", "cfg_league", "cfg_building", "cfg_defense",
		"cfg_debris", "cfg_debris_base", "cfg_technology", "cfg_ship", "cfg_boost", "cfg_campaign",
		"cfg_ms_level", "cfg_ms_component", "cfg_ms_ability", "cfg_shield", "cfg_shield_package", "cfg_rubits_package"
	};

	public static float percentage;
	public static bool withError;
	public static Exception exception;

	private static string getFolder() {
		return Application.persistentDataPath + "/cfg/";
	}

	public static void init() {
		percentage = 0;
		withError = false;
		exception = null;
	}

	public static IEnumerator download() {
		string url = "http://" + Server.instance.host + "/files/";
		WWW version = new WWW(url + "version");
		yield return version;
		if (!check(version))
			yield break;

		for (int i = 0; i < FILES.Length; i++) {
			WWW file = new WWW(url + FILES[i] + ".csv");
			yield return file;
			if (!check(file) || !save(FILES[i], file.text))
				yield break;
			// With the 18 tables, the last file gives (17 + 1) / 18 = 1, which is capped at 0.99,
			// so only the end of the download reports 1.
			percentage = Mathf.Min(0.99f, (i + 1f) / FILES.Length);
		}

		// Stored only once every table has been saved; int.Parse throws if the trimmed version
		// text is not a whole number.
		Server.instance.config.setFilesVersion(int.Parse(version.text.Trim()));
		percentage = 1f;
	}

	private static bool check(WWW www) {
		if (www.error == null)
			return true;
		withError = true;
		exception = new Exception(www.error);
		return false;
	}

	private static bool save(string name, string text) {
		try {
			Directory.CreateDirectory(getFolder());
			File.WriteAllText(getFolder() + name + ".csv", text);
			return true;
		} catch (Exception e) {
			withError = true;
			exception = e;
			return false;
		}
	}

	// the data rows of a table, without its header
	public static string[] getRows(string name) {
		return File.ReadAllLines(getFolder() + name + ".csv").Skip(1).ToArray();
	}

	public static string[] getCols(string row) {
		return row.Split(',');
	}

	// a root row starts a new entity: its code is in the first column
	public static bool isRoot(string[] cols) {
		// Rows whose first column is empty continue the entity started by the last root row.
		return cols[0] != string.Empty;
	}
}
