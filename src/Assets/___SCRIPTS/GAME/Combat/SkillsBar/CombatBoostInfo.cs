/*
 * Holds a boost's config, level and use count, and derives its energy cost, duration and power
 * from them. It can be bound to a UI Transform whose "Image" and "Energy" children show the boost
 * sprite and the current energy cost.
 */
using UnityEngine;
using UnityEngine.UI;

public class CombatBoostInfo : ICombatSelect
{
	private CfgBoost _cfg;

	private int _cfgId;

	private int _level;

	private int usedCount;

	private int _duration;

	private Transform _transform;

	private float _powerPerCycle;

	public CombatBoostInfo(CfgBoost cfgBoost, int level)
	{
		this._cfg = cfgBoost;
		this._cfgId = cfgBoost.getId();
		this._level = level;
		// Duration is read once for the level given at construction.
		this._duration = this._cfg.getDuration(this._level);
	}

	public void setTransform(Transform tBoost, bool setSprite)
	{
		this._transform = tBoost;
		if (setSprite)
		{
			this.setSprite();
		}
	}

	public void setSprite()
	{
		Transform tImage = this._transform.Find("Image");
		tImage.GetComponent<Image>().sprite = this._cfg.getSprite(this._level);
		tImage.GetComponent<Image>().SetNativeSize();
	}

	public Transform getTransform()
	{
		return this._transform;
	}

	public int getCfgId()
	{
		return this._cfgId;
	}

	public bool isAvailable()
	{
		// Level 0 marks the boost as unavailable.
		return this._level > 0;
	}

	public int getLevel()
	{
		return this._level;
	}

	public int getEnergyRequired()
	{
		return this._cfg.getEnergyRequired(this.usedCount);
	}

	public void incrementUsage()
	{
		this.usedCount++;
		// Requires setTransform first; the label shows the cost for the next use.
		this._transform.Find("Energy").GetComponent<Text>().text = this.getEnergyRequired().ToString();
	}

	public float getDuration()
	{
		return this._duration;
	}

	public int getTotalPower()
	{
		return (int)this._cfg.getPower(this._level);
	}

	public float getPowerPerCycle()
	{
		if (this._powerPerCycle == 0f)
		{
			// Total power is spread over duration / 0.03 cycles, so 300 over 3 gives 100 cycles
			// and 3 per cycle; a result of zero is recomputed on each call.
			this._powerPerCycle = this.getTotalPower() / (this._duration / 0.03f);
		}
		return this._powerPerCycle;
	}
}
