/*
 * Steps a SpriteRenderer through a sprite sequence at a fixed real-time interval. In plain mode it
 * plays once and is released to the object pool, or it loops. In fullRotation mode it plays 16
 * steps, and indices past the array mirror back with flipX.
 */
using UnityEngine;

public class AnimScript : MonoBehaviour {
	public string path = "Combat/Anims/";

	public bool keepLooping;
	public Sprite[] animSprites;
	public bool fullRotation;
	public float deltaSecondsLimit = 0.02f;
	public bool fadeMode;
	
	private SpriteRenderer srAnim;
	private int srCurrentIndex = -1;
	private float lastCall;
	
	// Use this for initialization
	void Start () {
		srAnim = GetComponent<SpriteRenderer>();
		if (animSprites == null || animSprites.Length == 0) {
			// With no sprites assigned, it loads every sprite found under path plus the current
			// sprite's texture name.
			animSprites = Resources.LoadAll<Sprite>(path+srAnim.sprite.texture.name);
		}
	}
	
	void Update () {
		float deltaTime = Time.realtimeSinceStartup - lastCall;
		if (deltaTime > deltaSecondsLimit) {
			updateAnimSprite();
			// lastCall advances by the whole elapsed time, so a lag spike yields one frame change,
			// not a burst of catch-up changes.
			lastCall += deltaTime;
		}
	}
	
	void updateAnimSprite () {
		srCurrentIndex = srCurrentIndex+1;
		int spriteIndex = 0;
		if (fullRotation) {
			if (srCurrentIndex > 15) {
				srCurrentIndex = 0;
			}
			spriteIndex = srCurrentIndex;
			int lastIndex = animSprites.Length;

			if (spriteIndex >= lastIndex) {
				srAnim.flipX = true;
				// Mirrors back through the array: with 9 sprites, step 9 shows index 7 flipped and
				// step 15 shows index 1.
				spriteIndex = lastIndex - (spriteIndex-lastIndex) - 2;
			} else {
				srAnim.flipX = false;
			}
		} else {
			if (srCurrentIndex >= animSprites.Length) {
				srCurrentIndex = 0;
				if (!keepLooping) {
					finish();
				}
			}
			spriteIndex = srCurrentIndex;
		}

		srAnim.sprite = animSprites[spriteIndex];
	}
	
	public void finish () {
		ObjectPool.instance.release(gameObject);
	}
}
