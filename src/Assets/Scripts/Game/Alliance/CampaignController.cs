using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One card per configured campaign, built once in init and refreshed from the region's campaign
/// models each time the modal opens.
/// </summary>
public class CampaignController : LazyModalBaseController
{
	private System.Collections.Generic.List<Campaign> campaigns;
	private UIAnimation _moveAnim;
	private UIAnimation _fadeAnim;
	/// <summary>
	/// Config id of the first collectable campaign found by refreshAll; OnGUI scrolls to it once
	/// and resets it to 0.
	/// </summary>
	private int _waitingToCollectId;

	private System.Collections.Generic.List<Transform> tCampaigns = new System.Collections.Generic.List<Transform>();
	private bool isSmallScreen;
	
	public override void open()
	{
		base.open();
		if (!canOpen){
			return;
		}
		// Runs before the scroll reset, so any pending collectable id is already set when OnGUI
		// next runs.
		refreshAll();
		tPanel.Find("ScrollView").GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
	}

	void OnGUI()
	{
		// Ids 1 and 2 are cleared without moving the group.
		if (_waitingToCollectId <= 2){
			_waitingToCollectId = 0;
			return;
		}
		var scroll = tPanel.Find("ScrollView");
		var group = scroll.Find("Group").GetComponent<RectTransform>();
		// Layout must be rebuilt first so the card positions read below are current.
		Canvas.ForceUpdateCanvases();
		// Card list is 0-based while config ids start at 1.
		var p_dest = tCampaigns [_waitingToCollectId - 1].position;
		// Offset of the target card from the group's top, in the scroll view's space, becomes the
		// group's new vertical anchor.
		var p_local = scroll.InverseTransformPoint (group.position) - scroll.InverseTransformPoint (p_dest);
		group.anchoredPosition = new Vector2 (group.anchoredPosition.x, p_local.y);
		_waitingToCollectId = 0;
	}

	protected override bool init()
	{
		section = SectionEnum.CAMPAIGN;
		setTitle("campaign.title");

		var content = tPanel.Find("ScrollView/Group");
		//Load the campaign prefab
		var pCampaign = Resources.Load("Prefabs/Campaign");
		//Remove any campaign that has been used before
		for (var i = content.childCount - 1; i >= 0; i--){
			Object.Destroy(content.GetChild(i).gameObject);
		}
		isSmallScreen = Game.isSmallScreen();
		var layout = content.GetComponent<GridLayoutGroup>();
		// Small screens get one column, scaled up by 1.3; others get two columns at normal scale.
		layout.constraintCount = isSmallScreen ? 1 : 2;
		content.localScale = isSmallScreen ? new Vector3(1.3f, 1.3f, 1.3f) : Vector3.one;
		foreach (CfgCampaign cfgCampaign in Game.instance.getCfgCampaigns()){
			//Instantiate the campaign
			var campaign = ((GameObject)Object.Instantiate(pCampaign, Vector3.zero, Quaternion.identity)).transform;
			// Cards are appended in config order, so updateCampaign and onCollect can find a card
			// at config id minus 1.
			tCampaigns.Add(campaign);
			campaign.name = cfgCampaign.getCode();
			campaign.SetParent(content);
			campaign.localScale = Vector3.one;

			var details = campaign.Find("Details");
			var text = details.Find("Title").GetComponent<UnityEngine.UI.Text>();
			text.text = Language.get("campaign." + cfgCampaign.getCode() + ".title");
			text = details.Find("Reward/Title").GetComponent<UnityEngine.UI.Text>();
			text.text = Language.get("campaign.reward");

			var circle = campaign.Find("Left/Circle");
			text = circle.Find("Collect/Text").GetComponent<UnityEngine.UI.Text>();
			text.text = Language.get("campaign.collect").ToUpper();
			cfgCampaign.setBadge(circle.Find("Mask/Badge"));

			// Copied into a local so each button's delegate keeps its own campaign id.
			var fCfgId = cfgCampaign.getId();
			setListener(circle.Find("Collect"), delegate {
				onCollect(fCfgId);
			});

			var stepsCount = cfgCampaign.getStepsCount();
			// The prefab already holds step 1 in row 1, so clones start at j = 1 and are labelled
			// j + 1.
			if (stepsCount > 1){
				var tRow1 = campaign.Find("Left/Circle/Steps/Row 1");
				var tRow2 = campaign.Find("Left/Circle/Steps/Row 2");
				var tParent = (Transform)null;
				var tBaseStep = tRow1.Find("Step");
				for (var j = 1; j < stepsCount; j++){
					// With 4 steps, row 1 gets labels 1-2 and row 2 gets 3-4; with 5 steps, row 1
					// gets 1-3 and row 2 gets 4-5.
					if (isStepInFirstRow(j, stepsCount)){
						tParent = tRow1;
					} else {
						tParent = tRow2;
						tRow2.gameObject.SetActive(true);
					}
					addStep(tBaseStep, tParent, j + 1);
				}
			}
		}
		return true;
	}

