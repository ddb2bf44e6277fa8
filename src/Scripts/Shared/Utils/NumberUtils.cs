/*
 * Formats numbers with thousands separators and durations for display. The separators come from
 * numberFormat, which is invariant until init picks the language's culture. It also holds rounding
 * helpers that remove float noise before flooring or ceiling.
 */
using System;
using System.Globalization;

// Number and time formatting shared by the screens, in the player's language.
public static class NumberUtils {
	/// <summary>
	/// Unit written after seconds in secondsToTime.
	/// </summary>
	public static string s = "s";
	private static NumberFormatInfo numberFormat = CultureInfo.InvariantCulture.NumberFormat;
	private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	// called when a language is loaded: thousands and decimal separators of that language
	public static void init() {
		// Portuguese uses pt-PT separators; any other language, or no loaded config, uses en-US.
		bool pt = Server.instance != null && Server.instance.config != null && Server.instance.config.getLanguageCode() == "pt";
		numberFormat = new CultureInfo(pt ? "pt-PT" : "en-US").NumberFormat;
	}

	public static long getUnixSeconds() {
		return (long) (DateTime.UtcNow - epoch).TotalSeconds;
	}

	public static string format(this int value) {
		return value.ToString("#,0", numberFormat);
	}

	public static string format(long value) {
		return value.ToString("#,0", numberFormat);
	}

	public static string format(float value, int decimals) {
		// With '#' for the decimals, format(1234.5f, 2) gives "1,234.5" in en-US, with no trailing
		// zero.
		return value.ToString("#,0." + new string('#', decimals), numberFormat);
	}

	// short form: 1.2K, 3.4M
	public static string sFormat(long value) {
		// Flooring never rounds up: 19990 gives "19.9K", 1234567 gives "1.2M", and 9999 stays
		// "9,999".
		if (Math.Abs(value) >= 1000000)
			return (floor(value / 1000000.0, 1)).ToString("0.#", numberFormat) + "M";
		if (Math.Abs(value) >= 10000)
			return (floor(value / 1000.0, 1)).ToString("0.#", numberFormat) + "K";
		return format(value);
	}

	public static double round(double value, int decimals) {
		return Math.Round(value, decimals, MidpointRounding.AwayFromZero);
	}

	public static float ceil(float value, int decimals) {
		float factor = (float) Math.Pow(10, decimals);
		// Rounding to a few decimals first means a product such as 28.9999999 counts as 29 instead
		// of being floored or ceiled wrongly.
		return (float) (Math.Ceiling(Math.Round(value * factor, 4)) / factor);
	}

	public static double floor(double value, int decimals) {
		double factor = Math.Pow(10, decimals);
		return Math.Floor(Math.Round(value * factor, 6)) / factor;
	}

	public static float floor(float value, int decimals) {
		float factor = (float) Math.Pow(10, decimals);
		return (float) (Math.Floor(Math.Round(value * factor, 4)) / factor);
	}

	// keeps the two first digits: 1234 -> 1200
	public static int userRound(int value) {
		int factor = 1;
		// For 98765 the factor grows to 1000, giving 98000. Values under 100, and negative ones,
		// come back unchanged.
		while (value / factor >= 100)
			factor *= 10;
		return value / factor * factor;
	}

	public static string atLeastTwoDigits(int value) {
		return value.ToString("00");
	}

	// "1d 02h", "3h 05m", "4m 10s", "12s": the first parts that are not zero
	public static string secondsToTime(this int seconds, int parts = 2) {
		if (seconds < 0)
			seconds = 0;
		int[] values = { seconds / 86400, seconds / 3600 % 24, seconds / 60 % 60, seconds % 60 };
		string[] units = { "d", "h", "m", s };
		int first = 0;
		// first stops at the seconds, so 0 gives "0s".
		while (first < 3 && values[first] == 0)
			first++;
		string result = values[first] + units[first];
		// 3725 seconds gives "1h 02m", and with parts 1 only "1h".
		for (int i = first + 1; i < 4 && i < first + parts; i++)
			result += " " + atLeastTwoDigits(values[i]) + units[i];
		return result;
	}

	public static string getAgoTime(long seconds) {
		// Takes a Unix timestamp; a time in the future shows "0s".
		return secondsToTime((int) Math.Max(0, getUnixSeconds() - seconds), 1);
	}
}

namespace Zendalix {
	public static class FloatExtensions {
		public static float ceil(this float value, int decimals) {
			return NumberUtils.ceil(value, decimals);
		}
	}
}
