// The resource chosen from the daily bonus, sent as its number.
public enum CollectedBonusEnum {
	METAL = 1,
	DIAMOND = 2,
	ZION = 3,
	RUBITS = 4
}
