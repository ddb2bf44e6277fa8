using UnityEngine;

// A unit of the combat skill bar that the player selects before deploying it (ships, mothership, boosts).
public interface ICombatSelect {
	void setTransform(Transform tButton, bool setSprite);
	void setSprite();
	Transform getTransform();
	int getCfgId();
}
