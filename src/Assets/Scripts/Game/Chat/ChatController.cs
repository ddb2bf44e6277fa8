using System;
using UnityEngine;
using UnityEngine.UI;

public class ChatController : MonoBehaviour
{
	/// <summary>
	/// Messages are trimmed and then cut to this many characters before sending.
	/// </summary>
	private const int MAX_MESSAGE_LENGTH = 160;
	public static bool isOpen;
	public static ChatController instance = null;

	public Transform tPanel;
	public Transform tInputWrapper;
	public bool isAvailable;

	private UnityEngine.Object pMessage;
	private Transform tGlobal;
	private Transform tAlliance;
	private Transform tMessages;
	private Transform tLoading;
	/// <summary>
	/// Indexed by tab: 0 global chat, 1 alliance, 2 messages.
	/// </summary>
	private GameObject[] goNotifications = new GameObject[3];
	private UIAnimation chatAnimation;
	private bool isKnobTopOn;
	private bool isKnobBottomOn;
	private bool userInit;
	private float lastCall;

	/// <summary>
	/// Read markers hold the newest message id the user has seen per channel; they are saved
	/// through updateConfig.
	/// </summary>
	private int lastAllianceRead;
	private int lastPrivateRead;
	private int lastGlobalRead;
	private int lastGlobalChatRead;

	/// <summary>
	/// Newest id received per channel; copied into the read markers when that list is shown.
	/// </summary>
	private int lastAllianceReceived;
	private int lastPrivateReceived;
	private int lastGlobalReceived;
	private int lastGlobalChatReceived;

	private Transform tOpenedList;
	private bool isLoading = true;
	private int tabIndex;
	private int lastIniRead;
	private InputField iChatMessage;

	void Awake()
	{
		instance = this;
		var tContents = tPanel.Find("Tabs/Contents");
		tGlobal = tContents.Find("Tab Global");
		tAlliance = tContents.Find("Tab Alliance");
		tMessages = tContents.Find("Tab Messages");
		goNotifications[0] = tPanel.Find("Tabs/Tabs/Tab 1/Notification").gameObject;
		goNotifications[1] = tPanel.Find("Tabs/Tabs/Tab 2/Notification").gameObject;
		goNotifications[2] = tPanel.Find("Tabs/Tabs/Tab 3/Notification").gameObject;
		tLoading = tContents.Find("Loading");
		pMessage = Resources.Load("Prefabs/ChatMessage");
		// The panel stays hidden until load succeeds.
		tPanel.gameObject.SetActive(false);
		isOpen = false;
	}

	void Start()
	{

		var tTabs = tPanel.Find("Tabs/Tabs");
		tTabs.Find("Tab 1").GetComponent<Text>().text = Language.get("chat.tab1");
		tTabs.Find("Tab 2").GetComponent<Text>().text = Language.get("chat.tab2");
		tTabs.Find("Tab 3").GetComponent<Text>().text = Language.get("chat.tab3");
		tGlobal.Find("List/Empty").GetComponent<Text>().text = Language.get("general.emptyList");
		tAlliance.Find("Alliance/List/Empty").GetComponent<Text>().text = Language.get("general.emptyList");
		tMessages.Find("List/Empty").GetComponent<Text>().text = Language.get("general.emptyList");
		iChatMessage = tInputWrapper.Find ("Input").GetComponent<InputField>();
		iChatMessage.onValidateInput = General.checkText;
		iChatMessage.onEndEdit.AddListener(this.onSend);
		setInputTextStatus (false);
		// The input is visible only on these platforms; elsewhere it is transparent, though its
		// CanvasGroup still allows interaction.
		switch (Application.platform) {
		case RuntimePlatform.OSXEditor:
		case RuntimePlatform.OSXPlayer:
		case RuntimePlatform.WindowsPlayer:
		case RuntimePlatform.WindowsEditor:
		case RuntimePlatform.Android:
			tInputWrapper.GetComponent<CanvasGroup> ().alpha = 1;
			break;
		default:{
				tInputWrapper.GetComponent<CanvasGroup> ().alpha = 0;
				break;
			}
		}
		General.resetTabs(tTabs);
		onTab(tTabs.Find("Tab 1"));
	}

