/*
 * Shows the settings modal: language, music, fleet reload, social sign-in, a terms link and a
 * one-off nickname change. init runs once to fill texts, attach listeners and show the loading
 * view. The first open asks the server for settings, and load applies the reply and leaves the
 * loading view. Later opens reuse the cached isFleetReload and canChangeNick values instead of
 * asking again. The loaded, isFleetReload and canChangeNick fields are shared by open, load and
 * the change handlers.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.Events;



public class SettingsController : LazyModalBaseController
{
	private Dropdown dropDownLanguage;

	private Toggle toggleFleetReload;

	private Image iMusicIcon;

	private Transform tChangeNickButton;

	private bool changeNickInitialized = false;

	private bool loaded;

	private bool isFleetReload;

	private bool canChangeNick;

	protected override bool init()
	{
		section = SectionEnum.SETTINGS;

		setTitle("settings.title");

		Transform tMiddle = tPanel.Find("Middle");
		Transform tLeft = tMiddle.Find("Left");

		// Language text
		tLeft.Find("Language/Label").GetComponent<Text>().text = Language.get("settings.language.label");

		// Music text
		tLeft.Find("Music/Label").GetComponent<Text>().text = Language.get("settings.music.label");


		// Language dropdown
		dropDownLanguage = tLeft.Find("Language/Dropdown").GetComponent<Dropdown>();

		// Music button
		iMusicIcon = tLeft.Find("Music/Button/Icon").GetComponent<Image>();

		// Nickname Button
		tChangeNickButton = tLeft.Find("ChangeNick");
		tChangeNickButton.Find("Text").GetComponent<Text>().text = Language.get("settings.nick.button");

		// Get strings
		string googlePlay = Language.get("social.GooglePlay");
		string android = Language.get("social.Android");

		// Social connection
		tMiddle.Find("Social/Title").GetComponent<Text>().text = googlePlay;
		tMiddle.Find("Social/Text").GetComponent<Text>().text = Language.get("settings.social.text", android, googlePlay);
		tMiddle.Find("Social/Connected").GetComponent<Text>().text = Language.get("settings.social.connected");
		tMiddle.Find("Social/Button/Text").GetComponent<Text>().text = Language.get("settings.social.button");

		// Terms and conditions
		Transform tTerms = tMiddle.Find("Terms Wrapper");
		tTerms.Find("Text").GetComponent<Text>().text = Language.get("settings.terms.label");
		tTerms.Find("Button/Text").GetComponent<Text>().text = Language.get("settings.terms.button");

		// Fleet Reload
		tPanel.Find("Fleet Reload/Toggle/Label").GetComponent<Text>().text = Language.get("settings.reloadFleet.label");
		toggleFleetReload = tPanel.Find("Fleet Reload/Toggle").GetComponent<Toggle>();

		// Add listeners
		dropDownLanguage.onValueChanged.AddListener(delegate {onLanguageChange(dropDownLanguage.value);});
		toggleFleetReload.onValueChanged.AddListener(delegate { onFleetReloadChange(toggleFleetReload.isOn); });
		

		setListener(tLeft.Find("Music/Button"), delegate { onMusicClick(); });
		setListener(tChangeNickButton, delegate {onChangeNickButton();});
		setListener(tMiddle.Find("Social/Button"), delegate { onConnect();});
		setListener(tTerms.Find("Button"), (UnityAction)onTermsClick);

		// Set music icon
		setMusicIcon(Server.instance.config.isMusicOn());
		// The nickname overlay and the loading view start in a known state, so the first open
		// shows only the spinner until load runs.
		setChangeNickSection(false);
		setLoadingStatus(true);

		return true;
	}

	public override void open ()
	{
		base.open ();
		
		if(!canOpen)
		{
			return;
		}

		setFrameTopStatus(false);

		if(loaded)
		{
			toggleFleetReload.isOn = isFleetReload;
			// The nickname button needs both the server's permission flag and a non-empty current
			// user name.
			tChangeNickButton.gameObject.SetActive(canChangeNick && Region.instance.getUserName() != string.Empty);
		}
		else
		{
			// The reply is expected to reach load, which fills the toggles and clears the loading
			// view.
			Server.send(ActionEnum.SETTINGS);
		}

		// Assigning the current langId fires no server call, because onLanguageChange returns
		// early when the id is unchanged.
		dropDownLanguage.value = Server.instance.config.langId;

		// A socialStatus of exactly 1 counts as connected; any other value shows the connect
		// button instead of the connected label.
		bool hasSocialConnection = (Game.instance.socialStatus == 1);

		Transform tSocial = tPanel.Find("Middle/Social");
		tSocial.Find("Connected").gameObject.SetActive(hasSocialConnection);
		tSocial.Find("Button").gameObject.SetActive(!hasSocialConnection);
	}
	// Load settings
	public void load (string[] elements)
	{	
		// Once settings are applied, later replies are ignored, so cached values are not
		// overwritten while the modal is reused.
		if(loaded)
		{
			return;
		}

		// Position 0 and 1 aren't needed
		int pos = 2;
		
		// Fleet reload		
		isFleetReload = (int.Parse(elements[pos++]) == 1);
		// Fields are read in order after the two skipped entries; for example {"x","y","1","0"}
		// gives fleet reload on and nickname change off. Any value other than "1" counts as off.
		canChangeNick = (int.Parse(elements[pos++]) == 1);

		toggleFleetReload.isOn = isFleetReload;
		tChangeNickButton.gameObject.SetActive(canChangeNick && Region.instance.getUserName() != string.Empty);

		setLoadingStatus(false);
	}

	// Activate/Deactivate loading state
	private void setLoadingStatus(bool status)
	{
		// The flag is the inverse of status: passing true marks settings as not loaded, hides the
		// content and shows the Loading object.
		loaded = !status;

		tPanel.Find("Middle").gameObject.SetActive(loaded);
		tPanel.Find("Fleet Reload").gameObject.SetActive(loaded);
		tPanel.Find("Loading").gameObject.SetActive(status);
	}

	public override void close (bool closeToRegion)
	{
		// The top frame hidden in open is restored before the base close runs.
		setFrameTopStatus(true);
		base.close (closeToRegion);
	}

	/* LANGUAGE */

	public void onLanguageChange(int value)
	{
		Config config = Server.instance.config;
		// Unchanged selections, such as the one assigned in open, are skipped, so only a real
		// change saves the config and notifies the server.
		if(config.langId != value)
		{
			config.langId = value;
			config.save();
			
			Server.send(ActionEnum.CHANGE_LANGUAGE, config.langId.ToString());
			// The whole game enters its loading state while the server handles the language
			// change.
			Game.instance.setLoadingStatus(true);
		}
	}

	/* MUSIC */

	// Turn on and off the game's music
	public void onMusicClick()
	{
		if(Server.instance.config.isMusicOn())
		{
			Server.instance.config.setMusic(false);
			setMusicIcon(false);

			Game.instance.stopMusic();
		}
		else
		{
			Server.instance.config.setMusic(true);
			setMusicIcon(true);

			Game.instance.playMusic();
		}
	}

	// Change the music icon according if it's on or off
	private void setMusicIcon(bool isOn)
	{
		if(isOn)
		{
			iMusicIcon.sprite = Resources.Load<Sprite>("Icons/sound-on");
		}
		else
		{
			iMusicIcon.sprite = Resources.Load<Sprite>("Icons/sound-off");
		}
	}

	// Connect to the social platform
	public void onConnect()
	{
		SocialManager.socialAuthentication(false);
		close(true);
	}

	/* FLEET RELOAD */

	public void onFleetReloadChange(bool isOn)
	{
		// The server is told 1 or 0, and the cached flag is updated so the next open restores the
		// same toggle state.
		Server.send(ActionEnum.FLEET_RELOAD_SETTING, isOn ? 1 : 0);
		isFleetReload = isOn;
	}

	/* TERMS */

	public static void onTermsClick()
	{
		Application.OpenURL("http://www.spacegame.example/terms");
	}

	/* CHANGE NICK */

	private void onChangeNickButton()
	{
		// Texts and listeners are attached only on the first click, so reopening the overlay does
		// not stack duplicate handlers.
		if(!changeNickInitialized)
		{
			// Get Change nick panel
			Transform tBox = tPanel.Find("ChangeNick/Box");

			// Texts
			tBox.Find("Text").GetComponent<Text>().text = Language.get("settings.changeNick.header");
			tBox.Find("Input/Info").GetComponent<Text>().text = Language.get("settings.changeNick.info");
			tBox.Find("Actions/Change/Text").GetComponent<Text>().text = Language.get("settings.changeNick.button.change");
			tBox.Find("Actions/Cancel/Text").GetComponent<Text>().text = Language.get("settings.changeNick.button.cancel");
			tBox.Find("Footer").GetComponent<Text>().text = Language.get("settings.changeNick.footer");

			// Listener to close the panel when clicking outside the box
			setListener(tPanel.Find("ChangeNick"), delegate {onChangeNickClose();});
			setListener(tBox.Find("Actions/Change"), delegate {onChangeNick();});
			setListener(tBox.Find("Actions/Cancel"), delegate {onChangeNickClose();});

			changeNickInitialized = true;
		}
		
		// Active update name field and clean current text
		InputField iNewName = tPanel.Find("ChangeNick/Box/Input").GetComponent<InputField>();
		// Each opening resets the input validator and clears any text left over from the previous
		// attempt.
		iNewName.onValidateInput = General.checkName;
		iNewName.text = string.Empty;

		setChangeNickSection(true);
	}

	// Update user`s name when confirming
	public void onChangeNick()
	{
		// Get new name
		InputField iNewName = tPanel.Find("ChangeNick/Box/Input").GetComponent<InputField>();
		iNewName.text = iNewName.text.Trim();
		string newName = iNewName.text;

		// Names shorter than 2 characters after trimming show the Info hint and keep the overlay
		// open.
		if(newName.Length < 2)
		{
			iNewName.transform.Find("Info").gameObject.SetActive(true);
		}
		else
		{	
			// Normalize name
			if(newName.Length > 12)
			{
				// Longer names are cut to their first 12 characters; a 15-character name keeps
				// only characters 0 to 11.
				newName = newName.Substring(0,12);
			}

			// An unchanged name just closes the overlay without a server call and without using up
			// the one-time change.
			if(newName != Region.instance.getUserName())
			{
				// Save name in region
				Region.instance.setUserName(newName);
				
				// Send new name to the server
				Server.send(ActionEnum.CHANGE_NICK, newName);

				// After a successful change the button is hidden and the flag cleared, so the
				// change can be made only once.
				canChangeNick = false;
				tChangeNickButton.gameObject.SetActive(canChangeNick);
			}

			setChangeNickSection(false);
		}
	}

	private void onChangeNickClose()
	{
		setChangeNickSection(false);
	}

	private void setChangeNickSection(bool status)
	{
		// Get change nick section and update its status
		tPanel.Find("ChangeNick").gameObject.SetActive(status);
	}
}
