/*
 * Dialog for creating an alliance (open()) or editing the loaded one (open(Alliance)). A null
 * alliance field marks create mode. The panel is built from the prefab under "Canvas/Loaded
 * Panels" on the first open of either kind. onSave sends ALLIANCE_CREATE or ALLIANCE_EDIT. Create
 * shows Loading until the server reply reaches setAlliance, which stores the alliance and opens
 * AllianceController. Edit hides the panel and reopens AllianceController straight away.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class AllianceSettingsController : MonoBehaviour
{
    public Object prefab;

    private Transform tPanel;
    private Transform tBox;
    private InputField iName;
    private InputField iPrivateText;
    private InputField iMedalsReq;
    private InputField iExperienceReq;
    private Dropdown dStatus;
    /// <summary>
    /// Null in create mode; set to the alliance being edited in edit mode.
    /// </summary>
    private Alliance alliance;

    private bool _initCalled;

    #region init
    /// <summary>
    /// Runs once, guarded by _initCalled. It creates the hidden panel, caches the inputs, sets
    /// input validation and status options, and wires the buttons.
    /// </summary>
    private void init()
    {
        tPanel = ((GameObject)Instantiate(prefab, Vector3.zero, Quaternion.identity, GameObject.Find("Canvas/Loaded Panels").transform)).transform;
        tPanel.name = prefab.name;
        tPanel.gameObject.SetActive(false);
        tPanel.localPosition = Vector3.zero;

        tBox = tPanel.Find("Box");
        tBox.Find("Name/Text").GetComponent<Text>().text = Language.get("alliance.settings.name");
        tBox.Find("Private Text/Text").GetComponent<Text>().text = Language.get("alliance.settings.privateText");
        tBox.Find("Status/Text").GetComponent<Text>().text = Language.get("alliance.settings.status");
        tBox.Find("Requirements/Text").GetComponent<Text>().text = Language.get("alliance.settings.requirements");

        iName = tBox.Find("Name/Input").GetComponent<InputField>();
        iPrivateText = tBox.Find("Private Text/Input").GetComponent<InputField>();
        iMedalsReq = tBox.Find("Requirements/Medals").GetComponent<InputField>();
        iExperienceReq = tBox.Find("Requirements/ExperienceLevel").GetComponent<InputField>();
        dStatus = tBox.Find("Status/Dropdown").GetComponent<Dropdown>();

        iName.onValidateInput = General.checkName;
        iPrivateText.onValidateInput = General.checkText;

        tBox.Find("Name/Input/Placeholder").GetComponent<Text>().text = Language.get("general.placeHolder");
        tBox.Find("Private Text/Input/Placeholder").GetComponent<Text>().text = Language.get("general.placeHolder");

        List<Dropdown.OptionData> statusList = new List<Dropdown.OptionData>();
        // Index 0 is NOW and index 1 is CLOSED. The index is sent as the status and set back from
        // (int)alliance.status, and onStatusChange treats 1 as closed.
        statusList.Add(addOption(AllianceStatusEnum.NOW));
        statusList.Add(addOption(AllianceStatusEnum.CLOSED));
       
        dStatus.ClearOptions();
        dStatus.AddOptions(statusList);

        setListener(tPanel, close);
        setListener(tPanel.Find("Box/Close"), close);
        setListener(tPanel.Find("Box/Button"), onSave);
        dStatus.onValueChanged.AddListener(onStatusChange);

        this._initCalled = true;
    }
    #endregion

    #region open
    /// <summary>
    /// Only a player with no alliance and a user name can create one. Fields reset to an empty name
    /// and text, requirements "0" and status index 0.
    /// </summary>
    public void open()
    {
        if (Region.instance.getAllianceId() != 0 || !Region.instance.hasUserName())
            return;

        if (!_initCalled)
            init();

        this.alliance = null;

        tBox.Find("Title").GetComponent<Text>().text = Language.get("alliance.settings.create.title");
        tBox.Find("Button/Text").GetComponent<Text>().text = Language.get("alliance.settings.button.create");

        this.iName.text = string.Empty;
        this.iPrivateText.text = string.Empty;
        this.iMedalsReq.text = "0";
        this.iExperienceReq.text = "0";
        this.dStatus.value = 0;

        tBox.Find("Name").gameObject.SetActive(true);

        openCommon();
    }

    /// <summary>
    /// The name row is hidden because ALLIANCE_EDIT sends no name.
    /// </summary>
    public void open(Alliance alliance)
    {
        if (!_initCalled)
            init();

        this.alliance = alliance;

        tBox.Find("Title").GetComponent<Text>().text = Language.get("alliance.settings.edit.title", alliance.name);
        tBox.Find("Button/Text").GetComponent<Text>().text = Language.get("alliance.settings.button.save");

        this.iPrivateText.text = this.alliance.privateText;
        this.iMedalsReq.text = this.alliance.medalsRequired.ToString();
        this.iExperienceReq.text = this.alliance.xpLevelRequired.ToString();
        this.dStatus.value = (int)this.alliance.status;
        
        tBox.Find("Name").gameObject.SetActive(false);

        openCommon();
    }

    private Dropdown.OptionData addOption(AllianceStatusEnum status)
    {
        return new Dropdown.OptionData(Language.get("alliance.joinStatus." + status.ToString().ToLower()));
    }

    /// <summary>
    /// SetAsLastSibling draws the panel above the other loaded panels.
    /// </summary>
    private void openCommon()
    {
        tBox.Find("Name Error").gameObject.SetActive(false);

        tBox.gameObject.SetActive(true);
        tPanel.Find("Loading").gameObject.SetActive(false);
        tPanel.gameObject.SetActive(true);
        tPanel.SetAsLastSibling();
    }
    #endregion

    #region onChange
    /// <summary>
    /// Requirements are hidden for index 1 (CLOSED).
    /// </summary>
    private void onStatusChange(int value)
    {
        tBox.Find("Requirements").gameObject.SetActive(value != 1);
    }
    #endregion

    #region actions
    /// <summary>
    /// In create mode the trimmed name needs at least 2 characters, or an error is shown and
    /// nothing is sent. A longer name is cut to 12, so a 15-character name sends its first 12.
    /// Requirement fields are sent as raw text.
    /// </summary>
    private void onSave()
    {
        if (this.alliance == null)
        {
            string sName = this.iName.text.Trim();

            if (sName.Length < 2)
            {
                tBox.Find("Name Error/Text").GetComponent<Text>().text = Language.get("alliance.settings.nameError", "2");
                tBox.Find("Name Error").gameObject.SetActive(true);
                return;
            }
            else
                tBox.Find("Name Error").gameObject.SetActive(false);

            if (sName.Length > 12)
                sName = sName.Substring(0, 12);

            Server.send(ActionEnum.ALLIANCE_CREATE, sName, this.dStatus.value, this.iExperienceReq.text, this.iMedalsReq.text, this.iPrivateText.text);

            tPanel.Find("Loading").gameObject.SetActive(true);
            tBox.gameObject.SetActive(false);
        }
        else
        {
            Server.send(ActionEnum.ALLIANCE_EDIT, this.dStatus.value, this.iExperienceReq.text, this.iMedalsReq.text, this.iPrivateText.text);
            tPanel.gameObject.SetActive(false);
            GetComponent<AllianceController>().open();
        }
    }

    private void close()
    {
        tPanel.gameObject.SetActive(false);
    }

    #endregion

    #region response
    /// <summary>
    /// Server reply after a create: stores the new alliance on the region, closes this panel and
    /// opens the alliance view for it.
    /// </summary>
    public void setAlliance(string[] elements)
    {
        Region.instance.setAlliance(elements);

        close();
        GetComponent<AllianceController>().open();
    }
    #endregion

    #region utils
    private void setListener(Transform tButton, UnityEngine.Events.UnityAction action)
    {
        tButton.GetComponent<Button>().onClick.AddListener(action);
    }
    #endregion
}