	/*
	Loads the chat messages and allocates the controller
	*/
	public void load(bool force)
	{
		// Does nothing without a user name, or when the chat is already available and not forced.
		if ((!force && isAvailable) || !Region.instance.hasUserName()){
			return;
		}
		isLoading = true;
		isAvailable = true;
		// Only the first load takes read markers from the server config; a forced reload keeps the
		// in-memory ones.
		if (!force){
			lastAllianceRead = Server.instance.config.lastAllianceMessageId;
			lastPrivateRead = Server.instance.config.lastPrivateMessageId;
			lastGlobalRead = Server.instance.config.lastGlobalMessageId;
			lastGlobalChatRead = Server.instance.config.lastGlobalChatMessageId;
		}
		clearList(tGlobal);
		clearList(tAlliance.Find("Alliance"));
		clearList(tAlliance.Find("Manage"));
		clearList(tAlliance.Find("User"));
		clearList(tMessages);
		goNotifications[0].SetActive(false);
		goNotifications[1].SetActive(false);
		goNotifications[2].SetActive(false);
		userInit = false;
		// All tabs stay hidden behind the loading spinner until loadAck arrives.
		tPanel.gameObject.SetActive(true);
		tGlobal.gameObject.SetActive(false);
		tAlliance.gameObject.SetActive(false);
		tMessages.gameObject.SetActive(false);
		tLoading.gameObject.SetActive(true);
		// From here until loadAck, incoming messages are ignored because isLoading is true.
		Server.send(ActionEnum.CHAT_LOAD);
	}

	private void setInputTextStatus (bool status)
	{
		tInputWrapper.gameObject.SetActive (status);
	}

	private void clearList(Transform tParent)
	{
		var tList = tParent.Find("List/Messages");
		for (var i = tList.childCount - 1; i >= 0; i--){
			Destroy(tList.GetChild(i).gameObject);
		}
		var empty = tParent.Find("List/Empty");
		// Not every list has an Empty label.
		if (empty != null){
			empty.gameObject.SetActive(true);
		}
	}

	public void run()
	{
		if (isLoading){
			// The spinner turns 3 degrees per call while loading.
			tLoading.localRotation = tLoading.localRotation * Quaternion.Euler(0, 0, 3);
		}
		var diff = Time.realtimeSinceStartup - lastCall;
		// Message times are refreshed at most once every 5 seconds of real time, whatever the time
		// scale.
		if (diff < 5){
			return;
		}
		updateMessagesTime();
		lastCall = Time.realtimeSinceStartup;
	}

	public void loadAck(string[] elements)
	{
		tLoading.gameObject.SetActive(false);
		isLoading = false;
		var allianceId = Region.instance.getAllianceId();
		// The User panel is shown when there is no alliance (id 0), and the Alliance panel
		// otherwise.
		tAlliance.Find("User").gameObject.SetActive(allianceId == 0);
		tAlliance.Find("Alliance").gameObject.SetActive(allianceId != 0);
		// The current tab is reopened so tOpenedList points at the panel now visible.
		onTab(tPanel.Find("Tabs/Tabs/Tab " + (tabIndex + 1).ToString()));
	}

	public void addChatMessage(string[] elements)
	{
		if (isLoading){
			return;
		}
		// Fields start at element 2.
		var index = 2;
		var id = int.Parse(elements[index++]);
		var viewId = int.Parse(elements[index++]);
		var userId = int.Parse(elements[index++]);
		var userLevel = int.Parse(elements[index++]);
		var userName = elements[index++];
		var isSystem = elements[index++] == "1";
		var time = long.Parse(elements[index++]);
		// The text is rejoined with ';' because the split also broke any ';' inside the message,
		// e.g. "hi", "there" becomes "hi;there".
		var message = String.Join(";", elements, index, elements.Length - index);
		//It's alliance message
		var isOpened = false;
		var isNew = false;
		var tList = (Transform)null;
		// A positive viewId means an alliance message; anything else goes to global chat.
		if (viewId > 0){
			lastAllianceReceived = id;
			isNew = id > lastAllianceRead;
			isOpened = isOpen && tAlliance.gameObject.activeSelf;
			tList = tAlliance.Find("Alliance/List/Messages");
		} else {
			lastGlobalChatReceived = id;
			isNew = id > lastGlobalChatRead;
			isOpened = isOpen && tGlobal.gameObject.activeSelf;
			tList = tGlobal.Find("List/Messages");
		}

		// Each chat list keeps at most 30 messages.
		var chatMessage = createMessageInstance(tList, 30);
		if (isSystem){
			message = getAllianceSystemText(message);
		}
		if (userId == Game.instance.userId){
			userName = Language.get("chat.username.mine");
		}
		if (isNew){
			//Notifies only system messages or messages from other users
			if (isSystem || (userId != Game.instance.userId)){
				// Alliance messages light tab 1; global chat lights tab 0.
				setNotifications(viewId > 0 ? 1 : 0);
			}
		}
		chatMessage.init(id, userId, userLevel, userName, isSystem, message, time, isNew);
		if (isOpened){
			refreshOpenList();
		}
	}

