// cfg_ship ids.
public enum ShipEnum {
	HUNTER = 1
}
