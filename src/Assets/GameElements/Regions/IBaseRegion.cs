// A player's base as the cfg requirements and the profile read it: the own Region or another player's ProfileRegion.
public interface IBaseRegion {
	int getUserId();
	string getUserName();
	int getBuildingLevel(int cfgId);
	int getTechnologyLevel(int cfgId);
	int getExperienceLevel();
	IBaseMotherShip getBaseMotherShip();
	int getMedals();
	int getUnitsSpace();
	int getAttacksWon();
	int getDefensesWon();
	int getCurrentTrainZone();
	long getTotalStealMetal();
	long getTotalStealDiamond();
	long getTotalStealZion();
	CfgLeague getLeague();
	bool hasAlliance();
	string getAllianceName();
	int getAllianceId();
}
