/*
 * Holds the configuration shared by buildings and defenses. Per-level data sits in a list where
 * level n is stored at index n−1. Optional multi-base requirements govern building the first,
 * second and later copies at level 1. Subclasses supply the name and use `getUnlockStructures` to
 * list what a given HQ level makes available.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class CfgBaseStructure
{
	protected int id;
	protected string code;
	private List<CfgLevelInfo> levelInfos = new List<CfgLevelInfo>();
	private Vector2 size;
	private Vector3 structureAdjustment;

	/// <summary>
	/// When null, only one copy can be built; otherwise it holds one entry per allowed copy.
	/// </summary>
	private List<CfgLevelRequirements> multiBaseRequirements;

	public CfgBaseStructure(int id, string code, Vector2 size, Vector3 structureAdjustment, List<CfgLevelRequirements> multiBaseRequirements)
	{
		this.id = id;
		this.code = code;
		this.size = size;
		this.structureAdjustment = structureAdjustment;
		this.multiBaseRequirements = multiBaseRequirements;
	}

	public abstract string getName ();

	/// <summary>
	/// The first level is always kept; later levels needing an HQ above MAX_HQ_LEVEL are dropped,
	/// so getMaxLevel counts only reachable levels.
	/// </summary>
	public void addLevelInfo(CfgLevelInfo levelInfo)
	{
		if (levelInfos.Count > 0 && levelInfo.getRequirements ().getBuildingLevel () > Game.MAX_HQ_LEVEL)
			return;
		
		levelInfos.Add (levelInfo);
	}

	/// <summary>
	/// quantityIndex is 1-based: the second copy at level 1 uses element 1. Other levels use the
	/// level's own requirements.
	/// </summary>
	public CfgLevelRequirements getLevelRequirements(int quantityIndex, int level)
	{
		if (level == 1 && multiBaseRequirements != null) {
			return multiBaseRequirements [quantityIndex - 1];
		} else {
			return getLevelInfo (level).getRequirements ();
		}
	}

	public virtual CfgLevelInfo getLevelInfo(int level)
	{
		return levelInfos[level - 1];
	}

	public int getMaxQuantity()
	{
		if (multiBaseRequirements == null)
			return 1;
		else
			return multiBaseRequirements.Count;
	}

	public Vector3 getStructureAdjustment()
	{
		return structureAdjustment;
	}

	public int getMaxLevel()
	{
		return levelInfos.Count;
	}

	public int getId()
	{
		return id;
	}

	public string getCode()
	{
		return code;
	}

	public Vector2 getSize()
	{
		return size;
	}

	public GameResources getPrice(int level)
	{
		return getLevelInfo (level).getPrice ();
	}

	/// <summary>
	/// A structure is added once per copy unlocked at that HQ level, so it can appear several times
	/// in the result.
	/// </summary>
	protected List<CfgBaseStructure> getUnlockStructures<T>(List<T> cfgList, int nextLevel) where T : CfgBaseStructure
	{
		List<CfgBaseStructure> unlockedStructures =	new List<CfgBaseStructure> ();
		foreach (CfgBaseStructure cfgStructure in cfgList)
			for(int quantityIndex = 1; quantityIndex <= cfgStructure.getMaxQuantity(); quantityIndex ++)
				if (cfgStructure.getLevelRequirements(quantityIndex, 1).getBuildingLevel () == nextLevel)
					unlockedStructures.Add (cfgStructure);
		return unlockedStructures;
	}

	public virtual bool isFulfilled(int quantityIndex, int level = 1)
	{
		return getLevelRequirements (quantityIndex, level).isFulfilled(1);
	}

	public virtual string getRequirementsToString(int quantityIndex, int level)
	{
		return getLevelRequirements (quantityIndex, level).getString(1);
	}
}