	public void clearLastAllianceRead()
	{
		lastAllianceRead = 0;
	}

	private string getAllianceSystemText(string message)
	{
		// The first field is the message type; the following fields fill the {#n} placeholders in
		// order.
		var split = message.Split(';');
		var type = (Alliance.MessageType)int.Parse(split[0]);
		var text = Language.get("chat.alliance.type." + type.ToString().ToLower());
		switch (type){
		case Alliance.MessageType.ALLIANCE_ROLE:
			text = text.Replace("{#0}", Language.get("alliance.role." + ((Alliance.Role)int.Parse(split[1])).ToString().ToLower()));
			text = text.Replace("{#1}", split[2]);
			break;
		case Alliance.MessageType.ALLIANCE_KICK:
			text = text.Replace("{#0}", split[1]);
			break;
		case Alliance.MessageType.ALLIANCE_KICK_REASON:
			text = text.Replace("{#0}", split[1]);
			text = text.Replace("{#1}", split[2]);
			break;
		case Alliance.MessageType.ROLL:
			text = text.Replace("{#0}", split[1]);
			break;
		}
		return text;
	}

	public void addMessage(string[] elements)
	{
		if (isLoading){
			return;
		}
		var index = 2;
		var id = int.Parse(elements[index++]);
		var type = (ChatMessage.PrivateType)int.Parse(elements[index++]);
		var time = long.Parse(elements[index++]);
		var message = getMessageText(type, String.Join(";", elements, index, elements.Length - index));
		//Update counters
		var isNew = false;
		// Global and private notices share tab 2 but keep separate id markers.
		if (type == ChatMessage.PrivateType.GLOBAL){
			lastGlobalReceived = id;
			isNew = id > lastGlobalRead;
		} else {
			lastPrivateReceived = id;
			isNew = id > lastPrivateRead;
		}
		//Adds the notification
		if (isNew){
			setNotifications(2);
		}
		//Creates every new message
		var chatMessage = createMessageInstance(tMessages.Find("List/Messages"), 10);
		// Global notices get owner 0, so markMessagesAsOld can tell them from private ones with
		// hasOwner.
		chatMessage.init(id, type == ChatMessage.PrivateType.GLOBAL ? 0 : Region.instance.getUserId(), message, time, isNew);
		if (isOpen && tMessages.gameObject.activeSelf){
			refreshOpenList();
		}
	}

	private string getMessageText(ChatMessage.PrivateType type, string message)
	{
		var split = message.Split(';');
		var text = Language.getWithNull("chat.private.type." + type.ToString().ToLower());
		switch (type){
		case ChatMessage.PrivateType.ALLIANCE_KICK:
			text = text.Replace("{#0}", split[0]);
			break;
		case ChatMessage.PrivateType.ALLIANCE_KICK_REASON:
			text = text.Replace("{#0}", split[0]);
			text = text.Replace("{#1}", split[1]);
			break;
		case ChatMessage.PrivateType.PRIVATE:
			text = message;
			break;
		case ChatMessage.PrivateType.GLOBAL:
			text = message;
			break;
		}
		return text;
	}

	private ChatMessage createMessageInstance(Transform tList, int maxMessages)
	{
		var instance = (GameObject)null;
		var totalMessages = tList.childCount;
		//If reached the max amount, reuses the oldest message already allocated
		if (totalMessages >= maxMessages){
			instance = tList.GetChild(0).gameObject;
			//Puts the last message to the end of the list, so it'll be used as the new one
			instance.transform.SetAsLastSibling();
		} else {
			//The first message, hides the empty text from the list
			if (totalMessages == 0){
				tList.parent.Find("Empty").gameObject.SetActive(false);
			}
			//If doesn't have enough allocated messages, create one for reuse
			instance = (GameObject)Instantiate(pMessage, Vector3.zero, Quaternion.identity, tList);
		}
		return instance.GetComponentInChildren<ChatMessage>();
	}

