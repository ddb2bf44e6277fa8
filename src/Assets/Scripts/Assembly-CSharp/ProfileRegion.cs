/*
 * Holds a snapshot of a player profile passed in through the constructor, with technology levels
 * and a mothership set afterwards. Building levels are looked up by config id against five stored
 * fields, and technology levels by a 1-based config id into the list. The mothership is created
 * with defaults on first request if none was set. League data is resolved from the game config on
 * each call.
 */
using System.Collections.Generic;

public class ProfileRegion : IBaseRegion {

	int userId;
	int allianceId;
	int medals;
	int leagueId;
	int experienceLevel;
	int hqLevel;
	int podiumLevel;
	int h1Level;
	int h2Level;
	int huLevel;
	int unitsSpace;
	int attacksWon;
	int defensesWon;
	int currentTrainZone;
	long totalStealMetal;
	long totalStealDiamond;
	long totalStealZion;

	string userName;
	string allianceName;

	ProfileMotherShip motherShip;

	/// <summary>
	/// Stored as given, not copied; it must be set before getTechnologyLevel is called.
	/// </summary>
	List<int> technologiesLevels;

	public ProfileRegion(int userId, string name, int allianceId, string allianceName, int experienceLevel, int leagueId, int medals,
		int hqLevel, int podiumLevel, int h1Level, int h2Level, int huLevel, int unitsSpace, int attacksWon, int defensesWon, int currentTrainZone,
		long totalStealMetal, long totalStealDiamond, long totalStealZion) {
		this.userId = userId;
		this.userName = name;
		this.allianceId = allianceId;
		this.allianceName = allianceName;
		this.experienceLevel = experienceLevel;
		this.leagueId = leagueId;
		this.medals = medals;
		this.hqLevel = hqLevel;
		this.podiumLevel = podiumLevel;
		this.h1Level = h1Level;
		this.h2Level = h2Level;
		this.huLevel = huLevel;
		this.unitsSpace = unitsSpace;
		this.attacksWon = attacksWon;
		this.defensesWon = defensesWon;
		this.currentTrainZone = currentTrainZone;
		this.totalStealMetal = totalStealMetal;
		this.totalStealDiamond = totalStealDiamond;
		this.totalStealZion = totalStealZion;
	}

	public void setTechnologiesLevels(List<int> list) {
		technologiesLevels = list;
	}

	public void setMothership(string name, int xpLevel) {
		// Uses podiumLevel as the mothership level, matching the default built in
		// getBaseMotherShip.
		motherShip = new ProfileMotherShip(name, podiumLevel, xpLevel);
	}

	public int getUserId() {
		return userId;
	}

	public string getUserName() {
		return userName;
	}

	public void setUserName(string userName) {
		this.userName = userName;
	}

	/// <summary>
	/// Only the headquarters, mothership and three hangar ids map to a field; any other id yields
	/// 0.
	/// </summary>
	public int getBuildingLevel(int cfgId) {
		if (cfgId == (int)BuildingEnum.HEADQUARTERS) {
			return hqLevel;
		}
		if (cfgId == (int)BuildingEnum.MOTHERSHIP) {
			return podiumLevel;
		}
		if (cfgId == (int)BuildingEnum.HANGAR_1) {
			return h1Level;
		}
		if (cfgId == (int)BuildingEnum.HANGAR_2) {
			return h2Level;
		}
		if (cfgId == (int)BuildingEnum.HANGAR_ULTRA) {
			return huLevel;
		}
		return 0;
	}

	public int getTechnologyLevel(int cfgId) {
		// Config ids start at 1, so id 3 reads index 2; an id past the end of the list throws.
		return technologiesLevels[cfgId - 1];
	}

	public int getExperienceLevel() {
		return experienceLevel;
	}

	public IBaseMotherShip getBaseMotherShip() {
		// Without setMothership, a default named "MotherShip" at experience 0 is created once and
		// cached.
		if (motherShip == null) {
			motherShip = new ProfileMotherShip("MotherShip", podiumLevel, 0);
		}
		return motherShip;
	}

	public ProfileMotherShip getMotherShip() {
		// The cast holds because motherShip is only ever assigned a ProfileMotherShip.
		return (ProfileMotherShip) getBaseMotherShip();
	}

	public int getMedals() {
		return medals;
	}

	public int getUnitsSpace() {
		return unitsSpace;
	}

	public int getAttacksWon() {
		return attacksWon;
	}

	public int getDefensesWon() {
		return defensesWon;
	}

	public int getCurrentTrainZone() {
		return currentTrainZone;
	}

	public long getTotalStealMetal() {
		return totalStealMetal;
	}

	public long getTotalStealDiamond() {
		return totalStealDiamond;
	}

	public long getTotalStealZion() {
		return totalStealZion;
	}

	public CfgLeague getLeague() {
		return Game.instance.getCfgLeague(leagueId);
	}

	public int getLeagueId() {
		return leagueId;
	}

	public bool hasAlliance() {
		// An alliance id of 0 means the player has no alliance.
		return allianceId != 0;
	}

	public string getAllianceName() {
		return allianceName;
	}

	public int getAllianceId() {
		return allianceId;
	}

}
