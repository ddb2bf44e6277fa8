// cfg_defense ids.
public enum DefenseEnum {
	GENERATOR = 1,
	NYX = 2
}
