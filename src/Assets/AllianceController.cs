/*
 * Shows one alliance in a modal and lets the player join it, leave it, or manage its members. Each
 * open entry point sets up the back button and sends an ALLIANCE request for an id while a Loading
 * state hides both panels. The server reply arrives in loadAlliance, which fills the left panel
 * and rebuilds the member rows. Member edits and kicks, leaving and joining each send their own
 * server action. Member edits and successful joins then reopen the player's own alliance. The
 * edit-member and leave dialogs are wired on first use only, guarded by editInit and leaveInit.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class AllianceController : LazyModalBaseController
{
    /// <summary>
    /// joinResponse casts the number in elements[2] to this enum by position: ERROR 0, SUCCESS 1,
    /// ALLIANCE_CHANGED 2, FULL 3. A lowercased non-success name forms a language key such as
    /// "alliance.join.response.full".
    /// </summary>
    public enum JOIN_RESPONSE { ERROR, SUCCESS, ALLIANCE_CHANGED, FULL }

    /// <summary>
    /// Id sent with the latest request. loadAlliance drops any reply for another id, so a late
    /// reply for an earlier alliance cannot overwrite the one now shown.
    /// </summary>
    private int mainAllianceId;
    /// <summary>
    /// 0 when the Edit tab is active and 1 for the Kick tab. openMemberTab sets it, and
    /// onMemberSave uses it to choose which action to send.
    /// </summary>
    private int editTabIndex;
    private Transform tMembersList;
    private Transform tRight;
    private Transform tLeft;
    private Transform tEditMember;
    private Transform tLeave;
    private Transform tApply;
    /// <summary>
    /// Kept only when the view was opened from a profile, so onBack can return to that player.
    /// setBackAction clears it for the other entry points.
    /// </summary>
    private IBaseRegion profileRegion;

    private Object memberRowPrefab;
    private Alliance alliance;
    /// <summary>
    /// Member shown in the edit dialog, or null when that dialog is closed. onMemberSave does
    /// nothing while it is null.
    /// </summary>
    private Alliance.Member memberEditing;
    private bool editInit;
    private bool leaveInit;

    #region open
    /// <summary>
    /// Shows the player's own alliance and does nothing when the player's alliance id is 0. It is
    /// also called after member edits and joins to reload the view.
    /// </summary>
    public override void open()
    {
        if (Region.instance.getAllianceId() == 0)
            return;
        open(false, false, Region.instance.getAllianceId(), Region.instance.getAllianceName());
    }

	public void openFromStats(int allianceId, string allianceName)
    {
        open(true, false, allianceId, allianceName);
    }

	public void openFromProfile(IBaseRegion region)
	{
		profileRegion = region;
		open(false, true, region.getAllianceId(), region.getAllianceName());
	}

	/// <summary>
	/// Only the profile path keeps profileRegion; both other paths null it. The stats and profile
	/// paths show a labelled Back button, and a plain open hides it.
	/// </summary>
	private void setBackAction(bool fromStats, bool fromProfile)
	{
		Transform back = tPanel.Find("Back");
		if (fromStats)
		{
			back.Find("Text").GetComponent<Text>().text = Language.get("alliance.back.statistics");
			back.gameObject.SetActive(true);
			profileRegion = null;
		}
		else if (fromProfile)
		{
			back.Find("Text").GetComponent<Text>().text = Language.get("alliance.back.profile");
			back.gameObject.SetActive(true);
		}
		else
		{
			back.gameObject.SetActive(false);
			profileRegion = null;
		}
	}
	
	/// <summary>
	/// Returns early when the base open leaves canOpen false. Otherwise it clears the previous
	/// alliance and member, hides the edit, leave and apply overlays, shows Loading and sends the
	/// request. The panels stay hidden until loadAlliance calls setLoading(false).
	/// </summary>
	private void open(bool fromStats, bool fromProfile, int allianceId, string title)
    {
        base.open();
        if (!canOpen)
            return;

        setBackAction(fromStats, fromProfile);

        this.mainAllianceId = allianceId;
        this.memberEditing = null;
        this.alliance = null;

        tPanel.Find("Title/Text").GetComponent<Text>().text = title;
        tEditMember.gameObject.SetActive(false);
        tLeave.gameObject.SetActive(false);
        tApply.gameObject.SetActive(false);

        setFrameTopStatus(false);
        setLoading(true);

        Server.send(ActionEnum.ALLIANCE, this.mainAllianceId);
    }
    #endregion

    #region data
    private void setLoading(bool active)
    {
        tPanel.Find("Loading").gameObject.SetActive(active);
        tRight.gameObject.SetActive(!active);
        tLeft.gameObject.SetActive(!active);
    }

    /// <summary>
    /// A reply with fewer than 5 elements means the alliance was not found: it shows an error and
    /// closes to the region.
    /// </summary>
    public void loadAlliance(string[] elements)
    {
        if (elements.Length < 5)
        {
            NotificationManager.addError(Language.get("alliance.notFound"));
            close(true);
            return;
        }

		Alliance alliance = new Alliance(elements);
		
		if (alliance.id != this.mainAllianceId) 
			return;

		this.alliance = alliance;

		Region userRegion = Region.instance;

        tPanel.Find("Title/Text").GetComponent<Text>().text = alliance.name;
        tLeft.Find("Status").GetComponent<Text>().text = Language.get("alliance.joinStatus.label",
            Language.get("alliance.joinStatus." + alliance.status.ToString().ToLower()));

        Transform tRequirements = tLeft.Find("Requirements");

        // A closed alliance hides the requirements and the Join button entirely.
        if (alliance.status == AllianceStatusEnum.CLOSED) 
        {
            tLeft.Find("Requirements Label").gameObject.SetActive(false);
            tLeft.Find("Join Button").gameObject.SetActive(false);
            tRequirements.gameObject.SetActive(false);   
        }
        else
        {
            tLeft.Find("Requirements Label").gameObject.SetActive(true);
            tRequirements.gameObject.SetActive(true);

            tRequirements.Find("XP").GetComponent<Text>().text = NumberUtils.format(alliance.xpLevelRequired);
            tRequirements.Find("Medals").GetComponent<Text>().text = NumberUtils.format(alliance.medalsRequired);
            

            Transform tJoinButton = tLeft.Find("Join Button");
            Button bJoin = tJoinButton.GetComponent<Button>();
            // Listeners are cleared first because loadAlliance runs on every open. Without this,
            // each reload would add another onJoin to the same button.
            bJoin.onClick.RemoveAllListeners();

            // Join is hidden when the player already has an alliance (id above 0) or this one is
            // full. If it is shown but canJoin fails, the button is disabled and drawn grayscale.
            if (userRegion.getAllianceId() > 0 || alliance.isFull())
                tJoinButton.gameObject.SetActive(false);
            else
            {
                tJoinButton.gameObject.SetActive(true);
                tJoinButton.Find("Text").GetComponent<Text>().text = Language.get("alliance.joinStatus." + alliance.status.ToString().ToLower() + ".button");

                if (alliance.canJoin(userRegion))
                {
                    bJoin.enabled = true;
                    bJoin.GetComponent<Image>().material = null;
                    bJoin.onClick.AddListener(() => onJoin());
                }
                else
                {
                    bJoin.enabled = false;
                    bJoin.GetComponent<Image>().material = General.grayScale;
                }
                   
                
            }
        }

        // A myRole of 0 or more means the player is a member, so the Leave button and its divider
        // are shown. A negative value hides them.
        if (alliance.myRole >= 0)
        {
            tLeft.Find("HR 2").gameObject.SetActive(true);
            tLeft.Find("Leave Button").gameObject.SetActive(true);
        }
        else
        {
            tLeft.Find("HR 2").gameObject.SetActive(false);
            tLeft.Find("Leave Button").gameObject.SetActive(false);
        }

        setPrivateText(alliance.privateText);
        tLeft.Find("Full").gameObject.SetActive(alliance.isFull());
        tLeft.Find("Status/Manage").gameObject.SetActive(alliance.canManage());

        tLeft.Find("Founded").GetComponent<Text>().text = Language.get("alliance.founded", alliance.monthCreated, alliance.yearCreated);

        // Removes the rows from the previous load before building new ones.
        for (int i = tMembersList.childCount - 1; i >= 0; i--)
            Destroy(tMembersList.GetChild(i).gameObject);

        // index ends as the member count, so 12 members give the header "#12". Each row shows its
        // position as index + 1.
        int index = 0;
        foreach (Alliance.Member member in alliance.members)
            setMember(index++, member);

        tLeft.Find("Flag/Medals").GetComponent<Text>().text = NumberUtils.format(alliance.totalMedals);
        tRight.Find("Header/Count").GetComponent<Text>().text = "#" + index;

        setLoading(false);
    }

    /// <summary>
    /// Empty text hides the private-text block and moves the header to y 0, with the list top at
    /// -50. Otherwise the header moves to -110 and the list top to -160, which shifts both down 110
    /// units to make room for the text.
    /// </summary>
    private void setPrivateText(string text)
    {
        RectTransform tHeader = tRight.Find("Header").GetComponent<RectTransform>();
        RectTransform tList = tMembersList.parent.GetComponent<RectTransform>();

        if (text == string.Empty)
        {
            tRight.Find("Private Text").gameObject.SetActive(false);

            tHeader.anchoredPosition = new Vector2(tHeader.anchoredPosition.x, 0);
            tList.offsetMax = new Vector2(tList.offsetMax.x, -50);
        }
        else
        {
            tHeader.anchoredPosition = new Vector2(tHeader.anchoredPosition.x, -110);
            tList.offsetMax = new Vector2(tList.offsetMax.x, -160);

            tRight.Find("Private Text").gameObject.SetActive(true);
            tRight.Find("Private Text/Text").GetComponent<Text>().text = text;
            tRight.Find("Private Text/Manage").gameObject.SetActive(alliance.canManage());
        }
    }

    /// <summary>
    /// Role labels and Manage buttons appear only when viewing the player's own alliance. Every
    /// row's click opens that member's profile.
    /// </summary>
    private void setMember(int index, Alliance.Member member)
    {
        GameObject instance = (GameObject)Instantiate(memberRowPrefab, Vector3.zero, Quaternion.identity);
        Transform tRow = instance.transform;
        tRow.name = "Row";
        tRow.SetParent(this.tMembersList);
        tRow.localScale = Vector3.one;

        tRow.Find("Position").GetComponent<Text>().text = (index + 1).ToString();
        tRow.Find("Name Wrapper/Name").GetComponent<Text>().text = member.userName;
        tRow.Find("Medals/Value").GetComponent<Text>().text = NumberUtils.format(member.medals);
        tRow.Find("XP/Value").GetComponent<Text>().text = NumberUtils.format(member.xpLevel);
        
        if (mainAllianceId == Region.instance.getAllianceId())
        {
            // The super-admin role comes from superAdminId, not from member.role, so the stored
            // role value is overridden for that user.
            Alliance.Role role = member.userId == alliance.superAdminId ? Alliance.Role.SUPER_ADMIN : (Alliance.Role)member.role;
            string sRole = Language.get("alliance.role." + role.ToString().ToLower());
            tRow.Find("Name Wrapper/Role").GetComponent<Text>().text = sRole;
            tRow.Find("Name Wrapper/Role").gameObject.SetActive(true);

            if (alliance.canManageMember(member))
            {
                Button bManage = tRow.Find("Manage").GetComponent<Button>();
                // The row was just instantiated, so this listener is its only one and cannot pile
                // up across reloads.
                bManage.onClick.AddListener(() => onMemberOpen(member));

                tRow.Find("Manage").gameObject.SetActive(true);
            }
            else
                tRow.Find("Manage").gameObject.SetActive(false);
        }
        else
        {
            tRow.Find("Name Wrapper/Role").gameObject.SetActive(false);
            tRow.Find("Manage").gameObject.SetActive(false);
        }

        // Highlights the player's own row.
        if (member.userId == Region.instance.getUserId())
            tRow.GetComponent<Image>().color = UIColor.getAlpha(1);

        Button bProfile = tRow.GetComponent<Button>();
        bProfile.onClick.AddListener(() => { GetComponent<ProfileController>().open(member.userId, member.userName, false); });
    }
    #endregion

    #region edit member
    /// <summary>
    /// Rechecks permission because the row may be stale. The dropdown offers Member and Admin, plus
    /// Super Admin only when the player is the super admin. member.role is used directly as the
    /// dropdown index, so option order matches role values 0, 1, 2.
    /// </summary>
    private void onMemberOpen(Alliance.Member member)
    {
        if (!alliance.canManageMember(member))
            return;

        Transform tBox = tEditMember.Find("Box");
        Dropdown dRoles = tBox.Find("Tabs/Contents/Edit/Status/Dropdown").GetComponent<Dropdown>();

        if (!editInit)
            initEditMember(tBox, dRoles);

        List<Dropdown.OptionData> roles = new List<Dropdown.OptionData>();
        roles.Add(new Dropdown.OptionData(Language.get("alliance.role." + Alliance.Role.MEMBER.ToString().ToLower())));
        roles.Add(new Dropdown.OptionData(Language.get("alliance.role." + Alliance.Role.ADMIN.ToString().ToLower())));

        if (alliance.superAdminId == Region.instance.getUserId())
            roles.Add(new Dropdown.OptionData(Language.get("alliance.role." + Alliance.Role.SUPER_ADMIN.ToString().ToLower())));

        dRoles.ClearOptions();
        dRoles.AddOptions(roles);

        tBox.Find("Title").GetComponent<Text>().text = Language.get("alliance.editMember.title", member.userName);

        tBox.Find("Tabs/Contents/Kick/Input").GetComponent<InputField>().text = string.Empty;
        dRoles.value = member.role;
        tBox.Find("Tabs/Contents/Edit/Warning").gameObject.SetActive(false);
      
        tEditMember.gameObject.SetActive(true);
        openMemberTab(tBox.Find("Tabs/Tabs/Edit"));

        this.memberEditing = member;
    }

    /// <summary>
    /// Index 2 is the Super Admin option, which only the super admin sees; choosing it shows the
    /// warning.
    /// </summary>
    private void onMemberRoleChange(int value)
    {
        Transform tEdit = tEditMember.Find("Box/Tabs/Contents/Edit");
        tEdit.Find("Warning").gameObject.SetActive(value == 2);
    }

    private void onMemberClose()
    {
        this.memberEditing = null;
        tEditMember.gameObject.SetActive(false);
    }

    /// <summary>
    /// On the Edit tab a role edit is sent only when the chosen index differs from the current
    /// role. On the Kick tab a kick is sent with the typed message, which may be empty. In both
    /// cases the dialog closes and the player's own alliance is reloaded.
    /// </summary>
    private void onMemberSave()
    {
        if (this.memberEditing == null)
            return;

        Transform tContents = tEditMember.Find("Box/Tabs/Contents");

        if (editTabIndex == 0)
        {
            Dropdown dRoles = tContents.Find("Edit/Status/Dropdown").GetComponent<Dropdown>();

            if (this.memberEditing.role != dRoles.value)
            {
                Server.send(ActionEnum.ALLIANCE_ROLE_EDIT, this.memberEditing.userId, dRoles.value);
            }
        }
        else
        {
            string message = tContents.Find("Kick/Input").GetComponent<InputField>().text;
            Server.send(ActionEnum.ALLIANCE_KICK, this.memberEditing.userId, message);
        }

        tEditMember.gameObject.SetActive(false);
        open();
    }
    #endregion

    #region leave
    /// <summary>
    /// Only members can open it. The super admin gets extra text appended to the confirmation.
    /// </summary>
    private void onLeaveOpen()
    {
        if (alliance.myRole < 0)
            return;
        
        if (!leaveInit)
            initLeave();

        tLeave.Find("Box/Text").GetComponent<Text>().text = Language.get("alliance.leave.text");

        if (alliance.superAdminId == Region.instance.getUserId())
            tLeave.Find("Box/Text").GetComponent<Text>().text += " " + Language.get("alliance.leave.adminTextAppend");

        tLeave.gameObject.SetActive(true);
    }

    private void onLeaveClose()
    {
        tLeave.gameObject.SetActive(false);
    }

    /// <summary>
    /// Clears the local alliance to id 0 right after sending, without waiting for a reply. The
    /// modal then closes to the region.
    /// </summary>
    private void onLeave()
    {
        Server.send(ActionEnum.ALLIANCE_LEAVE);

        Region.instance.setAlliance(0, string.Empty, 0);

        tLeave.gameObject.SetActive(false);
        close(true);
    }
    #endregion

    #region join
    /// <summary>
    /// Shows the global loading state; joinResponse turns it off again.
    /// </summary>
    private void onJoin()
    {
        if (!alliance.canJoin(Region.instance))
            return;

        Server.send(ActionEnum.ALLIANCE_JOIN, alliance.id);
        Game.instance.setLoadingStatus(true);
    }
    #endregion

    #region AllianceSettingsController
    /// <summary>
    /// Opens the settings dialog in edit mode for the loaded alliance, only if the player can
    /// manage it.
    /// </summary>
    private void onAllianceEdit()
    {
        if (!alliance.canManage())
            return;

        GetComponent<AllianceSettingsController>().open(alliance);
    }
    #endregion

    /// <summary>
    /// The tab is chosen by object name: "Edit" selects role editing, and any other tab is treated
    /// as Kick.
    /// </summary>
    private void openMemberTab(Transform tTab)
    {
        Text tButton = tEditMember.Find("Box/Button/Text").GetComponent<Text>();

        if (tTab.name == "Edit")
        { 
            tButton.text = Language.get("alliance.editMember.button.save");
            editTabIndex = 0;
        }
        else
        {
            tButton.text = Language.get("alliance.editMember.button.kick");
            editTabIndex = 1;
        }

        General.openTab(tTab);
    }

    #region init
    /// <summary>
    /// One-time setup for localized labels, cached transforms and the row prefab. The private-text,
    /// status and full Manage buttons all lead to onAllianceEdit.
    /// </summary>
    protected override bool init()
    {
        section = SectionEnum.ALLIANCE;
        setTitle("alliance.title");

        tRight = tPanel.Find("Right");
        tRight.Find("Header").GetComponent<Text>().text = Language.get("alliance.members.header");

        tLeft = tPanel.Find("Left");
        tLeft.Find("Requirements Label").GetComponent<Text>().text = Language.get("alliance.join.requirements");
        tLeft.Find("Leave Button/Text").GetComponent<Text>().text = Language.get("alliance.leave.button");
        tLeft.Find("Full").GetComponent<Text>().text = Language.get("alliance.full");

        tMembersList = tRight.Find("ScrollView/Contents");
        memberRowPrefab = Resources.Load("Prefabs/AllianceMemberRow");

        tEditMember = tPanel.Find("Edit Member");
        tLeave = tPanel.Find("Leave");
        tApply = tPanel.Find("Apply");

        setListener(tRight.Find("Private Text/Manage"), onAllianceEdit);
        setListener(tLeft.Find("Status/Manage"), onAllianceEdit);
        setListener(tLeft.Find("Full/Manage"), onAllianceEdit);

        setListener(tLeft.Find("Leave Button"), onLeaveOpen);

		setListener(tPanel.Find("Back"), onBack);
		
        return true;
    }

    /// <summary>
    /// The Kick contents start hidden so the Edit tab shows first. Clicking the dim background
    /// (tEditMember itself) closes the dialog the same way as the Close button.
    /// </summary>
    private void initEditMember(Transform tBox, Dropdown dRoles)
    {
        Transform tTabs = tBox.Find("Tabs");
        tTabs.Find("Tabs/Edit").GetComponent<Text>().text = Language.get("alliance.editMember.editTab");
        tTabs.Find("Tabs/Kick").GetComponent<Text>().text = Language.get("alliance.editMember.kickTab");

        Transform tEdit = tTabs.Find("Contents/Edit");
        tEdit.Find("Status/Text").GetComponent<Text>().text = Language.get("alliance.editMember.role");
        tEdit.Find("Warning").GetComponent<Text>().text = Language.get("alliance.editMember.superAdminWarning");

        Transform tKick = tTabs.Find("Contents/Kick");
        tKick.Find("Text").GetComponent<Text>().text = Language.get("alliance.editMember.kickMessage");
        tKick.Find("Input/Placeholder").GetComponent<Text>().text = Language.get("general.placeHolder");

        tTabs.Find("Contents/Kick").gameObject.SetActive(false);

        setListener(tEditMember, onMemberClose);
        setListener(tBox.Find("Close"), onMemberClose);
        setTabs(tTabs.Find("Tabs"), openMemberTab);

        setListener(tBox.Find("Button"), onMemberSave);
        dRoles.onValueChanged.AddListener(onMemberRoleChange);

        editInit = true;
    }

    /// <summary>
    /// The background, Close and Cancel all dismiss the dialog; only Leave sends the action.
    /// </summary>
    private void initLeave()
    {
        Transform tBox = tLeave.Find("Box");
        tBox.Find("Title").GetComponent<Text>().text = Language.get("alliance.leave.title");
        tBox.Find("Actions/Leave/Text").GetComponent<Text>().text = Language.get("alliance.leave.button.leave");
        tBox.Find("Actions/Cancel/Text").GetComponent<Text>().text = Language.get("alliance.leave.button.cancel");

        setListener(tLeave, onLeaveClose);
        setListener(tBox.Find("Close"), onLeaveClose);
        setListener(tBox.Find("Actions/Leave"), onLeave);
        setListener(tBox.Find("Actions/Cancel"), onLeaveClose);

        leaveInit = true;
    }
    #endregion

    /// <summary>
    /// Restores the top frame that open hid, before the base class closes the modal.
    /// </summary>
    public override void close(bool closeToRegion)
    {
        setFrameTopStatus(true);
        base.close(closeToRegion);
		
    }
	
	/// <summary>
	/// Returns to the profile if one was kept; otherwise it recovers the statistics view.
	/// </summary>
	private void onBack()
	{
		close(false);
		if (profileRegion != null)
	        Game.getController<ProfileController>().open(profileRegion.getUserId(), profileRegion.getUserName(), false);
		else
			Game.getController<StatisticsController>().recover();
	}
    #region response
    /// <summary>
    /// elements[2] holds the result code and elements[3] the joined alliance's id. If the join
    /// succeeded for the alliance shown, it is stored locally and the view reopens as the player's
    /// own alliance. A success for a different id restarts the game with 1. Any failure shows a
    /// keyed error and closes to the region.
    /// </summary>
    public void joinResponse(string[] elements)
    {
        Game.instance.setLoadingStatus(false);
        JOIN_RESPONSE response = (JOIN_RESPONSE)int.Parse(elements[2]);

        if (response == JOIN_RESPONSE.SUCCESS)
        {
            if (elements[3] == alliance.id.ToString())
            {
                Region.instance.setAlliance(alliance.id, alliance.name, 0);
                open();
            }
            else
                Game.restart(1);
        }
        else
        {
            NotificationManager.addError(Language.get("alliance.join.response." + response.ToString().ToLower()));
            close(true);
        }
    }
    #endregion


}
