/*
 * Represents a removable debris structure on the region map. init loads its config, sprite and
 * scale, then either places it on the building terrain or hides that terrain. When removal
 * finishes, removeDebris adds the stored rubits as resources and posts a notification. Cancelling
 * sends a cancel action to the server and ends the upgrade. getActionString writes its state as an
 * @-separated record.
 */
using UnityEngine;

public class Debris : BaseStructure {

	private CfgDebris cfgDebris;
	private int rubits;
	private bool buildingSide;

	/** Init a building debris */
	public void init (int itemId, int cfgId, int level, bool buildingSide, int rubits) {
		this.cfgDebris = Game.instance.getCfgDebris (cfgId);
		init(itemId, cfgDebris, level);
		string code = cfgDebris.getCode ();
		name = code;

		srStructure.sprite = General.getSprite(RegionController.getDebrisAtlas(), code);
		srStructure.transform.localScale = cfgDebris.getRegionScale();

		this.buildingSide = buildingSide;
		this.rubits = rubits;

		// Only building-side debris keeps its terrain object; for other debris the terrain is
		// disabled.
		if (this.buildingSide) {
			setTerrain (tTerrain);
		} else {
			tTerrain.gameObject.SetActive (false);
		}
	}

	public override void checkItemId (int removedId) {
	}

	public bool isBuildingSide () {
		return buildingSide;
	}

	protected override string getLanguageKey () {
		return "debris";
	}

	public CfgDebris getCfg () {
		return cfgDebris;
	}

	public void removeDebris () {
		// A zero or negative rubit count adds no resources and uses the plain finish message.
		if (rubits > 0) {
			Region.instance.addResources (new GameResources (rubits));
			NotificationManager.add (Language.get ("debris.remove.finishedWithBonus", new string[] { getName (), rubits + string.Empty }));
		} else {
			NotificationManager.add (Language.get ("debris.remove.finished", getName ()));
		}
	}

	protected override Sprite getConstructionIcon () {
		return General.cleaningSprite;
	}

	public override void cancelUpgrade (GameResources resources, float secondsFromStart) {
		Server.sendWithTime (ActionEnum.STRUCTURE_CANCEL, secondsFromStart, itemId, resources.metal, resources.diamond, resources.zion);
		NotificationManager.add (Language.get ("debris.remove.canceled", getName ()));
		finishUpgrade ();
	}

	/// <summary>
	/// Fields in order: config id, level, tile x, tile y, building side as 1 or 0, rubits,
	/// upgradeLeft; for example 3@1@4@7@1@20@0.
	/// </summary>
	public string getActionString () {
		return cfgId + "@" + level + "@" + tilePos.x + "@" + tilePos.y + "@"
			+ (buildingSide ? "1" : "0") + "@" + rubits + "@" + upgradeLeft;
	}

}
