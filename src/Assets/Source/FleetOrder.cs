/*
 * Compares a requested fleet, given as counts indexed by ship id minus 1, with the ships the
 * region owns or is building. It totals the price and the per-hangar build time for the shortfall.
 * The constructor runs parseFleet once. canShow then reports whether the order is worth offering:
 * the list is non-empty, at least one ship is missing, and no needed hangar is upgrading.
 */
using UnityEngine;
using System.Collections.Generic;

internal class FleetOrder {

	public GameResources totalPrice;
	public bool withoutSave;
	public bool hangarUnavailable;
	public bool alreadyDone;

	/// <summary>
	/// One running total per hangar, in getHangarIndex order. The construction time is the largest
	/// total, not the sum.
	/// </summary>
	private int [] hangarTimes;
	private List<int> remainingFleet;

	/** Create an empty fleet Order */
	public FleetOrder (List<int> fleet) {
		if (fleet == null || fleet.Count == 0) {
			// A null or empty fleet leaves the other fields null and only marks withoutSave, so
			// canShow returns false.
			withoutSave = true;
			return;
		}
		remainingFleet = new List<int>();
		totalPrice = new GameResources (0, 0, 0);
		hangarTimes = new int[3];
		hangarTimes [0] = 0;
		hangarTimes [1] = 0;
		hangarTimes [2] = 0;
		parseFleet(fleet);
	}

	private void parseFleet (List<int> fleet) {
		alreadyDone = true;
		foreach (CfgShip cfgShip in Game.instance.getCfgShips()) {
			// The fleet list must hold an entry for every configured ship id. A surplus shows up
			// as a negative count in remainingFleet.
			int qttyToBuild = addShip(cfgShip, fleet[cfgShip.getId() - 1]);
			if (qttyToBuild > 0) {
				alreadyDone = false;
				Building hangar = Region.instance.getBuilding(cfgShip.getCfgBuildingId());
				if (hangar.isUpgrading()) {
					hangarUnavailable = true;
				}
			}
			remainingFleet.Add(qttyToBuild);
		}
	}

	/** Add a ship to the fleet. Returns the ships remained quantity to construct
	 * (Region quantity + ships in constructions) */
	public int addShip (CfgShip cfgShip, int quantity) {
		// Asking for 10 with 4 owned and 3 in construction leaves 3 to price and time. A
		// non-positive remainder adds no cost.
		quantity -= Region.instance.getShipQuantity (cfgShip.getId());
		quantity -= Region.instance.getShipsInConstruction (cfgShip.getId(), cfgShip.getCfgBuildingId());
		if (quantity <= 0) {
			return quantity;
		}
		totalPrice.add (cfgShip.getPrice().prod (quantity));
		int time = cfgShip.getLevelInfo().getConstructionSeconds() * quantity;
		hangarTimes [getHangarIndex(cfgShip.getCfgBuildingId())] += time;
		return quantity;
	}

	/** Return contruction time in seconds */
	public int getConstructionTime () {
		return Mathf.Max (hangarTimes);
	}

	private int getHangarIndex (int cfgBuildingId) {
		switch (cfgBuildingId) {
		case (int)BuildingEnum.HANGAR_1:
			return 0;
		case (int)BuildingEnum.HANGAR_2:
			return 1;
		case (int)BuildingEnum.HANGAR_ULTRA:
			return 2;
		default:
			// Any hangar other than these three throws, so addShip fails for that ship.
			throw new System.Exception("Unknown CfgBuildingId " + cfgBuildingId);
		}
	}

	public bool canShow () {
		return !withoutSave && !hangarUnavailable && !alreadyDone;
	}

}
