/*
 * Read-only colours shared by the screens. The four resource colours feed
 * PriceUtils.getResourceColor, and the state names reuse base colours. Two helpers deal with
 * alpha.
 */
using UnityEngine;

// The game's colours.
public static class UIColor {
	public static readonly Color WHITE = new Color(1f, 1f, 1f);
	public static readonly Color GREY = new Color(0.6f, 0.6f, 0.6f);
	public static readonly Color DARK_GREY = new Color(0.3f, 0.3f, 0.3f);
	/// <summary>
	/// FADED is white at 40% alpha, the usual look of disabled items.
	/// </summary>
	public static readonly Color FADED = new Color(1f, 1f, 1f, 0.4f);
	public static readonly Color RED = new Color(0.93f, 0.26f, 0.26f);
	public static readonly Color FULL_RED = new Color(1f, 0f, 0f);
	public static readonly Color LIGHT_RED = new Color(1f, 0.5f, 0.5f);
	public static readonly Color GREEN = new Color(0.3f, 0.85f, 0.3f);
	public static readonly Color BLUE = new Color(0.2f, 0.55f, 1f);
	public static readonly Color CYAN = new Color(0f, 0.9f, 1f);
	public static readonly Color CYAN_FADED = new Color(0f, 0.9f, 1f, 0.4f);
	public static readonly Color GOLD = new Color(1f, 0.8f, 0.2f);
	public static readonly Color DARK_GOLD = new Color(0.7f, 0.55f, 0.1f);
	public static readonly Color ORANGE = new Color(1f, 0.6f, 0.1f);
	public static readonly Color DARK_ORANGE = new Color(0.8f, 0.4f, 0f);
	public static readonly Color METAL = new Color(0.75f, 0.8f, 0.85f);
	public static readonly Color DIAMOND = new Color(0.4f, 0.8f, 1f);
	public static readonly Color ZION = new Color(0.6f, 1f, 0.3f);
	public static readonly Color RUBITS = new Color(1f, 0.3f, 0.5f);
	public static readonly Color DARK_SHIELD = new Color(0.2f, 0.4f, 0.7f);
	public static readonly Color RED_GRID = new Color(1f, 0f, 0f, 0.5f);
	public static readonly Color REGION_GRAY_GRID = new Color(1f, 1f, 1f, 0.25f);
	public static readonly Color DEFENSE_GRAY_GRID = new Color(0.6f, 0.8f, 1f, 0.25f);
	public static readonly Color SHIP_LOCKED = new Color(0.3f, 0.3f, 0.3f);
	/// <summary>
	/// Static initializers run in the order they are written, so these aliases must stay below
	/// GREEN, WHITE and ORANGE. Above them, they would copy an all-transparent black.
	/// </summary>
	public static readonly Color TECH_READY = GREEN;
	public static readonly Color TECH_REGULAR = WHITE;
	public static readonly Color TECH_UPGRADING = ORANGE;
	public static readonly Color UNIT_READY = GREEN;
	public static readonly Color UNIT_REGULAR = WHITE;

	// white with that alpha
	public static Color getAlpha(float alpha) {
		// Ignores any existing colour: getAlpha(0.5f) is always half-transparent white.
		return new Color(1f, 1f, 1f, alpha);
	}

	public static void setAlpha(SpriteRenderer renderer, float alpha) {
		// Color is a struct, so the alpha is changed on a copy and the whole colour is written
		// back.
		Color color = renderer.color;
		color.a = alpha;
		renderer.color = color;
	}
}
