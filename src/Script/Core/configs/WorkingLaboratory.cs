// A technology being researched in the laboratory: cfgId = technology id, level = the level it reaches.
public class WorkingLaboratory : WorkingBase
{
	/// <summary>
	/// A new research: the time left starts at the whole construction time of the level being
	/// reached.
	/// </summary>
	public WorkingLaboratory(int techId, int targetLevel)
		: this(techId, targetLevel, getSeconds(techId, targetLevel))
	{
	}

	/// <summary>
	/// Resumes loaded research with its saved seconds left, while the total is read again from the
	/// technology cfg.
	/// </summary>
	public WorkingLaboratory(LoadingData.BuildingWorking work)
		: this(work.cfgId, work.level, work.left)
	{
	}

	private WorkingLaboratory(int techId, int targetLevel, int left)
		: base(techId, targetLevel, left, getSeconds(techId, targetLevel))
	{
	}

	private static int getSeconds(int techId, int targetLevel)
	{
		return Game.instance.getCfgTechnology(techId).getLevelInfo(targetLevel).getConstructionSeconds();
	}

	private CfgTechnology getCfg()
	{
		return Game.instance.getCfgTechnology(cfgId);
	}

	/// <summary>
	/// When the research ends, the region gets addTechnologyLevel with this technology's cfg.
	/// </summary>
	protected override void complete()
	{
		Region.instance.addTechnologyLevel(getCfg());
	}

	protected override GameResources getPrice()
	{
		return getCfg().getPrice(level);
	}

	public override string getMiniModalKey()
	{
		return "laboratory";
	}

	public override string getCfgName()
	{
		return getCfg().getName();
	}
}
