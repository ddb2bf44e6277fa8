/*
 * Keeps one shared list of UIAnimation objects. The static add methods create, configure and
 * append animations to it, and this component's Update advances every one of them each frame. Each
 * add method returns its animation so the caller keeps a handle, and the overloads without
 * startAfter pass a zero delay. An animation stays listed until its run call returns false.
 * Destroying the component empties the list for all callers.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimationManager : MonoBehaviour {
	/// <summary>
	/// This list is static, so every add call and every AnimationManager instance share it.
	/// </summary>
	private static List<UIAnimation> animations = new List<UIAnimation>();
	
	// Runs all animations every frame and drops the finished ones
	private void Update () {
		List<UIAnimation> toRemove = new List<UIAnimation>();
		// The loop iterates a copy, so animations added while it runs don't alter the list being
		// enumerated. They first run on the next frame.
		List<UIAnimation> runCopy = new List<UIAnimation>(animations);
		foreach (UIAnimation animation in runCopy) {
			if (!animation.run()) {
				toRemove.Add(animation);
			}
		}
		
		// Finished animations are removed after the pass rather than during it. Remove drops only
		// the first match, so an animation added twice leaves one entry.
		foreach (UIAnimation animation in toRemove) {
			animations.Remove(animation);
		}
	}
	
	/// <summary>
	/// Clearing the static list discards every pending animation, including ones added by other
	/// objects.
	/// </summary>
	private void OnDestroy () {
		animations.Clear();
	}
	
	// MOVE
	public static UIAnimation addMove (GameObject go, float duration, Vector3 posDif) {
		return addMove(go, duration, 0, posDif);
	}
	public static UIAnimation addMove (GameObject go, float duration, float startAfter, Vector3 posDif) {
		UIAnimation animation = new UIAnimation();
		animation.moveAnimation(go, duration, startAfter, posDif);
		animations.Add(animation);
		return animation;
	}
	
	// FADE
	public static UIAnimation addFade (GameObject go, float duration, bool fadeIn) {
		return addFade(go, duration, 0, fadeIn);
	}
	public static UIAnimation addFade (GameObject go, float duration, float startAfter, bool fadeIn) {
		UIAnimation animation = new UIAnimation();
		animation.fadeAnimation(go, duration, startAfter, fadeIn);
		animations.Add(animation);
		return animation;
	}
	
	/// <summary>
	/// There is no delay overload, so this animation starts at once.
	/// </summary>
	public static UIAnimation addFadeInOut (GameObject go, float stepDuration) {
		UIAnimation animation = new UIAnimation();
		animation.fadeInOutAnimation(go, stepDuration);
		animations.Add(animation);
		return animation;
	}
	
	// SCALE
	public static UIAnimation addScale (GameObject go, float duration, float endScale) {
		return addScale(go, duration, 0, endScale);
	}
	public static UIAnimation addScale (GameObject go, float duration, float startAfter, float endScale) {
		UIAnimation animation = new UIAnimation();
		animation.scaleAnimation(go, duration, startAfter, endScale);
		animations.Add(animation);
		return animation;
	}
	
	/// <summary>
	/// steps and otherScale go straight to UIAnimation, which decides how the scale alternates.
	/// </summary>
	public static UIAnimation addScaleUpDown (GameObject go, float stepDuration, int steps, float otherScale) {
		UIAnimation animation = new UIAnimation();
		animation.scaleUpDownAnimation(go, stepDuration, steps, otherScale);
		animations.Add(animation);
		return animation;
	}
	
	// ROTATE
	public static UIAnimation addRotation(GameObject go, float duration, float startAfter, Vector3 rotation) {
		UIAnimation animation = new UIAnimation();
		animation.rotateAnimation(go, duration, startAfter, rotation);
		animations.Add(animation);
		return animation;
	}
	
	public static UIAnimation addChangeValue (Transform transform, float duration, float startAfter, int endValue) {
		UIAnimation animation = new UIAnimation();
		animation.changeValue(transform, duration, startAfter, endValue);
		animations.Add(animation);
		return animation;
	}
	
	public static UIAnimation addChangeValue (Transform transform, float duration, int endValue) {
		return addChangeValue(transform, duration, 0, endValue);
	}
	
	public static UIAnimation addChangeFill (Transform transform, float duration, float startAfter, float endFill) {
		UIAnimation animation = new UIAnimation();
		animation.changeFill(transform, duration, startAfter, endFill);
		animations.Add(animation);
		return animation;
	}
	
	public static UIAnimation addChangeFill (Transform transform, float duration, float endFill) {
		return addChangeFill(transform, duration, 0, endFill);
	}

	public static UIAnimation addImageSequence (SpriteRenderer spriteRenderer, Sprite[] sprites, float stepDuration) {
		UIAnimation animation = new UIAnimation();
		animation.imageSequence(spriteRenderer, sprites, stepDuration);
		animations.Add(animation);
		return animation;
	}
}
