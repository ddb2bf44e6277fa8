// Life of a boost or mothership ability: DEPLOY (arrives), START (one cycle), GOING (acts), DONE (fades out).
public enum BoostStatusEnum {
	DEPLOY,
	START,
	GOING,
	DONE
}
