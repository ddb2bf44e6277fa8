/*
 * Abstract base for a placed boost effect. init stores the info and position, records the start
 * cycles, sets status to DEPLOY and hides the timer. Subclasses implement run(cycle) and use
 * protected helpers for timer fill, timer fade-out, sprite-cycle animation and elapsed time.
 * Elapsed time is the cycle count multiplied by 0.03.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class CombatBoostBase : MonoBehaviour
{
	public SpriteRenderer srBoost;

	public CanvasGroup cgTimer;

	public Image iTimer;

	public Sprite[] animSprites;

	protected BoostStatusEnum status;

	/// <summary>
	/// Protected so subclasses can restart it; getStatusCycle counts from this, not from iniCycle.
	/// </summary>
	protected int animIniCycle;

	protected Vector3 position;

	protected CombatBoostInfo boostInfo;

	private int iniCycle;

	private SpriteRenderer srAnim;

	private int lastAnimCallCycle;

	protected bool upAnim = true;

	/// <summary>
	/// Starting at -1 makes the first forward step show sprite 0.
	/// </summary>
	private int srAnimCurrentIndex = -1;

	protected float ACTION_RADIUS = 4f;

	public abstract bool run(int cycle);

	public virtual void init(CombatBoostInfo boostInfo, Vector3 position, int cycle)
	{
		this.boostInfo = boostInfo;
		this.iniCycle = cycle;
		this.animIniCycle = cycle;
		this.status = BoostStatusEnum.DEPLOY;
		this.position = position;
		base.transform.localPosition = new Vector3(position.x, position.y, 0f);
		this.cgTimer.alpha = 0f;
	}

	/// <summary>
	/// Must run before runAnimSprite, which writes to srAnim; starting from iniCycle delays the
	/// first frame change by 3 cycles.
	/// </summary>
	protected void setAnimStuff(SpriteRenderer srAnim)
	{
		this.srAnim = srAnim;
		this.lastAnimCallCycle = this.iniCycle;
	}

	public CombatBoostInfo getCombatBoostInfo()
	{
		return this.boostInfo;
	}

	public BoostStatusEnum getStatusEnum()
	{
		return this.status;
	}

	public Vector3 getPosition()
	{
		return this.position;
	}

	public int getIniCycle()
	{
		return this.iniCycle;
	}

	public int getCfgId()
	{
		return this.boostInfo.getCfgId();
	}

	protected void showTimer()
	{
		this.cgTimer.alpha = 1f;
		this.iTimer.fillAmount = 1f;
	}

	protected void updateTimer(float perc)
	{
		this.iTimer.fillAmount = 1f - perc;
	}

	/// <summary>
	/// Cycle indices 0 to 5 fade alpha from 1 to 0; for example, 2 gives 0.6. Later indices leave
	/// the timer unchanged.
	/// </summary>
	protected void hideTimer(int cycleIndex)
	{
		bool isFinished = cycleIndex > 5;
		if (!isFinished)
		{
			this.iTimer.fillAmount = 0f;
			this.cgTimer.alpha = 1f - cycleIndex / 5f;
		}
	}

	protected virtual void runAnimSprite(int cycle)
	{
		// Frames advance at most every 3 cycles, wrapping at either end depending on upAnim.
		bool isTooEarly = this.lastAnimCallCycle + 3 > cycle;
		if (!isTooEarly)
		{
			this.lastAnimCallCycle = cycle;
			if (this.upAnim)
			{
				this.srAnimCurrentIndex++;
				bool isPastEnd = this.srAnimCurrentIndex >= this.animSprites.Length;
				if (isPastEnd)
				{
					this.srAnimCurrentIndex = 0;
				}
			}
			else
			{
				this.srAnimCurrentIndex--;
				bool isBeforeStart = this.srAnimCurrentIndex < 0;
				if (isBeforeStart)
				{
					this.srAnimCurrentIndex = this.animSprites.Length - 1;
				}
			}
			this.srAnim.sprite = this.animSprites[this.srAnimCurrentIndex];
		}
	}

	public bool inRadius(Vector2 position)
	{
		// The Vector2 becomes z 0, so a non-zero z in the stored position adds to the distance.
		return Vector3.Distance(position, this.position) <= this.ACTION_RADIUS;
	}

	protected int getStatusCycle(int cycle)
	{
		return cycle - this.animIniCycle;
	}

	protected float getCurrentDuration(int cycle)
	{
		// For example, 100 cycles after animIniCycle gives 3.0.
		return this.getStatusCycle(cycle) * 0.03f;
	}
}
