// A mothership as the profile shows it.
public interface IBaseMotherShip {
	string getName();
	int getXPLevel();
	int getComponentLevel(int cfgId);
	int getLevel();
}
