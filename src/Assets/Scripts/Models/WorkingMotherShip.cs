// A mothership component being upgraded: cfgId = component id, level = the level it reaches.
public class WorkingMotherShip : WorkingBase {

	/// <summary>
	/// A new upgrade: the time left starts at the whole construction time of the level being
	/// reached.
	/// </summary>
	public WorkingMotherShip(int componentId, int targetLevel)
		: this(componentId, targetLevel, getSeconds(componentId, targetLevel)) {
	}

	/// <summary>
	/// Resumes loaded work with its saved seconds left, while the total is still read from the cfg
	/// of that level.
	/// </summary>
	public WorkingMotherShip(LoadingData.BuildingWorking work)
		: this(work.cfgId, work.level, work.left) {
	}

	/// <summary>
	/// Both public constructors end here, so the base always gets the cfg construction time as its
	/// fourth argument.
	/// </summary>
	private WorkingMotherShip(int componentId, int targetLevel, int left)
		: base(componentId, targetLevel, left, getSeconds(componentId, targetLevel)) {
	}

	private static int getSeconds(int componentId, int targetLevel) {
		return Game.instance.getCfgMsComponent(componentId).getLevelInfo(targetLevel).getConstructionSeconds();
	}

	private CfgMotherShipComponent getCfg() {
		return Game.instance.getCfgMsComponent(cfgId);
	}

	protected override void complete() {
		Region.instance.addMotherShipComponentLevel(getCfg());
	}

	protected override GameResources getPrice() {
		return getCfg().getPrice(level);
	}

	public override string getMiniModalKey() {
		return "motherShip";
	}

	public override string getCfgName() {
		return getCfg().getName();
	}
}