	public void onProfile(int userId, string userName)
	{
		if (userId == Region.instance.getUserId()){
			userName = Region.instance.getUserName();
		}
		Game.getController<ProfileController>().open(userId, userName, false);
	}

	/*
	Before calling this method, makes sure the chat is not even open, to
	avoid setting the activate the text area from the chat button
	*/
	public void onWrite ()
	{
		setInputTextStatus(true);
		iChatMessage.ActivateInputField();
		iChatMessage.Select();
	}

	/// <summary>
	/// Runs on end of edit, so the input is cleared and hidden even when nothing is sent.
	/// </summary>
	public void onSend (string message)
	{
		sendMessage(message);
		setInputTextStatus(false);
		iChatMessage.text = string.Empty;
	}

	private void sendMessage (string message)
	{
		if (null == message)
			return;
		// Trimming comes before the length checks, so whitespace-only input is dropped.
		message = message.Trim();
		if(message.Length == 0)
			return;
		if(message.Length > MAX_MESSAGE_LENGTH)
			message = message.Substring(0, MAX_MESSAGE_LENGTH);
		// The prefix is 1 while the alliance tab is shown and 0 otherwise, e.g. "1;hello".
		Server.send(ActionEnum.SEND_CHAT_MESSAGE, (tAlliance.gameObject.activeSelf ? 1 : 0) + ";" + message);
	}

	public void onAlliance()
	{
		GetComponent<AllianceController>().open();
	}

	private void initUser()
	{
		var tUser = tAlliance.Find("User");
		//Texts
		tUser.Find("Text").GetComponent<Text>().text = Language.get("chat.alliance.user.title");
		tUser.Find("Actions/Create/Text").GetComponent<Text>().text = Language.get("chat.alliance.user.button.create");
		tUser.Find("Actions/Apply/Text").GetComponent<Text>().text = Language.get("chat.alliance.user.button.apply");
		userInit = true;
	}

	public void onTab(Transform tTab)
	{
		General.openTab(tTab);
		// Marks messages in the previous tab as old, before tabIndex and tOpenedList are switched.
		if (isOpen){
			markMessagesAsOld();
		}
		//Defines which tab has been selected and which is the current list, if need refresh
		switch (tTab.name){
			case "Tab 1":{
				tabIndex = 0;
				tOpenedList = tGlobal.Find("List/Messages");
				break;
			}
			case "Tab 2":{
				tabIndex = 1;
				var status = string.Empty;
				if (tAlliance.Find("Alliance").gameObject.activeSelf){
					status = "Alliance";
				} else {
					status = "User";
					if (!userInit){
						initUser();
					}
				}
				tOpenedList = tAlliance.Find(status + "/List/Messages");
				break;
			}
			case "Tab 3":{
				tabIndex = 2;
				tOpenedList = tMessages.Find("List/Messages");
				break;
			}
		}
		// Read marker of the new tab when it is opened; markMessagesAsOld does nothing unless the
		// marker moves past it.
		lastIniRead = getLastRead();
		//Only loads the messages if the chat is currently opened. If not,
		//the controller load process will refresh the notification counters
		if (isOpen){
			refreshOpenList();
		}
	}

	public void setChatStatus(bool active)
	{
		if (isAvailable){
			tPanel.gameObject.SetActive(active);
			if (active){
				if (isOpen){
					refreshOpenList();
				}
			} else if (isOpen){
				markMessagesAsOld();
			}
		}
	}

	public void toggleChat()
	{
		// Clicks during the slide are ignored.
		if (chatAnimation != null && chatAnimation.isActive()){
			return;
		}
		if (isOpen){
			chatAnimation = AnimationManager.addMove(tPanel.gameObject, 0.3f, new Vector3(-550, 0));
			// Messages are marked as old only once the closing slide ends.
			chatAnimation.setCallBack(this.onEndClosing);
			isOpen = false;
		} else {
			chatAnimation = AnimationManager.addMove(tPanel.gameObject, 0.3f, new Vector3(550, 0));
			isOpen = true;
			// Opening the panel clears both knob highlights.
			setKnob(true, false);
			setKnob(false, false);
			refreshOpenList();
			updateMessagesTime();
			RegionController.instance.setStructureUnselected();
		}
	}

