// The mothership in training (cfgId 0, level 1 on the wire); at the end its training xp waits to be collected.
public class WorkingMotherShipTraining : WorkingBase {

	public WorkingMotherShipTraining(int seconds)
		: base(0, 1, seconds, getTrainingSeconds(seconds)) {
	}

	private static int getTrainingSeconds(int seconds) {
		MotherShip motherShip = Region.instance.getMotherShip();
		return motherShip != null && motherShip.getLevel() > 0 ? motherShip.getTrainingSeconds() : seconds;
	}

	protected override void complete() {
		MotherShip motherShip = Region.instance.getMotherShip();
		motherShip.getBuilding().showMotherTrainingCollect(motherShip.getTrainingXP());
	}

	protected override GameResources getPrice() {
		return Region.instance.getMotherShip().getCfgLevel().getTrainingPrice();
	}

	public override string getMiniModalKey() {
		return "motherShipTraining";
	}

	public override string getCfgName() {
		return Region.instance.getMotherShip().getName();
	}
}
