/*
 * Fills one chat row from message data and keeps its age label current. One init shows a sender's
 * name, league sprite and profile button. The other leaves the name blank and hides the league
 * image. markAsOld and updateTime restyle or refresh the time label afterwards.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChatMessage : MonoBehaviour
{
	public enum PrivateType
	{
		PRIVATE = 1,
		/// <summary>
		/// Unnumbered members follow PRIVATE, so ALLIANCE_KICK is 2 and ALLIANCE_KICK_REASON is 3.
		/// </summary>
		ALLIANCE_KICK,
		ALLIANCE_KICK_REASON,
		TRANSACTION_CANCELED = 4,
		GLOBAL = 100
	}

	public Text userText;

	public Text timeText;

	public Text messageText;

	public Button bProfile;

	public Image leagueImage;

	private bool isNew;

	private int id;

	private int ownerId;

	private int userLeagueId;

	private long seconds;

	public void init(int id, int ownerId, int userLeagueId, string userName, bool bySystem, string text, long seconds, bool isNew)
	{
		this.id = id;
		this.ownerId = ownerId;
		this.userLeagueId = userLeagueId;
		this.seconds = seconds;
		this.userText.text = userName;
		this.messageText.text = text;
		this.leagueImage.sprite = Game.instance.getCfgLeague(this.userLeagueId).getSprite();
		this.isNew = isNew;
		// Listeners are cleared before adding one, so a reused row does not open an earlier
		// sender's profile.
		this.bProfile.onClick.RemoveAllListeners();
		this.bProfile.onClick.AddListener(delegate
		{
			ChatController.instance.onProfile(ownerId, userName);
		});
		// New messages show their time in dark orange until markAsOld turns it grey.
		this.timeText.color = ((!this.isNew) ? UIColor.GREY : UIColor.DARK_ORANGE);
		if (bySystem)
		{
			this.messageText.color = UIColor.ORANGE;
			this.messageText.fontStyle = FontStyle.Italic;
		}
		else
		{
			this.messageText.color = UIColor.WHITE;
			this.messageText.fontStyle = FontStyle.Normal;
		}
		this.updateTime();
	}

	public void init(int id, int ownerId, string text, long seconds, bool isNew)
	{
		this.id = id;
		this.ownerId = ownerId;
		this.seconds = seconds;
		this.userText.text = string.Empty;
		this.messageText.text = text;
		this.leagueImage.gameObject.SetActive(false);
		this.isNew = isNew;
		this.bProfile.onClick.RemoveAllListeners();
		this.timeText.color = ((!this.isNew) ? UIColor.GREY : UIColor.DARK_ORANGE);
		this.updateTime();
	}

	public int getId()
	{
		return this.id;
	}

	public void markAsOld()
	{
		this.isNew = false;
		this.timeText.color = UIColor.GREY;
	}

	public void updateTime()
	{
		this.timeText.text = NumberUtils.getAgoTime(this.seconds);
	}

	public bool hasOwner()
	{
		// An ownerId of zero counts as having no owner.
		return this.ownerId != 0;
	}
}
