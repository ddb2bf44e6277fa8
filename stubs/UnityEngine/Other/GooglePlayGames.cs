// Stand-in for Google Play Games (GooglePlayGames, GooglePlayGames.BasicApi): a sign-in stand-in that never
// signs in. Authenticate always calls back with failure; there is no id token.
using System;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames.BasicApi
{
	public struct PlayGamesClientConfiguration
	{
		public class Builder
		{
			public Builder RequestIdToken() { return this; }
			public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
		}
	}
}

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		private static PlayGamesPlatform instance;

		public static PlayGamesPlatform Instance { get { return instance ?? (instance = new PlayGamesPlatform()); } }

		public static void InitializeInstance(PlayGamesClientConfiguration configuration) { instance = new PlayGamesPlatform(); }

		public static PlayGamesPlatform Activate() { return Instance; }

		public void Authenticate(Action<bool, string> callback, bool silent)
		{
			// Fails at once here without trying; the real plugin attempts a sign-in.
			callback(false, "sign-in is not available");
		}

		public string GetIdToken() { return ""; }

		public void SignOut() { }
	}
}
