/*
 * Base for mother-ship abilities, which subclasses drive by implementing run for each cycle. init
 * must come first: it stores the ship, the ability config and the UI button, records the start
 * cycle, sets status to DEPLOY and finds the button's Timer fill image. The helpers then show,
 * fill and fade that timer, match the ability sprite to the ship's facing, and grey the button
 * out.
 */
using UnityEngine;
using UnityEngine.UI;
using PathologicalGames;

public abstract class CombatMSAbilityBase {

	public SpriteRenderer srBoost;
	public CanvasGroup cgTimer;
	public Image iTimer;

	protected BoostStatusEnum status;
	protected bool applicable = true;
	protected int animIniCycle;

	protected CfgMotherShipAbility cfgMotherShipAbility;
	protected CombatMotherShip combatMothership;

	protected Sprite[] _animSprites;
	protected SpriteRenderer srAnim;

	private Transform tButton;
	private int iniCycle;

	protected CombatMSAbilityBase() {

	}

	public abstract bool run(int cycle);

	public virtual void init(CombatMotherShip combatMothership, CfgMotherShipAbility cfgMotherShipAbility, Transform tButton, int cycle) {
		this.combatMothership = combatMothership;
		this.cfgMotherShipAbility = cfgMotherShipAbility;
		this.iniCycle =	cycle;

		// Starts equal to iniCycle, but getStatusCycle measures from this field, while getIniCycle
		// keeps the first cycle.
		animIniCycle = cycle;

		this.status = BoostStatusEnum.DEPLOY;
		this.tButton = tButton;

		var tContainer = tButton.Find("Timer");
		cgTimer = tContainer.GetComponent<CanvasGroup>(); 
		iTimer = tContainer.Find("Fill").GetComponent<Image>(); 
	}

	/// <summary>
	/// Reads the config code and the ship, so init has to run first.
	/// </summary>
	protected void setAnimStuff() {
		_animSprites = General.getSprites(CombatController.getAtlas(), cfgMotherShipAbility.getCode());
		srAnim = combatMothership.transform.Find("AxisAdjustment/" + cfgMotherShipAbility.getCode()).GetComponent<SpriteRenderer>();
	}

	protected void updateAnimRotation() {
		// Uses the same frame index as the ship, so the effect turns with it.
		srAnim.sprite = this._animSprites[this.combatMothership.getRealSpriteIndex()];
		srAnim.flipX  = this.combatMothership.srAnim.flipX;
	}

	public CfgMotherShipAbility getCfgMotherShipAbility() {
		return this.cfgMotherShipAbility;
	}

	public BoostStatusEnum getStatusEnum() {
		return status;
	}

	public int getIniCycle() {
		return iniCycle;
	}

	public int getCfgId() {
		return this.cfgMotherShipAbility.getCfgId();
	}

	protected void showTimer(float alfaPerc) {
		cgTimer.alpha = alfaPerc;
		iTimer.fillAmount = 1;
	}

	protected void updateTimer(float perc) {
		// The fill drains as time passes: perc 0.25 leaves 0.75 filled.
		iTimer.fillAmount = 1 - perc;
	}

	protected void hideTimer(int cycleIndex) {
		// Fades over six steps: index 0 gives alpha 0.75, index 5 gives 0, and later indexes
		// change nothing.
		if (cycleIndex > 5)
			return;
		
		this.iTimer.fillAmount = 0;
		this.cgTimer.alpha = (1 - cycleIndex / 5f) * .75f;
	}

	public bool isApplicable() {
		return this.applicable;
	}

	protected void disableButton() {
		tButton.Find("Background").GetComponent<Image>().material = General.grayScale;
		tButton.Find("Image").GetComponent<Image>().material = General.grayScale;
	}

	public void motherDestroyed() {
		// Index 5 is the last fade step, so the timer goes fully transparent at once.
		this.hideTimer(5);
		this.disableButton();
	}

	protected int getStatusCycle(int cycle) {
		return cycle - this.animIniCycle;
	}

	protected float getCurrentDuration(int cycle) {
		// Each cycle counts as 0.03, so 100 cycles give 3.0.
		return getStatusCycle(cycle) * 0.03f;
	}
}
