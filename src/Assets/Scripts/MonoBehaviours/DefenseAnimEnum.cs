/// <summary>
/// Kinds of DefenseAnim, with explicit values zero through five.
/// </summary>
public enum DefenseAnimEnum {
	NONE = 0,
	ROTATE = 1,
	SEQUENCE = 2,
	MINE = 3,
	AMP = 4,
	DEBUG = 5
}
