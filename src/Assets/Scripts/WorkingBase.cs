using UnityEngine;

// A job a building does besides upgrading (research, mothership component or training or repair, ships).
// Building.run ticks it; when it ends it applies its own result (the server runs the same clock, nothing is sent).
public abstract class WorkingBase : IFinishable, ICancelable
{
	public int cfgId;
	public int level;
	public int upgradeLeft;
	protected int upgradeDuration;

	protected WorkingBase(int cfgId, int level, int upgradeLeft, int upgradeDuration)
	{
		this.cfgId = cfgId;
		this.level = level;
		this.upgradeLeft = upgradeLeft;
		// The duration is never below the time left, so getUpgradePerc is not negative at start.
		this.upgradeDuration = Mathf.Max(upgradeDuration, upgradeLeft);
	}

	// the result of the job: a technology level, a component level, training xp, ships
	protected abstract void complete();

	// what the job cost, refunded in part on cancel
	protected abstract GameResources getPrice();

	public abstract string getMiniModalKey();

	public abstract string getCfgName();

	public int getCfgId()
	{
		return cfgId;
	}

	public int getUpgradeLeft()
	{
		return upgradeLeft;
	}

	public int getFinishPrice()
	{
		return Rubits.getPrice(upgradeDuration, upgradeLeft);
	}

	public float getUpgradePerc()
	{
		return 1f - (float)upgradeLeft / (float)upgradeDuration;
	}

	// true when the job is done
	public virtual bool refresh(int deltaSeconds)
	{
		upgradeLeft -= deltaSeconds;
		if (upgradeLeft > 0)
			return false;

		// An overshooting tick is clamped to 0 before complete, so the percentage reads 1.
		upgradeLeft = 0;
		complete();
		return true;
	}

	// finished at once (paid with rubits)
	public virtual void finish(bool payed)
	{
		upgradeLeft = 0;
		complete();
	}

	public GameResources getCancelResources(int dif)
	{
		return getPrice().prod(getCancelPercentage(dif));
	}

	public virtual float getCancelPercentage(int dif)
	{
		// The share is the time left after dif more seconds, over the whole duration, capped at 1
		// and floored: 150 of 300 s left with dif 0 gives 0.5.
		float perc = (float)(upgradeLeft - dif) / (float)upgradeDuration;
		return NumberUtils.floor(Mathf.Min(1f, perc), 2);
	}

	public BaseStructure getStructure()
	{
		return getBuilding();
	}

	// the building doing this job (the constructors are not given it)
	protected Building getBuilding()
	{
		// Returns null when no building has this job.
		foreach (Building building in Region.instance.getBuildings()) {
			if (building.working == this)
				return building;
		}
		return null;
	}

	public virtual void cancelUpgrade(GameResources resources, float secondsFromStart)
	{
		Building building = getBuilding();
		// A job in its last second cannot be cancelled.
		if (upgradeLeft <= 1)
			return;

		//Check refund proper value
		if (!getCancelResources(-40).contains(resources))
			return;

		// Reached only when the requested refund fits within getCancelResources(-40), the refund
		// with 40 more seconds left.
		Region.instance.addResources(resources);
		Server.sendWithTime(ActionEnum.STRUCTURE_CANCEL, secondsFromStart, building.getItemId(), resources.metal, resources.diamond, resources.zion);
		building.finishWork();
	}
}