	private bool isStepInFirstRow(int index, int stepsCount)
	{
		// Positions 0 and 1 are always in row 1; position 2 joins them only when there are 5
		// steps.
		return index == 0 || index == 1 || (stepsCount == 5 && index == 2);
	}

	private void addStep(Transform tBaseStep, Transform tParent, int index)
	{
		var step = ((GameObject)Object.Instantiate(tBaseStep.gameObject, Vector3.zero, Quaternion.identity)).transform;
		step.SetParent(tParent);
		step.transform.localScale = Vector3.one;
		// Label is the 1-based step number.
		step.GetComponentInChildren<Text>().text = index.ToString();
	}

	/*
	Gets the campaign model. If doesn't exist yet,
	it is created and added to the list
	*/
	private Campaign getCampaign(int cfgId)
	{
		if (campaigns == null){
			// The list is fetched once and then reused; new campaigns below are appended to it.
			campaigns = Region.instance.getCampaigns();
		}
		foreach (Campaign campaign in campaigns){
			if (campaign.getCfgId() == cfgId){
				return campaign;
			}
		}
		//0 original progress on a new campaign
		var newCampaign = new Campaign(cfgId);
		campaigns.Add(newCampaign);
		return newCampaign;
	}

	private void refreshAll()
	{
		foreach (CfgCampaign cfgCampaign in Game.instance.getCfgCampaigns()){
			var campaign = getCampaign(cfgCampaign.getId());
			campaign.refresh();
			updateCampaign(campaign);
			// Keeps only the first collectable campaign in config order.
			if (_waitingToCollectId <= 0 && campaign.isCollectable())
				_waitingToCollectId = cfgCampaign.getId();
		}
	}
	/*
	Called by the service to refresh the campaign
	UI even when the popup is not open
	*/
	public bool isAtLeastOneCollectable(CampaignTypeEnum[] types)
	{
		foreach (CfgCampaign cfgCampaign in Game.instance.getCfgCampaigns()){
			// A null types array means every campaign type is checked.
			if (types != null && !typeIncluded(types, cfgCampaign.getType())){
				continue;
			}
			var campaign = getCampaign(cfgCampaign.getId());
			// Stops at the first campaign whose refresh reports true; the rest are not refreshed
			// on this call.
			if (campaign.refresh()){
				return true;
			}
		}
		return false;
	}

	private bool typeIncluded(CampaignTypeEnum[] types, CampaignTypeEnum type)
	{
		foreach (CampaignTypeEnum t in types){
			if (type == t){
				return true;
			}
		}
		return false;
	}

	private void updateCampaign(Campaign campaign)
	{
		//0-starting (different from the logic)
		var index = campaign.getCfgId() - 1;
		var currentStep = campaign.getCurrentStep();
		var tCampaign = tCampaigns[index];
		//The small description at the right side
		var text = tCampaign.Find("Details/Text").GetComponent<UnityEngine.UI.Text>();
		text.text = campaign.getDescription();

		//If campaign has finished, shows the final result
		if (campaign.isFinished()){
			tCampaign.Find("Left/Text").gameObject.SetActive(false);
			tCampaign.Find("Left/Circle").GetComponent<UnityEngine.UI.Image>().sprite = Resources.Load<Sprite>("Campaign/circle-badge");
			tCampaign.Find("Left/Circle/Fill").GetComponent<UnityEngine.UI.Image>().fillAmount = 0;
			tCampaign.Find("Left/Circle/Steps").gameObject.SetActive(false);
			tCampaign.Find("Left/Circle/Mask/Badge").GetComponent<Image>().color = UIColor.WHITE;
			tCampaign.Find("Details/Reward").gameObject.SetActive(false);

			tCampaign.Find("Details/Finished").gameObject.SetActive(true);
			text = tCampaign.Find("Details/Finished/Done").GetComponent<UnityEngine.UI.Text>();
			text.text = Language.get("campaign.finished");
			text = tCampaign.Find("Details/Finished/Text").GetComponent<UnityEngine.UI.Text>();
			text.text = Language.get("campaign.currentValue", NumberUtils.format(campaign.calcCurrentValue()));
		} else {
			var cfgCampaign = campaign.getCfg();
			// currentStep is 1-based, as the step loop below shows.
			var cfgStep = cfgCampaign.getStep(currentStep);
			//The counter at the right side of the badge (main text)
			text = tCampaign.Find("Left/Text").GetComponent<UnityEngine.UI.Text>();
			text.text = getProgressString(campaign);

			text = tCampaign.Find("Details/Reward/Value").GetComponent<UnityEngine.UI.Text>();
			text.text = NumberUtils.format(cfgStep.getRubitsReward());

			//If collectable, shows the step to be collected and the collect button
			if (campaign.isCollectable()){
				tCampaign.Find("Left/Circle/Collect").gameObject.SetActive(true);
				text = tCampaign.Find("Left/Circle/Collect/Step/Label").GetComponent<UnityEngine.UI.Text>();
				text.text = currentStep.ToString();

				//Hides the steps and the progress bar
				tCampaign.Find("Left/Circle/Steps").gameObject.SetActive(false);
				tCampaign.Find("Left/Circle/Mask/Badge").gameObject.SetActive(false);
				tCampaign.Find("Left/Circle/Fill").gameObject.SetActive(false);
			} else {
				//Updates the progress bar
				var fill = (float)campaign.getCurrentValue() / campaign.getTargetValue();
				tCampaign.Find("Left/Circle/Fill").GetComponent<UnityEngine.UI.Image>().fillAmount = fill;

				//Updates the steps
				var tSteps = tCampaign.Find("Left/Circle/Steps");
				var totalSteps = cfgCampaign.getStepsCount();
				// Steps before the current one are shown as done and the current one as pending;
				// the loop stops there, so later steps are left as they are.
				for (var i = 1; i <= totalSteps; i++){
					if (i == currentStep){
						updateStepStatus(tSteps, i - 1, totalSteps, false);
						break;
					}
					updateStepStatus(tSteps, i - 1, totalSteps, true);
				}
			}
		}
	}

