/// <summary>
/// Two alliance states, with the values 0 and 1.
/// </summary>
public enum AllianceStatusEnum {
	NOW = 0,
	CLOSED = 1
}
