// cfg_ms_component ids.
public enum MotherShipComponentEnum {
	LASER = 1,
	ARMOR = 2,
	PLASMA = 3
}
