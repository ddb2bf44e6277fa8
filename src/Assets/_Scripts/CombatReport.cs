/*
 * Fills one combat report entry: the victory or defeat header, opponent details, damage, medal
 * change, loot, revenge controls and elapsed time. init resets the fleet area and grays out the
 * mothership icon. setShip must then be called for each ship entry to rebuild the fleet list and
 * light up the mothership. Revenge clicks pass this report to ReportController, which can read
 * back the id, user id and name.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class CombatReport : MonoBehaviour {

	public Text txMetal;
	public Text txDiamond;
	public Text txZion;
	public Text txMedals;
	public Text txName;
	public Text txAlliance;
	public Text txDamage;
	public Text txMedalsDif;
	public Text txTimestamp;
	public Text txMotherLevel;
	public Transform tShips;
	public Image iMotherShip;
	public GameObject goDefMedals;
	public GameObject goResult;
	public GameObject goRevenge;
	public Object shipPrefab;

	private long seconds;
	private int userId;
	private int id;
		
	/// <summary>
	/// Call before any setShip, because this destroys earlier ship entries and resets the
	/// mothership icon.
	/// </summary>
	public void init (int id, bool isAttacker, GameResources resources, bool withZion, int userId, string name, string alliance, int medals,
		float damage, int attackerMedals, long seconds, bool isNew, bool isRevenge, bool revenged, bool canRevenge) {

		this.id = id;
		this.userId = userId;
		// The attacker wins at 50% damage or more and the defender wins below it, so exactly 0.5
		// counts as an attacker victory.
		bool isVictory = isAttacker ? damage >= 0.5f:damage < 0.5f;

		setResultHeader (isVictory);
		txName.text = name;
		txAlliance.text = alliance;

		// Bot opponents have no medal count, so that block is hidden.
		if (name == "BOT") {
			goDefMedals.SetActive (false);
		} else {
			goDefMedals.SetActive (true);
			txMedals.text = NumberUtils.format (medals);
		}

		setRevenge (isAttacker, isRevenge, revenged, canRevenge);

		txDamage.text = Mathf.RoundToInt (damage * 100) + "%";
		// The medal change shown is fixed: +2 for any victory and -1 for any defeat.
		txMedalsDif.text = (isVictory) ? "+2":"-1";

		// Passing isAttacker as withLeagueBonus means only winning attackers see their loot raised
		// by their league's steal bonus.
		GameResources loot = getLoot (resources, attackerMedals, damage, isAttacker);
		txMetal.text = NumberUtils.format (loot.metal);
		txDiamond.text = NumberUtils.format (loot.diamond);

		if (withZion) {
			txZion.text = NumberUtils.format (loot.zion);
		} else {
			txZion.transform.parent.gameObject.SetActive (false);
		}

		txTimestamp.color = (isNew) ? UIColor.DARK_ORANGE:UIColor.GREY;

		this.seconds = seconds;
		updateTime ();

		// The loop stops before index 0, so the first child of tShips, which is not an
		// instantiated ship, is never destroyed.
		for (int i = tShips.childCount - 1; i > 0; i--) {
			Destroy (tShips.GetChild (i).gameObject);
		}

		iMotherShip.material = General.grayScale;
		txMotherLevel.transform.parent.gameObject.SetActive (false);

		tShips.Find ("Margin").gameObject.SetActive (false);
	}
		
	private void setRevenge (bool isAttacker, bool isRevenge, bool revenged, bool canRevenge) {
		Text txRevenge = goRevenge.transform.Find ("Text").GetComponent<Text> ();
		Button btRevenge = goRevenge.transform.Find ("Button").GetComponent<Button> ();
		if (isRevenge) {
			txRevenge.text = Language.get ("reports.revenge.text");
			txRevenge.gameObject.SetActive (true);
			btRevenge.gameObject.SetActive (false);
		} else if (isAttacker || (!revenged && !canRevenge)) {
			goRevenge.SetActive (false);
			return;
		} else {
			btRevenge.transform.Find ("Text").GetComponent<Text> ().text = Language.get ("reports.revenge.button");
			btRevenge.onClick.RemoveAllListeners ();

			// A revenged report keeps a disabled, grayed button with no listener, while an open
			// one gets the click handler.
			if (revenged) {				
				btRevenge.enabled = false;
				btRevenge.transform.Find ("Image").GetComponent<Image> ().material = General.grayScale;
			} else {
				btRevenge.onClick.AddListener (onRevenge);
				btRevenge.transform.Find ("Image").GetComponent<Image> ().material = null;
			}
			btRevenge.gameObject.SetActive (true);
			txRevenge.gameObject.SetActive (false);
		}

		goRevenge.SetActive (true);
	}

	private void onRevenge () {
		Game.getController<ReportController> ().callRevengeCheck (this);
	}

	private void setResultHeader (bool isVictory) {
		string sKeyResult = "reports.victory.title";
		Color cResult = UIColor.GREEN;

		if (!isVictory) {
			sKeyResult = "reports.defeat.title";
			cResult = UIColor.RED;
		}

		Text txResult = goResult.transform.Find ("Text").GetComponent<Text> ();
		txResult.text = Language.get (sKeyResult);
		txResult.color = cResult;

		goResult.transform.Find ("Left").GetComponent<Image> ().color = cResult;
		goResult.transform.Find ("Right").GetComponent<Image> ().color = cResult;
	}

	public void updateTime () {
		txTimestamp.text = NumberUtils.getAgoTime (seconds);
	}

	public void setShip (int cfgId, int quantity, int level) {
		// Entries with zero ships are skipped, and config id 100 is the mothership, which is shown
		// by recoloring and labeling its icon instead of adding a list item.
		if (quantity == 0) return;
		if (cfgId == 100) {
			iMotherShip.material = null;
			txMotherLevel.text = level.ToString ();
			txMotherLevel.transform.parent.gameObject.SetActive (true);
			return;
		}
				
		GameObject goShip = (GameObject)Instantiate (shipPrefab, Vector3.zero, Quaternion.identity);
		Transform tShip = goShip.transform;

		tShip.SetParent (tShips);
		tShip.localScale = Vector3.one;

		CfgShip cfgShip = Game.instance.getCfgShip (cfgId);
		tShip.name = cfgShip.getCode ();

		Image image = tShip.Find ("Mask/Image").GetComponent<Image> ();
		image.sprite = cfgShip.getSprite (level);
		image.transform.localScale = cfgShip.getScale (0.235f);
		image.SetNativeSize ();

		tShip.Find ("Quantity/Text").GetComponent<Text> ().text = quantity.ToString ();
		tShip.Find ("Level/Text").GetComponent<Text> ().text = level.ToString ();

		// The margin object appears once tShips has more than 8 children, counting the non-ship
		// children.
		if (tShips.childCount > 8) {
			tShips.Find ("Margin").gameObject.SetActive (true);
		}
	}

	/// <summary>
	/// Uses prod to scale the loot by 1 plus the steal bonus of the league that attackerMedals
	/// falls in, but only when the bonus applies and damage is at least 0.5. Otherwise the loot
	/// passed in is returned as it is.
	/// </summary>
	private GameResources getLoot (GameResources loot, int attackerMedals, float damage, bool withLeagueBonus) {
		if (withLeagueBonus && damage >= 0.5f) {
			return loot.prod (1 + Game.instance.getCfgLeagueFromMedals (attackerMedals).getStealBonus ());
		} else {
			return loot;
		}
	}

	public int getUserId () {
		return userId;
	}

	public string getUserName () {
		return txName.text;
	}

	public int getId () {
		return id;
	}
}
