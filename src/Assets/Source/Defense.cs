/*
 * Sets up and runs one placed defense structure. init loads its config, picks the base and
 * animation sprites, places the slot and glow, and shows the level and shield indicators. Shield
 * upgrades go through checkAndPayShield, which checks the limits and the resources, can pay, and
 * then calls incrementShieldLevel to notify the server. Each leveled cfgId-5 defense adds its
 * level's decimal value to the powerBonus of other leveled defenses in its range, and any bonus
 * above 1 lights the glow. runAnim throttles by the config interval and hands off to per-type
 * animations that share the anim index, target, direction and wait fields.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.U2D;

public class Defense : BaseStructure {

	public Transform tSlot;
	public SpriteRenderer srGlow;

	/// <summary>
	/// Shared by all defenses and pre-incremented in init, so the first defense gets id 101.
	/// </summary>
	public static int itemIdCounter = 100;
	/// <summary>
	/// Shared glow phase read by glowBaseAnim: values up to 100 ramp the alpha up, and values above
	/// 100 ramp it down.
	/// </summary>
	public static int animGlowIndex = 1;

	private int shieldLevel;
	private float powerBonus = 1f;
	private Sprite[] animSprites;
	private SpriteRenderer srAnim;
	private CfgDefense cfgDefense;

	private float animLastCall;
	private int animCurrentIndex;
	private int animTargetIndex;
	/// <summary>
	/// Number of throttled runAnim calls still to skip before the next animation step.
	/// </summary>
	private int animIterationWait;
	private bool animUp;
	private bool animSwitch;

	/** Init a defense (Constructor) */
	public void init (int cfgId, int level, int shieldLevel) {
		// The config is loaded first because base init receives it and every later branch reads
		// it.
		this.cfgDefense = Game.instance.getCfgDefense (cfgId);
		init(++itemIdCounter, cfgDefense, level);
		this.shieldLevel = shieldLevel;
		string code = cfgDefense.getCode ();
		name = code;

		srStructure.sprite = General.getSprite(General.getDefenseGeneralAtlas(), code);

		srAnim = srStructure.transform.Find("Anim").GetComponent<SpriteRenderer>();
		srGlow.enabled = false;

		if (cfgDefense.getAnimType() != DefenseAnimEnum.NONE) {
			string pngName = code + "-anim";
			// Source sprites by cfgId: 5 takes a single frame and 7 takes three frames, both from
			// the region atlas. 12 and 13 take every frame from the region atlas, and the rest
			// come from the general atlas.
			switch(this.cfgId) {
			case 5:
				animSprites = new Sprite [1];
				animSprites[0] = General.getSprite (getAtlas(true), pngName);
				break;
			case 7:
				animSprites = General.getSprites (getAtlas(true), pngName, 3);
				break;
			case 12:
			case 13:
				animSprites = General.getSprites (getAtlas(true), pngName);
				break;
			default:
				animSprites = General.getSprites (getAtlas(false), pngName);
				break;
			}
			srAnim.transform.localPosition = cfgDefense.getAnimAdjustment();
		}
		switch (cfgDefense.getAnimType ()) {
		case DefenseAnimEnum.NONE:
			srAnim.gameObject.SetActive (false);
			break;
		case DefenseAnimEnum.ROTATE:
		case DefenseAnimEnum.DEBUG:
			// Target equals current, so the first runRotateAnim step picks a new target. With 9
			// sprites, index 14 shows frame 9-(14-9)-2 = 2, flipped.
			animCurrentIndex = 14;
			animTargetIndex = 14;
			updateAnimSprite ();
			animIterationWait = 5;
			break;
		case DefenseAnimEnum.SEQUENCE:
		case DefenseAnimEnum.MINE:
		case DefenseAnimEnum.AMP:
			animCurrentIndex = 0;
			srAnim.sprite = animSprites [animCurrentIndex];
			// "damp" and "desus" start hidden with a random wait (Random.Range int upper bound is
			// exclusive): 20–59 ticks for damp, drawn at sorting order 1, and 5–155 for desus.
			if (name == "damp" || name == "desus") {
				srAnim.enabled = false;
				if (name == "damp") {
					animIterationWait = Random.Range (20, 60);
					srAnim.sortingOrder = 1;
				} else {
					animIterationWait = Random.Range (5, 156);
				}
			}
			break;
		}

		// Set defense level and type sprite
		if (cfgId == (int)DefenseEnum.GENERATOR) {
			RegionController.instance.terrainManager.setGateCollider (transform);
			// The generator has no slot, so this writes the level text on the gate collider and
			// hides the terrain sprite.
			setSlotLevel ();
		}
		if (cfgDefense.hasSlot()) {
			tSlot.gameObject.SetActive(true);
			// The offset grows with the slot size. A slot size of (4,3) gives position (0.04,
			// 0.0801, -10) and scale (1.4, 1.05).
			Vector2 grid = new Vector2 (0.01f, 0.0267f);
			float scaleFactor = 0.35f;
			tSlot.localPosition = new Vector3(cfgDefense.getSlotSize().x * grid.x, cfgDefense.getSlotSize().y * grid.y, -10);
			tSlot.localScale = cfgDefense.getSlotSize() * scaleFactor;

			setSlotLevel ();
			setShieldColor ();
		} else {
			tSlot.gameObject.SetActive(false);
			// Slotless cfgId 12 and 13 move the glow under the structure sprite, with a fixed
			// offset and half scale.
			if (this.cfgId == 12 || this.cfgId == 13) {
				srGlow.transform.SetParent (srStructure.transform);
				srGlow.transform.localPosition = new Vector3 (0.01f, -0.07f, 0f);
				srGlow.transform.localScale = new Vector3 (0.5f, 0.5f, 1f);
			}
		}
		setTerrain (tTerrain);
	}

	private SpriteAtlas getAtlas (bool regionAtlas) {
		if (regionAtlas) {
			return RegionController.instance.terrainManager.getDefensesRegionAtlas ();
		}
		return General.getDefenseGeneralAtlas ();
	}

	protected override void setTerrain (Transform tTerrain) {
		Vector2 size = cfg.getSize ();
		// Only sizes 3 and 2 rescale the terrain. Any other size keeps its current scale.
		if (size.x == 3f) {
			tTerrain.localScale = new Vector3 (1.59f, 1.59f, 1f);
		} else if (size.x == 2f) {
			tTerrain.localScale = new Vector3 (1.05f, 1.05f, 1f);
		}
	}

	public override void checkItemId (int removedId) {
		// Keeps ids contiguous after a removal: each id above the removed one shifts down by one.
		if (itemId > removedId) {
			itemId--;
		}
	}

	private void setShieldColor () {
		SpriteRenderer spriteRenderer = tSlot.Find ("Shield Light").GetComponent<SpriteRenderer> ();
		if (getShieldLevel () > 0) {
			spriteRenderer.gameObject.SetActive(true);
			spriteRenderer.color = getShieldColor ();
		}else {
			spriteRenderer.gameObject.SetActive(false);
		}
	}

	private void setSlotLevel () {
		// A slotless defense has no level sprite. Only the generator shows its level, as text.
		if (!cfgDefense.hasSlot ()) {
			if (cfgId == (int)DefenseEnum.GENERATOR) {
				transform.Find ("Gate Collider/Canvas/Level").GetComponent<Text> ().text = level + string.Empty;
				// Turn off terrain sprite
				tTerrain.gameObject.SetActive (false);
			}
			return;
		}
		SpriteRenderer spriteRenderer = tSlot.Find ("Level").GetComponent<SpriteRenderer> ();
		if (level > 0) {
			spriteRenderer.gameObject.SetActive(true);
			// The sprite depends on the region's HQ level as well as this level.
			// refreshLevelSprite redraws it for a given HQ level.
			spriteRenderer.sprite = getLevelSprite (Region.instance.getHQLevel ());
		} else {
			spriteRenderer.gameObject.SetActive(false);
		}
	}

	/** Return current color */
	public Color getShieldColor () {
		return getCfgShield().getColor (shieldLevel);
	}

	public void refreshLevelSprite (int hqLevel) {
		if (!cfgDefense.hasSlot ()) {
			return;
		}
		tSlot.Find ("Level").GetComponent<SpriteRenderer> ().sprite = getLevelSprite (hqLevel);
	}

	public Sprite getLevelSprite (int hqLevel) {
		return getCfg().getLevelSprite(hqLevel, level);
	}

	/** Return current Shield Level */
	public int getShieldLevel () {
		return shieldLevel;
	}

	public CfgDefense getCfg () {
		return this.cfgDefense;
	}

	/** Return current Level Info */
	public CfgLevelInfo getLevelInfo () {
		return cfg.getLevelInfo (level);
	}

	protected override string getLanguageKey () {
		return "defense";
	}

	public bool canUpgradeShield () {
		// Dry run: pay is false, so nothing is charged and the shield level stays the same.
		return checkAndPayShield (Region.instance, false).result;
	}

	public void incrementShieldLevel () {
		// No checks are made here. checkAndPayShield calls this only after a successful paid
		// check.
		shieldLevel++;
		setShieldColor();
		Server.send (ActionEnum.SHIELD_UPGRADE, itemId);
	}

	/** Check if shield has to be upgraded */
	public Response checkAndPayShield (Region region, bool pay) {
		Response response = new Response (this);
		// If is an uninitialized defense
		if (getLevel () == 0) {
			return response;
		}

		CfgShield cfgShield = Game.instance.getCfgShield();
		// The next level is the one checked: at shield 2, the limits and price for level 3 apply.
		int shieldLevel = getShieldLevel() + 1;

		if (shieldLevel > cfgShield.getMaxLevel ()) {
			return response;
		}

		// if TH level is valid yet
		if (!cfgShield.isFulfilled(shieldLevel)) {
			return response;
		}

		// Does region have resources for this level?
		GameResources resources = cfgShield.getPrice(shieldLevel);
		// A shortfall is stored as the response price before the isAllOk check.
		if (!region.canBuy(resources, false)) {
			response.price = resources;
		}

		if (response.isAllOk ()) {
			// Does region have resources for this level?
			if (region.canBuy (resources, pay)) {
				response.result = true;
				if (pay) {
					region.addExperiencePoints (resources.getExperiencePoints ());
					incrementShieldLevel();
				}
			} else {
				response.price = resources;
			}
		}

		return response;
	}

	protected override void finishUpgrade () {
		base.finishUpgrade ();
		// Redraws the slot level sprite, or the generator's level text, for the new level.
		setSlotLevel ();
	}

	public override void updatePosition (bool isValidPosition) {
		base.updatePosition (isValidPosition);
		// Moving a cfgId-5 defense recomputes every other leveled defense. Moving any other
		// defense recomputes only itself.
		if (!isValidPosition || level == 0) {
			return;
		}
		if (getCfgId() == 5) {
			updateAMPBonus ();
		} else {
			setBonusFromAMPs ();
		}
	}

	public static void updateAMPBonus () {
		foreach (Defense defense in Region.instance.getDefenses()) {
			if (defense.getCfgId() == 5 || defense.level == 0) {
				continue;
			}
			defense.setBonusFromAMPs ();
		}
	}

	private void setBonusFromAMPs () {
		// Starts at 1 and adds the decimal value of each in-range leveled cfgId-5 defense. Sources
		// of 0.1 and 0.15 give 1.25.
		powerBonus = 1f;
		foreach (Defense defense in Region.instance.getDefenses()) {
			if (defense.getCfgId() != 5 || defense.level == 0) {
				continue;
			}
			// Range is measured from each source's tile and uses the source's max range at its own
			// level.
			if (defense.isInRange (tilePos)) {
				powerBonus += (float) defense.getLevelInfo ().getDecimalValue ();
			}
		}
		// cfgId 7 rescales the bonus against its own level value. With powerBonus 1.2, own value 5
		// and maxRange(0) 3, bonus = round(0.2*2, 2) = 0.4, so powerBonus = 1 + 0.4/5 = 1.08.
		if (cfgId == 7) {
			float ampBonus = (float) getLevelInfo ().getDecimalValue ();
			float bonus = (float) NumberUtils.round((powerBonus - 1f) * (ampBonus - cfgDefense.getMaxRange(0)), 2);
			powerBonus = 1f + bonus / ampBonus;
		}
		srGlow.enabled = powerBonus > 1f;
	}

	private bool isInRange (Vector3 target) {
		float distance = Vector3.Distance (tilePos, target);
		// Both range ends are inclusive.
		return distance <= cfgDefense.getMaxRange(level) && distance >= cfgDefense.getMinRange();
	}

	public void runAnim () {
		// Real time is unaffected by Time.timeScale.
		float diffTime = Time.realtimeSinceStartup - animLastCall;

		// The glow updates on every call. The sprite steps only once the config interval has
		// passed.
		glowBaseAnim();

		if (diffTime < cfgDefense.getAnimationInterval()) {
			return;
		}

		if (animIterationWait == 0) {
			switch (cfgDefense.getAnimType()) {
			case DefenseAnimEnum.NONE:
				break;
			case DefenseAnimEnum.ROTATE:
				runRotateAnim ();
				break;
			case DefenseAnimEnum.DEBUG:
				runRotateAllAnim ();
				break;
			case DefenseAnimEnum.MINE:
				runMineAnim ();
				break;
			case DefenseAnimEnum.SEQUENCE:
				runSequenceAnim ();
				break;
			case DefenseAnimEnum.AMP:
				runAMPAnim ();
				break;
			}
		} else {
			// While waiting, each throttled call spends one wait tick instead of stepping.
			animIterationWait--;
		}
		animLastCall = Time.realtimeSinceStartup;
	}

	private void glowBaseAnim () {
		if (powerBonus <= 1f) {
			return;
		}
		// With index 50 the alpha is Lerp(0.2, 1, 0.5) = 0.6, with index 150 it is also 0.6, and
		// with index 200 it falls back to 0.2.
		bool up = animGlowIndex <= 100;
		float ratio = (animGlowIndex - (up ? 0 : 100)) / 100f;
		Color c = srGlow.color;
		c.a = Mathf.Lerp (0.2f, 1f, up ? ratio : 1 - ratio);
		srGlow.color = c;
	}

	private void runRotateAnim () {
		// On reaching the target, a new one is chosen and the defense pauses for 100–500 ticks.
		if (animTargetIndex == animCurrentIndex) {
			setNewTarget ();
			animIterationWait = 100 + Random.Range (0, 401);
			return;
		}

		if (animUp) {
			animCurrentIndex++;
			if (animCurrentIndex > 15) {
				animCurrentIndex = 0;
			}
		} else {
			animCurrentIndex--;
			if (animCurrentIndex < 0) {
				animCurrentIndex = 15;
			}
		}

		updateAnimSprite ();
	}

	private void setNewTarget () {
		bool isInverted = false;
		// Moves the target 3–5 of the 16 positions in a random direction. A target landing in 6–10
		// is pushed 5 further and the direction is forced the long way round: from 2, +5 gives 7,
		// which becomes 12 turning down through 1, 0, 15, 14 and 13.
		int targetToAdd = 3 + Random.Range (0, 3);
		if (Random.Range(0, 2) == 0) {
			animTargetIndex -= targetToAdd;
			if (animTargetIndex > 5 && animTargetIndex < 11) {
				animTargetIndex -= 5;
				animUp = true;
				isInverted = true;
			}
			if (animTargetIndex < 0) {
				animTargetIndex += 16;
			}
		} else {
			animTargetIndex += targetToAdd;
			if (animTargetIndex > 5 && animTargetIndex < 11) {
				animTargetIndex += 5;
				animUp = false;
				isInverted = true;
			}
			if (animTargetIndex > 15) {
				animTargetIndex -= 16;
			}
		}

		if (!isInverted) {
			// Unforced targets take the shorter way, as chosen by isUp.
			animUp = isUp ();
		}
	}

	public CfgShield getCfgShield () {
		return Game.instance.getCfgShield();
	}

	public float getPowerBonus () {
		return powerBonus;
	}

	private void updateAnimSprite () {
		int animAmountOfIndex = animSprites.Length;
		int idx = animCurrentIndex;
		// If index is a flipped index
		if (idx >= animAmountOfIndex) {
			srAnim.flipX = true;
			// Indexes past the sprite count reuse mirrored frames. With 9 sprites, index 9 shows
			// frame 7 flipped and index 15 shows frame 1 flipped.
			idx = animAmountOfIndex - (idx - animAmountOfIndex) - 2;
		} else {
			srAnim.flipX = false;
		}
		srAnim.sprite = animSprites [idx];
	}

	private bool isUp () {
		int diffCw, diffCcw;
		int totalIndex = 16;
		int currIdx = animCurrentIndex;
		int targetIndex = animTargetIndex;
		// Counts steps each way round the 16 positions, and a tie goes up. From 14 to 2: clockwise
		// 2+16-14 = 4 and counterclockwise 12, so the turn goes up.
		if (targetIndex > currIdx) {
			diffCw = targetIndex - currIdx;
			diffCcw = currIdx + totalIndex - targetIndex;
		} else {
			diffCw = targetIndex + totalIndex - currIdx;
			diffCcw = currIdx - targetIndex;
		}
		return diffCw <= diffCcw;
	}

	private void runRotateAllAnim () {
		// Spins through all 16 positions with no pauses.
		animCurrentIndex++;
		if (animCurrentIndex > 15) {
			animCurrentIndex = 0;
		}
		updateAnimSprite ();
	}

	private void runSequenceAnim () {
		animCurrentIndex++;
		if (animCurrentIndex >= animSprites.Length) {
			animCurrentIndex = 0;
			// "desus" hides after each full cycle and waits 33–153 ticks. Other names loop
			// straight away, and the next step shows the sprite again.
			if (name == "desus") {
				animIterationWait = 33 + Random.Range (0, 121);
				srAnim.enabled = false;
				return;
			}
		}
		srAnim.enabled = true;
		srAnim.sprite = animSprites [animCurrentIndex];
	}

	private void runMineAnim () {
		float initialY = cfgDefense.getAnimAdjustment().y;
		Vector3 position = srAnim.transform.localPosition;
		// Bobs between the config y and 0.3 above it in steps of 0.0075, which is 40 steps each
		// way. At a bound it flips direction and recurses once, so the call still moves.
		if (animUp) {
			if (position.y >= 0.3f + initialY) {
				animUp = false;
				runMineAnim ();
				return;
			}
			position.y += 0.0075f;
		} else {
			if (position.y <= initialY) {
				animUp = true;
				runMineAnim ();
				return;
			}
			position.y -= 0.0075f;
		}

		// Alternates on each call, so the frame advances every other movement step.
		if (animSwitch) {
			runSequenceAnim ();
		}
		if (name == "dinvm") {
			float alpha = 0f;
			// animTargetIndex is reused as a fade counter: 1–50 fades in and 51–100 fades out.
			// From 101 alpha is 0 until 120 resets it.
			animTargetIndex ++;
			if (animTargetIndex <= 50) {
				alpha = animTargetIndex / 50f;
			} else if (animTargetIndex <= 100) {
				alpha = 1f - (animTargetIndex - 50) / 50f;
			} else if (animTargetIndex >= 120) {
				animTargetIndex = 0;
			}
			srAnim.color = UIColor.getAlpha (alpha);
		}

		srAnim.transform.localPosition = position;
		animSwitch = !animSwitch;
	}

	private void runAMPAnim () {
		if (level == 0) {
			return;
		}
		Vector3 scale = srAnim.transform.localScale;
		// With max range 5 the target is 2.9 and the step is 0.152. The pulse restarts from 0.85,
		// hidden, for 50 ticks once it comes within 0.15 of the target.
		float targetScale = 1 + cfgDefense.getMaxRange(level) * 0.38f;
		float scaleStep = 0.08f * (targetScale - 1);
		if (scale.x + 0.15f >= targetScale) {
			scale = new Vector3 (0.85f, 0.85f, 1);
			animIterationWait = 50;
			srAnim.color = UIColor.WHITE;
			srAnim.enabled = false;
		} else {
			srAnim.enabled = true;
			scale.x += scaleStep;
			scale.y += scaleStep;
			float ratio = (scale.x - 1f) / (targetScale - 1f);
			if (ratio > 0.5f) {
				Color c = srAnim.color;
				// Past halfway the ring fades: at ratio 0.8 the alpha is 0.6.
				c.a = 1f - ratio/2f;
				srAnim.color = c;
			}
		}
		srAnim.transform.localScale = scale;
	}

	public string getActionString () {
		return cfgId + "@" + level + "@" + shieldLevel + "@" + tilePos.x.ToString ("#0.0") + "@" + tilePos.y.ToString ("#0.0")
			+ (upgradeLeft > 0 ? "@" + upgradeLeft : string.Empty);
	}

}
