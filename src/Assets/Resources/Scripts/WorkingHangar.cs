using System.Collections.Generic;

// The ships queue of a hangar (also the unpaid pending list of Hangar).
// list[0] is the batch in construction, later items wait their turn (the order of the wire and of Building.getActionString).
public class WorkingHangar : WorkingBase {
	private static int versionCounter = 0;

	public List<ConstructionItem> list = new List<ConstructionItem>();
	public int version;		// changes with any quantity
	public int sizeVersion;	// changes when an item is added or removed
	private int nextSeconds;	// seconds until the next unit of list[0] is ready

	public WorkingHangar(int shipId, int quantity) : base(0, 0, 0, 0) {
		addUnit(shipId, quantity);
	}

	// per item cfgId = ship id, level = quantity; the first carries the seconds until its whole batch is built
	public WorkingHangar(List<LoadingData.BuildingWorking> works) : base(0, 0, 0, 0) {
		foreach (LoadingData.BuildingWorking work in works) {
			addUnit(work.cfgId, work.level);
		}
		if (list.Count > 0) {
			LoadingData.BuildingWorking first = works[0];
			nextSeconds = System.Math.Max(0, first.left - (first.level - 1) * list[0].unitConstructionSeconds);
			updateLeft();
		}
	}

	public void addUnit(int shipId, int quantity) {
		if (quantity <= 0) {
			return;
		}
		ConstructionItem last = list.Count > 0 ? list[list.Count - 1] : null;
		if (last != null && last.cfg.getId() == shipId) {
			upgradeDuration += last.addQuantity(quantity);
		} else {
			ConstructionItem item = new ConstructionItem(Game.instance.getCfgShip(shipId), quantity);
			list.Add(item);
			upgradeDuration += item.getConstructionSeconds();
			if (list.Count == 1) {
				nextSeconds = item.unitConstructionSeconds;
			}
			sizeVersion = ++versionCounter;
		}
		version = ++versionCounter;
		updateLeft();
	}

	// quantity is clamped to what the item holds; paid: the units were paid, so they are refunded
	public void cancelUnit(int index, ref int quantity, bool paid) {
		if (index < 0 || index >= list.Count) {
			quantity = 0;
			return;
		}
		ConstructionItem item = list[index];
		quantity = System.Math.Min(quantity, item.quantity);
		if (quantity <= 0) {
			quantity = 0;
			return;
		}
		if (paid) {
			Region.instance.addResources(item.cfg.getPrice().prod(quantity));
		}
		item.quantity -= quantity;
		item.calcSpace();
		upgradeDuration -= quantity * item.unitConstructionSeconds;
		if (item.quantity == 0) {
			list.RemoveAt(index);
			sizeVersion = ++versionCounter;
			if (index == 0 && list.Count > 0) {
				nextSeconds = list[0].unitConstructionSeconds;
			}
		}
		version = ++versionCounter;
		updateLeft();
	}

	public int getNextSeconds() {
		return nextSeconds;
	}

	public int getSpace() {
		int space = 0;
		foreach (ConstructionItem item in list) {
			space += item.space;
		}
		return space;
	}

	public int getQuantityBuilding(int shipId) {
		int quantity = 0;
		foreach (ConstructionItem item in list) {
			if (item.cfg.getId() == shipId) {
				quantity += item.quantity;
			}
		}
		return quantity;
	}

	// builds the units whose time has come, carrying the extra seconds to the next ones
	public override bool refresh(int deltaSeconds) {
		nextSeconds -= deltaSeconds;
		while (list.Count > 0 && nextSeconds <= 0) {
			ConstructionItem item = list[0];
			int built = item.refresh(nextSeconds, 0);
			int extra = -nextSeconds - (built - 1) * item.unitConstructionSeconds;
			Region.instance.addShips(item.cfg.getId(), built);
			version = ++versionCounter;
			if (item.quantity == 0) {
				list.RemoveAt(0);
				sizeVersion = ++versionCounter;
				if (list.Count == 0) {
					break;
				}
			}
			nextSeconds = list[0].unitConstructionSeconds - extra;
		}
		updateLeft();
		return list.Count == 0;
	}

	protected override void complete() {
		foreach (ConstructionItem item in list) {
			Region.instance.addShips(item.cfg.getId(), item.quantity);
		}
		list.Clear();
		version = ++versionCounter;
		sizeVersion = ++versionCounter;
		updateLeft();
	}

	// whole queue: seconds of the batch in construction plus the waiting ones
	private void updateLeft() {
		int left = 0;
		for (int i = 0; i < list.Count; i++) {
			left += i == 0 ? nextSeconds + (list[0].quantity - 1) * list[0].unitConstructionSeconds : list[i].getConstructionSeconds();
		}
		upgradeLeft = left;
		upgradeDuration = list.Count == 0 ? 0 : System.Math.Max(upgradeDuration, left);
	}

	// unbuilt units are refunded in full
	public override float getCancelPercentage(int dif) {
		return 1f;
	}

	protected override GameResources getPrice() {
		GameResources price = new GameResources(0, 0, 0);
		foreach (ConstructionItem item in list) {
			price.add(item.cfg.getPrice().prod(item.quantity));
		}
		return price;
	}

	public override string getMiniModalKey() {
		return "hangar";
	}

	public override string getCfgName() {
		Building building = getBuilding();
		return building != null ? building.getName() : "";
	}
}
