/// <summary>
/// Bullet kinds, numbered by declaration order from zero upward.
/// </summary>
public enum BulletEnum {
	HYDRA,
	CRONUS,
	NYX,
	RAPTOR,
	PBW,
	MEDUSA,
	MS_LASER,
	MS_PLASMA
}
