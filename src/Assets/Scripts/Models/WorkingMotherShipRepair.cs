// The mothership being repaired after a combat (cfgId 0, level 0 on the wire; started by the server).
// It costs nothing and gives nothing: when it ends the mothership is available again.
public class WorkingMotherShipRepair : WorkingBase {

	public WorkingMotherShipRepair(int seconds)
		: base(0, 0, seconds, seconds) {
	}

	protected override void complete() {
	}

	protected override GameResources getPrice() {
		return new GameResources(0, 0, 0);
	}

	public override string getMiniModalKey() {
		return "motherShipRepair";
	}

	public override string getCfgName() {
		return Region.instance.getMotherShip().getName();
	}
}
