/*
 * Holds a mother ship's name, level, XP level and optional per-component levels, exposing them
 * through getters.
 */
using System.Collections.Generic;

public class ProfileMotherShip : IBaseMotherShip {

	string name;
	int level;
	int xpLevel;

	List<int> componentsLevels;

	public ProfileMotherShip(string name, int level, int xpLevel) {
		this.name = name;
		this.level = level;
		this.xpLevel = xpLevel;
	}

	public void setComponentsLevels(List<int> levels) {
		componentsLevels = levels;
	}

	/// <summary>
	/// cfgId is 1-based, so id 1 reads index 0; before levels are set, every component reports 0.
	/// </summary>
	public int getComponentLevel(int cfgId) {
		if (componentsLevels == null) {
			return 0;
		}
		return componentsLevels[cfgId - 1];
	}

	public string getName() {
		return name;
	}

	public int getXPLevel() {
		return xpLevel;
	}

	public int getLevel() {
		return level;
	}

}
