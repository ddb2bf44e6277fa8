// cfg_ms_component ids.
public enum MotherShipComponentEnum {
	LASER = 1,
	PLASMA = 3
}
