/*
 * Tracks a player's progress through the numbered steps of one configured campaign. `refresh`
 * reads the relevant statistic from the region into `_currentValue` and marks the step finished
 * once it reaches the step target. `collect` then pays that step's rubits reward, tells the
 * server, advances to the next step and refreshes again. Current and target values are cached for
 * `getDescription` and the accessors, so they are only as fresh as the last refresh. Passing the
 * last step leaves `isFinished` true.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Campaign
{
	private int cfgId;
	private int currentStep;
	/// <summary>
	/// True while the current step's reward is waiting to be collected.
	/// </summary>
	private bool finished;
	private CfgCampaign cfg;

	private long _currentValue;
	private long _targetValue;
	private string _description;

	public Campaign(LoadingData.Campaign data) : this(data.cfgId, data.currentStep, data.finished)
	{
	}

	public Campaign(int cfgId) : this(cfgId, 1, false)
	{
	}

	public Campaign(int cfgId, int currentStep, bool finished)
	{
		this.cfgId = cfgId;
		this.currentStep = currentStep;
		this.finished = finished;
		// New campaigns begin at step 1, unfinished.
		cfg = Game.instance.getCfgCampaign (cfgId);
	}

	public int getCfgId()
	{
		return cfgId;
	}

	public CfgCampaign getCfg()
	{
		return cfg;
	}

	public int getCurrentStep()
	{
		return currentStep;
	}

	/// <summary>
	/// Reports the pending-reward flag, unlike isFinished, which means every step has been passed.
	/// </summary>
	public bool isCollectable()
	{
		return finished;
	}

	public bool isFinished()
	{
		return currentStep > cfg.getStepsCount ();
	}

	/// <summary>
	/// Returns the paid amount, or 0 when no reward is pending. The step is advanced after the
	/// server message, which carries only the campaign id.
	/// </summary>
	public int collect()
	{
		if (!isCollectable ())
			return 0;

		int rubitsReward = cfg.getStep (currentStep).getRubitsReward ();
		Region.instance.addResources (new GameResources (rubitsReward));
		Server.send (ActionEnum.COLLECT_CAMPAIGN, new object[]{ cfg.getId () });

		currentStep++;
		finished = false;
		refresh ();

		return rubitsReward;
	}

	/// <summary>
	/// Once a step is finished, values are not recomputed until it is collected. Past the last
	/// step, only the target is set, to the last step's value; the current value is left unchanged.
	/// </summary>
	public bool refresh()
	{
		if (finished)
			return finished;

		if(currentStep > cfg.getStepsCount()) {
			this._targetValue = cfg.getStep (currentStep - 1).getValue ();
			return finished;
		}

		this._currentValue = calcCurrentValue ();
		this._targetValue = cfg.getStep (currentStep).getValue ();
		if (this._currentValue >= this._targetValue) {
			finished = true;
		}

		return finished;
	}

	public long calcCurrentValue()
	{
		// Any type not listed here throws.
		switch (cfg.getType ()) {
		case CampaignTypeEnum.BUILDING:
			return Region.instance.getBuildingLevel (cfg.getBuildingCfgId ());

		case CampaignTypeEnum.MOTHERSHIP_LEVEL:
			return Region.instance.getBuildingLevel (CfgBuilding.FK_BUILDING_MOTHER);

		case CampaignTypeEnum.DEFENSE:
			return getMaxDefenseLevel (cfg.getDefenseCfgId ());

		case CampaignTypeEnum.MOTHERSHIP_XP:
			return Region.instance.getMotherShip ().getXPLevel ();

		case CampaignTypeEnum.MOTHERSHIP_TRAIN:
			return Region.instance.getMotherShip ().getTrainingCount ();

		case CampaignTypeEnum.UNITS_STORAGE:
			return Region.instance.getUnitsSpace ();

		case CampaignTypeEnum.SINGLE_PLAYER:
			return Region.instance.getCurrentTrainZone ();

		case CampaignTypeEnum.TECH_UPGRADES:
			return getTotalTechLevels ();

		case CampaignTypeEnum.MEDALS:
			return Region.instance.getMedals ();

		case CampaignTypeEnum.ATTACKS_WON:
			return Region.instance.getAttacksWon ();

		case CampaignTypeEnum.DEFENSES_WON:
			return Region.instance.getDefensesWon ();

		case CampaignTypeEnum.STEAL:
			// Reference 2 selects diamond and 3 zion; any other value falls back to metal.
			int referenceId = cfg.getReferenceId ();
			switch (referenceId) {
			case 2:
				return Region.instance.getTotalStealDiamond ();
			case 3:
				return Region.instance.getTotalStealZion ();
			default:
				return Region.instance.getTotalStealMetal ();
			}

		case CampaignTypeEnum.TRADE_CREDITS:
			return Region.instance.getMarketTotalTrade ();
		}

		throw new Exception ("Unknown campaign type");
	}

	/// <summary>
	/// Highest level among defenses of that config, or 0 when there are none.
	/// </summary>
	private int getMaxDefenseLevel(int cfgId)
	{
		int maxLevel = 0;
		foreach (Defense defense in Region.instance.getDefenses())
			if (defense.getCfgId () == cfgId)
				maxLevel = Mathf.Max (maxLevel, defense.getLevel ());
		return maxLevel;
	}

	/// <summary>
	/// Counts upgrades beyond level 1: levels 1, 3 and 2 sum to 0 + 2 + 1 = 3.
	/// </summary>
	private int getTotalTechLevels()
	{
		int sum = 0;
		List<int> levels = Region.instance.getTechnologies ();
		foreach (int level in levels)
			sum += level - 1;
		return sum;
	}

	public long getCurrentValue()
	{
		return _currentValue;
	}

	public long getTargetValue()
	{
		return _targetValue;
	}

	/// <summary>
	/// Campaigns about the three hangar buildings ignore the per-campaign key and use a shared
	/// description that names the ship unlocked at the target level.
	/// </summary>
	public string getDescription()
	{
		string descriptionKey = "campaign." + cfg.getCode () + ".description";
		switch (cfg.getType ()) {
		case CampaignTypeEnum.MEDALS:
			return getLeagueDescription (descriptionKey);
		case CampaignTypeEnum.MOTHERSHIP_TRAIN:
			return getMotherTrainingDescription (descriptionKey);
		default:
			if(cfg.getBuildingCfgId() == CfgBuilding.FK_BUILDING_HANGAR_M || cfg.getBuildingCfgId() == CfgBuilding.FK_BUILDING_HANGAR_D || cfg.getBuildingCfgId() == CfgBuilding.FK_BUILDING_HANGAR_Z)
				return getHangarDescription ();

			return Language.get (descriptionKey, new string[]{ "<b>" + NumberUtils.format (_targetValue) + "</b>" });
		}
	}

	/// <summary>
	/// Picks the first league, in config order, whose medal requirement is at least the target.
	/// </summary>
	private string getLeagueDescription(string descriptionKey)
	{
		CfgLeague target = null;
		foreach (CfgLeague league in Game.instance.getCfgLeagues()) {
			if (league.getMedalsRequired () >= this._targetValue) {
				target = league;
				break;
			}
		}
		return Language.get (descriptionKey, new string[]{ "<b>" + NumberUtils.format (_targetValue) + "</b>", "<b>" + target.getName () + "</b>" });
	}

	/// <summary>
	/// Looks for the ship of this hangar whose required building level equals the target.
	/// </summary>
	private string getHangarDescription()
	{
		CfgBuilding cfgBuilding = Game.instance.getCfgBuilding(cfg.getBuildingCfgId ());
		CfgShip target = null;
		foreach (CfgShip ship in Game.instance.getCfgShips()) {
			if (ship.getCfgBuildingId () == cfg.getBuildingCfgId () && ship.getLevelRequirements ().getBuildingLevel () == this._targetValue) {
				target = ship;
				break;
			}
		}
		return Language.get ("campaign.chang.description", new string[]{ cfgBuilding.getName(), "<b>" + NumberUtils.format (_targetValue) + "</b>", "<b>" + target.getName () + "</b>" });
	}

	/// <summary>
	/// Scans mother ship levels 1 to 19 and reports the first one that allows training, or 1 if
	/// none does.
	/// </summary>
	private string getMotherTrainingDescription(string descriptionKey)
	{
		int maxCanTrainLevel = 1;
		for(int i = 1; i < 20; i++){
			CfgMotherShipLevel cfgMs = Game.instance.getCfgMsLevel (i);
			if (cfgMs.canTrain()) {
				maxCanTrainLevel = i;
				break;
			}
		}
		return Language.get(descriptionKey, new string[]{"<b>" + NumberUtils.format(_targetValue) + "</b>", maxCanTrainLevel.ToString()});
	}

	/// <summary>
	/// For example, campaign 7 on step 3 with a pending reward serialises as "7@3@1".
	/// </summary>
	public string getActionString()
	{
		return cfgId + "@" + currentStep + "@" + (finished ? "1" : "0");
	}
}
