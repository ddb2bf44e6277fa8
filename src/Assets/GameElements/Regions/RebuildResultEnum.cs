// The result of the fleet reload after a combat; the names past SUCCESS are language key suffixes.
public enum RebuildResultEnum {
	NONE = 0,
	SUCCESS = 1,
	PARTIAL = 2,
	NO_SPACE = 3,
	NO_RESOURCES = 4
}