	private string getProgressString(Campaign campaign)
	{
		switch (campaign.getCfg().getType()){
		// These types show only the running value; others show "current / target", e.g. "30 /
		// 120".
		case CampaignTypeEnum.STEAL:
		case CampaignTypeEnum.TRADE_CREDITS:
			return NumberUtils.format(campaign.getCurrentValue());
		default:
			return NumberUtils.format(campaign.getCurrentValue()) + " / " + NumberUtils.format(campaign.getTargetValue());
		}
	}

	private void updateStepStatus(Transform tSteps, int index, int totalSteps, bool isCompleted)
	{
		var t = (Transform)null;
		//The first two rows are always configured the same
		if (isStepInFirstRow(index, totalSteps)){
			t = tSteps.Find("Row 1").GetChild(index);
		} else {
			// Maps into row 2, which holds two steps: the first step of row 2 (position 2, or 3
			// when there are 5 steps) becomes child 0, and the next one child 1.
			index = (index == 2 || (index == 3 && totalSteps == 5)) ? 0 : 1;
			t = tSteps.Find("Row 2").GetChild(index);
		}
		t.GetComponent<Image>().color = UIColor.WHITE;
		t.Find("Label").GetComponent<Text>().color = isCompleted ? UIColor.DARK_GOLD : UIColor.WHITE;
		if (isCompleted){
			t.GetComponent<Image>().sprite = Resources.Load<Sprite>("Campaign/step-done");
		}
	}

	private void onCollect(int cfgId)
	{
		var index = cfgId - 1;
		var campaign = getCampaign(cfgId);
		var rubits = getCampaign(cfgId).collect();
		// Zero rubits means nothing was collected, and the card stays in its collectable state.
		if (rubits == 0){
			return;
		}
		var tCampaign = tCampaigns[index];
		//Restores the UI back to default
		tCampaign.Find("Left/Circle/Collect").gameObject.SetActive(false);
		tCampaign.Find("Left/Circle/Steps").gameObject.SetActive(true);
		tCampaign.Find("Left/Circle/Mask/Badge").gameObject.SetActive(true);
		tCampaign.Find("Left/Circle/Fill").gameObject.SetActive(true);
		// A collect still animating is finished first so two move and fade pairs never drive the
		// same label.
		if (null != _moveAnim && _moveAnim.isActive()) {
			_moveAnim.finish ();
			_fadeAnim.finish ();
		}
		var tInfo = tCampaign.Find ("Left/Circle/Info");
		var text = tInfo.GetComponent<Text> ();
		text.color = UIColor.RUBITS;
		text.text = NumberUtils.format(rubits);
		// The label is reset to its start position before each new animation.
		tInfo.GetComponent<RectTransform> ().localPosition = new Vector3 (0, 20f, 0.0f);
		tInfo.gameObject.SetActive (true);
		_moveAnim = AnimationManager.addMove(tInfo.gameObject, 1f, new Vector3 (0, 50f, 0.0f));
		_fadeAnim = AnimationManager.addFade(tInfo.gameObject, 1f, 0.4f, false);
		//Update counters
		RegionController.instance.checkCampaigns(null);
		updateCampaign(campaign);
	}
}
