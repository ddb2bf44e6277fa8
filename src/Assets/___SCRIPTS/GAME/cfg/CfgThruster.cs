/*
 * Stores Vector2 arrays in the order they are added and returns one by its zero-based position.
 */
using System.Collections.Generic;
using UnityEngine;

public class CfgThruster
{
	private List<Vector2[]> versions = new List<Vector2[]>();

	public CfgThruster()
	{
	}

	public void addVersion(Vector2[] version)
	{
		this.versions.Add(version);
	}

	public Vector2[] getVersion(int versionId)
	{
		// When only one array is stored, every versionId returns it, so a single entry serves all
		// versions.
		bool hasSingleVersion = this.versions.Count == 1;
		Vector2[] result;
		if (hasSingleVersion)
		{
			result = this.versions[0];
		}
		else
		{
			result = this.versions[versionId];
		}
		return result;
	}
}
