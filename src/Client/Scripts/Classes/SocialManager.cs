/*
 * Signs the player into Google Play Games with an ID token request and turns a success into an
 * "id;token" string for the server's STORE_TOKEN action. socialAuthentication starts the flow, and
 * handleAuthentication receives the callback and retries once. The static fromSignIn flag decides
 * where the string goes: to Server.storeData, or to the server now or later through
 * processPending.
 */
using UnityEngine;
using System.Text;
using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

public class SocialManager
{
	public static string pendingStoreData;
	/// <summary>
	/// Overwritten on every socialAuthentication call, so the latest caller decides the callback's
	/// behaviour.
	/// </summary>
	private static bool fromSignIn;

	private static bool initialized = false;
	private static bool requested = false;
	private static bool firstTry = true;

	public static void processPending()
	{
		if (pendingStoreData == null)
			return;

		sendAction(pendingStoreData);
		pendingStoreData = null;
	}

	public static void socialAuthentication(bool fromSignIn)
	{
		SocialManager.fromSignIn = fromSignIn;

		if (Social.localUser.authenticated) {
			processSuccessAuthentication ();
			return;
		}

		// Once requested is set, sign-in calls start no new request until the user is
		// authenticated.
		if (requested && fromSignIn)
			return;

		if (!initialized) {
			PlayGamesPlatform.InitializeInstance (new PlayGamesClientConfiguration.Builder ().RequestIdToken ().Build ());
			PlayGamesPlatform.Activate ();
			initialized = true;
		}
		
		requested = true;
		firstTry = true;
		// With fromSignIn false, the first attempt is silent and handleAuthentication retries once
		// non-silently.
		PlayGamesPlatform.Instance.Authenticate (handleAuthentication, !fromSignIn);
	}

	private static void handleAuthentication(bool success, string error) {
		if (success) {
			processSuccessAuthentication ();
		} else if (fromSignIn) {
			Server.storeData = string.Empty;
		} else if (firstTry) {
			firstTry = false;
			PlayGamesPlatform.Instance.Authenticate (handleAuthentication, false);
		} else {
			NotificationManager.addError (Language.get ("social.connect.error"));
		}
	}

	private static void processSuccessAuthentication()
	{
		string idToken = PlayGamesPlatform.Instance.GetIdToken ();

		// A missing token is handled as a failure, so this clears stored data and signs out.
		if (idToken == string.Empty || idToken == null) {
			Debug.Log ("SocialManager :: error after authentication successful: no token");
			Server.storeData = string.Empty;
			pendingStoreData = null;
			PlayGamesPlatform.Instance.SignOut ();
			if (!fromSignIn)
				NotificationManager.addError (Language.get ("social.connect.error"));
		} else {
			StringBuilder sb = new StringBuilder ()
				.Append (Social.localUser.id)
				.Append (";")
				.Append (escapeElement (idToken));
			postProcessSuccessAuth (sb.ToString ());
		}
	}

	private static void postProcessSuccessAuth(string storeData)
	{
		if (fromSignIn)
			Server.storeData = storeData;
		else if (Server.isGameLoaded) {
			// Also kept pending, so a later processPending call sends it again.
			pendingStoreData = storeData;
			sendAction(storeData);
		}
		else
			pendingStoreData = storeData;
	}

	private static string escapeElement(string strToAppend)
	{
		// For example, "a;b" becomes "a@#-#@b", so the only ';' left separates id from token.
		return strToAppend.Replace(";", "@#-#@");
	}

	private static void sendAction(string storeData)
	{
		Game.instance.socialStatus = 1;
		Server.send(ActionEnum.STORE_TOKEN, storeData);
	}
}
