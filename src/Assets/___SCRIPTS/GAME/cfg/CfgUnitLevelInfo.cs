/// <summary>
/// Unit level data that adds power and an image version to the base level info; the short
/// constructor passes null requirements and a 0.0 float value, and getArmor reads the base
/// getValue.
/// </summary>
public class CfgUnitLevelInfo : CfgLevelInfo
{
	private int power;

	private string imageVersion;

	public CfgUnitLevelInfo(int constructionSeconds, GameResources price, int armor, int power, string imageVersion) : base(constructionSeconds, price, null, 0.0, armor)
	{
		this.power = power;
		this.imageVersion = imageVersion;
	}

	public CfgUnitLevelInfo(int constructionSeconds, GameResources price, CfgLevelRequirements requirements, int armor, int power, float floatValue, string imageVersion) : base(constructionSeconds, price, requirements, floatValue, armor)
	{
		this.power = power;
		this.imageVersion = imageVersion;
	}

	public int getPower()
	{
		return this.power;
	}

	public int getArmor()
	{
		return this.getValue();
	}

	public string getImageVersion()
	{
		return this.imageVersion;
	}
}
