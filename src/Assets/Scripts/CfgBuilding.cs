/*
 * Configures a building type. It extends the shared structure config with a producer flag, scale
 * and shadow tuning, and capacities derived from each level's value. The id constants are used
 * across the game to branch on particular buildings. Further helpers report which levels a given
 * HQ level unlocks and which buildings can be entered.
 */
using UnityEngine;
using System.Collections.Generic;

public class CfgBuilding : CfgBaseStructure
{
	public const int FK_BUILDING_METAL = 4;
	public const int FK_BUILDING_DIAMOND = 5;
	public const int FK_BUILDING_ZION = 6;
	public const int FK_BUILDING_HQ = 1;
	public const int FK_BUILDING_MOTHER = 3;
	public const int FK_BUILDING_LABORATORY = 10;
	public const int FK_BUILDING_HANGAR_M = 14;
	public const int FK_BUILDING_HANGAR_D = 15;
	public const int FK_BUILDING_HANGAR_Z = 16;

	private bool producer;
	private float regionScale;
	private float shadowAdjustment;
	private Vector3 modalAdjustment;

	public CfgBuilding(
		int id,
		string code,
		Vector2 size,
		float shadowAdjustment,
		float regionScale,
		Vector3 structureAdjustment,
		Vector3 modalAdjustment,
		List<CfgLevelRequirements> multiBaseRequirements,
		bool producer) : base(id, code, size, structureAdjustment, multiBaseRequirements)
	{
		this.producer = producer;
		this.regionScale = regionScale;
		this.modalAdjustment = modalAdjustment;
		this.shadowAdjustment = shadowAdjustment;
	}
		
	public bool isProducer()
	{
		return producer;
	}

	public Vector3 getModalAdjustment()
	{
		return modalAdjustment;
	}

	public override string getName()
	{
		return Language.get ("building." + code + ".name");
	}

	public Vector3 getRegionScale()
	{
		return new Vector3 (regionScale, regionScale, 1);
	}

	/// <summary>
	/// Scale is halfway between half and full regionScale, times maxScale: with 2 and 0.6 it gives
	/// 2 × (0.5 + 0.3) = 1.6.
	/// </summary>
	public Vector3 getScale(float maxScale)
	{
		float perc = maxScale * (0.5f + regionScale / 2);
		return new Vector3 (perc, perc, 1);
	}

	public float getShadowAdjustment(float scale)
	{
		return shadowAdjustment * scale;
	}

	/// <summary>
	/// Storage buildings use the level's generic value as their capacity.
	/// </summary>
	public int getStorageCapacity(int level){
		return getLevelInfo(level).getValue();
	}

	public List<CfgBaseStructure> getUnlockBuildings(int nextLevel)
	{
		return getUnlockStructures<CfgBuilding> (Game.instance.getCfgBuildings(), nextLevel);
	}

	public List<CfgBaseStructure> getUnlockDefenses(int nextLevel)
	{
		return getUnlockStructures<CfgDefense> (Game.instance.getCfgDefenses(), nextLevel);
	}

	/// <summary>
	/// Level below 1 yields empty capacity. Otherwise, with a value of 1000: 1000 metal and 500
	/// diamond, plus 20 zion once the level requires an HQ at or above the zion level.
	/// </summary>
	public GameResources getBunkerCapacity(int level)
	{
		if (level < 1)
			return new GameResources (0);
		
		CfgLevelInfo li = getLevelInfo (level);

		int capacity = li.getValue();
		bool isZion = (li.getRequirements().getBuildingLevel() >= Region.HQ_ZION_LEVEL);
		return new GameResources (capacity, capacity / 2, (isZion ? capacity / 50 : 0));
	}

	/// <summary>
	/// Same derivation as the bunker: value, half of it, and a fiftieth as zion from the zion HQ
	/// level on.
	/// </summary>
	public GameResources getMarketCapacity(int level){
		if (level < 1)
			return new GameResources (0);

		CfgLevelInfo li = getLevelInfo (level);

		int capacity = li.getValue();
		bool isZion = (li.getRequirements().getBuildingLevel() >= Region.HQ_ZION_LEVEL);
		return new GameResources (capacity, capacity / 2, (isZion ? capacity / 50 : 0));
	}

	/// <summary>
	/// Fixed amounts regardless of level, except that zion appears from the zion HQ level on.
	/// </summary>
	public GameResources getHQCapacity(int level){
		return new GameResources (2500, 1250, (level >= Region.HQ_ZION_LEVEL ? 50 : 0), 1000000);
	}

	public int getUnitsSpace(int level)
	{
		if (level < 1)
			return 0;
		
		CfgLevelInfo li = getLevelInfo (level);
		return li.getValue ();
	}

	/// <summary>
	/// True only for the laboratory, market, mother ship and the three hangars.
	/// </summary>
	public bool canEnter()
	{
		switch (id) {
		case FK_BUILDING_LABORATORY:
		case Game.ID_MARKET:
		case FK_BUILDING_MOTHER:
		case FK_BUILDING_HANGAR_M: 
		case FK_BUILDING_HANGAR_D: 
		case FK_BUILDING_HANGAR_Z:
				return true;
			
		default:
			return false;
		}
	}

	/// <summary>
	/// Returns the first level whose HQ requirement equals hqLevel, or 0. The scan stops early once
	/// a requirement exceeds hqLevel, which relies on requirements rising with level.
	/// </summary>
	public int getLevelUnlockedBy(int hqLevel)
	{
		for (int level = 1; level <= getMaxLevel(); level++) {
			int buildingLevel = getLevelInfo (level).getRequirements().getBuildingLevel();
			if (buildingLevel == hqLevel)
				return level;
			else if (buildingLevel > hqLevel)
				break;
		}

		return 0;
	}

	public bool isUnlockedByHQ(int level, int hqLevel)
	{
		return (getLevelInfo (level).getRequirements ().getBuildingLevel () == hqLevel);
	}
}
