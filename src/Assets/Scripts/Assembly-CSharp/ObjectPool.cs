/*
 * Keeps pre-built, inactive copies of combat prefabs under child groups named after each prefab,
 * hands one out on request and takes it back when done. Awake sets the static instance and fills
 * the pools. A get call moves the first child of the matching group under tInUse and activates it,
 * creating one more copy first if the group is empty. Release finds the group by the object's
 * name, moves the object back and deactivates it, so groups and objects are matched purely by
 * name.
 */
using UnityEngine;
using System;

public class ObjectPool : MonoBehaviour {

	public static ObjectPool instance;

	public Transform tInUse;

	//Stats
	public float newRetrieveAverage;
	public float newReleaseAverage;
	public float newAverage;
	/// <summary>
	/// Counts objects created on demand because their group was empty when requested.
	/// </summary>
	public int newInstances = 0;

	void Awake() {
		instance = this;

		// These are the largest pool sizes; with attacker data they shrink to fit the fleet, e.g.
		// 10 regular ships plus an available mother ship gives 11, so bullets become min(62, 150)
		// = 62 and kill explosions and hits min(31, 80) = 31.
		int bulletsQty = 150;
		int explosionQty = 80;
		int hitQty = 80;
		if (Game.instance != null && Game.instance.combatData != null && Game.instance.combatData.attacker != null) {
			CombatLoadingData.Attacker attacker = Game.instance.combatData.attacker;
			int regularShipsQtt = attacker.regularShipsQtt + (attacker.motherShip.isAvailable() ? 1 : 0);
			bulletsQty = Math.Min(40 + 2 * regularShipsQtt, bulletsQty);
			explosionQty = Math.Min(20 + regularShipsQtt, explosionQty);
			hitQty = Math.Min(20 + regularShipsQtt, hitQty);
		}
		createInstances("CombatBullet", bulletsQty);
		createInstances("CombatKillExplosion", explosionQty);
		createInstances("CombatShieldRipple", 20);
		createInstances("CombatLaserSparks", 20);
		createInstances("CombatPlasmaSparks", 20);
		createInstances("CombatMissileExplosion", 6);
		createInstances("CombatEBombHit", hitQty);
		createInstances("CombatEBombExplosion", 1);
		createInstances("CombatOrbExplosion", 1);
	}

	private void createInstances(string prefabName, int quantity) {
		var prefab = Resources.Load("Prefabs/" + prefabName);
		var tParent = createGroup(prefabName);
		for (var i = 0; i < quantity; i++) {
			createInstance(prefab, tParent);
		}
	}

	private void createInstance(string prefabName, Transform tParent) {
		createInstance(Resources.Load("Prefabs/" + prefabName), tParent);
	}

	private void createInstance(UnityEngine.Object prefab, Transform tParent) {
		var go = (GameObject)Instantiate(prefab, tParent);
		// Instantiate adds "(Clone)" to the name; restoring the prefab name lets getGroup and
		// release find this object's group later.
		go.name = prefab.name;
		go.SetActive(false);
	}

	private Transform createGroup(string prefabName) {
		var go = new GameObject(prefabName);
		var tGroup = go.transform;
		tGroup.SetParent(this.transform);
		return tGroup;
	}

	/// <summary>
	/// Looks only at direct children by name and creates an empty group for a prefab that was never
	/// preloaded.
	/// </summary>
	private Transform getGroup(string prefabName) {
		Transform tGroup = this.transform.Find(prefabName);
		if (tGroup == null) {
			tGroup = createGroup(prefabName);
		}
		return tGroup;
	}

	/// <summary>
	/// An empty group grows by one copy here, so the pool expands to meet demand and never shrinks.
	/// </summary>
	public GameObject get(UnityEngine.Object prefab) {
		var tGroup = getGroup(prefab.name);
		if (tGroup.childCount == 0) {
			Debug.Log("New instance: " + prefab.name);
			newInstances++;
			createInstance(prefab, tGroup);
		}
		return getChild(tGroup);
	}

	/// <summary>
	/// Reparents the pooled object and resets its local scale and world rotation; its position is
	/// left as it was.
	/// </summary>
	public GameObject get(UnityEngine.Object prefab, Transform tParent) {
		var go = get(prefab);
		go.transform.SetParent(tParent);
		go.transform.localScale = Vector3.one;
		go.transform.rotation = Quaternion.identity;
		return go;
	}

	public GameObject get(string prefabName) {
		var tGroup = getGroup(prefabName);
		if (tGroup.childCount == 0) {
			Debug.Log("New instance: " + prefabName);
			newInstances++;
			createInstance(prefabName, tGroup);
		}
		return getChild(tGroup);
	}

	public GameObject get(string prefabName, Transform tParent) {
		var go = get(prefabName);
		go.transform.SetParent(tParent);
		go.transform.localScale = Vector3.one;
		go.transform.rotation = Quaternion.identity;
		return go;
	}

	/// <summary>
	/// Moving the child under tInUse removes it from the group, so the group's childCount counts
	/// only free objects.
	/// </summary>
	private GameObject getChild(Transform tGroup) {
		var tChild = tGroup.GetChild(0);
		tChild.SetParent(tInUse);
		var go = tChild.gameObject;
		go.SetActive(true);
		return go;
	}

	/// <summary>
	/// An object whose name matches no group gets a new group of that name.
	/// </summary>
	public void release(GameObject go) {
		var tParent = getGroup(go.name);
		go.transform.SetParent(tParent);
		go.SetActive(false);
	}

}