	private void updateMessagesTime()
	{
		var messages = tOpenedList.GetComponentsInChildren<ChatMessage>();
		foreach (var message in messages){
			message.updateTime();
		}
	}

	private void onEndClosing()
	{
		markMessagesAsOld();
	}

	private void markMessagesAsOld()
	{
		var messageId = getLastRead();
		// Unchanged marker means nothing was read since the tab was opened.
		if (messageId == lastIniRead){
			return;
		}

		var messages = tOpenedList.GetComponentsInChildren<ChatMessage>();
		foreach (var message in messages){
			// On the messages tab, global and private notices are checked against their own
			// markers.
			if (tabIndex == 2){
				if (message.hasOwner()){
					if (message.getId() > lastPrivateRead){
						continue;
					}
				} else {
					if (message.getId() > lastGlobalRead){
						continue;
					}
				}
			} else {
				//Stops the loop as soon as need to update messages
				if (message.getId() > messageId){
					break;
				}
			}
			message.markAsOld();
		}
	}

	private void refreshOpenList()
	{
		// Order matters: the read marker moves to the last received id before scrolling to the
		// newest message.
		clearNotification();
		updateLastRead();
		scrollDown();
	}

	private void updateLastRead()
	{
		switch (tabIndex){
		case 0:
			lastGlobalChatRead = lastGlobalChatReceived;
			break;
		case 1:
			lastAllianceRead = lastAllianceReceived;
			break;
		case 2:
			lastPrivateRead = lastPrivateReceived;
			lastGlobalRead = lastGlobalReceived;
			break;
		}
	}

	private void setNotifications(int tabIndex)
	{
		goNotifications[tabIndex].SetActive(true);
		// While the panel is open, only the tab badge is lit; tab 0 lights the top knob and the
		// other tabs light the bottom knob.
		if (isOpen){
			return;
		}
		setKnob(tabIndex == 0, true);
	}

	private void clearNotification()
	{
		goNotifications[tabIndex].SetActive(false);
	}

	private void setKnob(bool isTop, bool active)
	{
		if (isTop){
			if (isKnobTopOn == active){
				return;
			}
			tPanel.Find("ChatKnob/ActiveTop").gameObject.SetActive(active);
			isKnobTopOn = active;
		} else {
			if (isKnobBottomOn == active){
				return;
			}
			tPanel.Find("ChatKnob/ActiveBottom").gameObject.SetActive(active);
			isKnobBottomOn = active;
		}
	}

	private int getLastRead()
	{
		switch (tabIndex){
		case 0:
			return lastGlobalChatRead;
		case 1:
			return lastAllianceRead;
		case 2:
			// This sum is used only to detect a change against lastIniRead.
			return lastGlobalRead + lastPrivateRead;
		}
		return 0;
	}

	private void scrollDown()
	{
		// Skipped while the mouse button is down, so a drag in progress is not jumped to the
		// bottom.
		if (Input.GetMouseButton(0)){
			return;
		}
		Canvas.ForceUpdateCanvases();
		tOpenedList.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = 0;
	}

	/*
	Only sends the request to update the data if it has changed
	*/
	public bool updateConfig(Config config)
	{
		// Copies each read marker into config and returns true if any of them changed.
		var isUpdated = false;
		if (config.lastAllianceMessageId != lastAllianceRead){
			config.lastAllianceMessageId = lastAllianceRead;
			isUpdated = true;
		}
		if (config.lastPrivateMessageId != lastPrivateRead){
			config.lastPrivateMessageId = lastPrivateRead;
			isUpdated = true;
		}
		if (config.lastGlobalMessageId != lastGlobalRead){
			config.lastGlobalMessageId = lastGlobalRead;
			isUpdated = true;
		}
		if (config.lastGlobalChatMessageId != lastGlobalChatRead){
			config.lastGlobalChatMessageId = lastGlobalChatRead;
			isUpdated = true;
		}
		return isUpdated;
	}
}
