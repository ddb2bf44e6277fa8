/// <summary>
/// Boost bonus kinds, with explicit values zero, one and two.
/// </summary>
public enum BoostBonusEnum {
	DAMAGE = 0,
	HEALING = 1,
	DURATION = 2
}
