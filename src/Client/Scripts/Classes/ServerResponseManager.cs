/*
 * Queues server response records, each an array of strings, and later hands each one to the game
 * controller or singleton that matches its action id. add appends to a shared list under a lock.
 * run copies and clears that list while holding the same lock, then handles the copy outside it,
 * so add can keep queuing while handlers run. parseAction reads the action id from element 1.
 * Several actions treat element 2 as a result flag and restart the game when it fails. An
 * ArgumentNullException thrown while handling is logged and rethrown.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ServerResponseManager
{
	/// <summary>
	/// Pending records shared between add and run; every access goes through a lock on this list
	/// object.
	/// </summary>
	private List<string[]> list = new List<string[]>();

	public void add(string[] elements)
	{
		lock (list)
		{
			list.Add(elements);
		}
	}

	public void run()
	{
		try
		{
			// This local snapshot shadows the field, so the shared queue is reached only as
			// this.list inside the lock.
			List<string[]> list;

			lock (this.list)
			{
				if (this.list.Count == 0)
					return;

				// Copying and clearing under one lock means a record added while the snapshot is
				// handled waits for the next run call, and no record is handled twice.
				list = new List<string[]>(this.list);
				this.list.Clear();
			}

			// Records are handled in the order add received them; an exception other than
			// ArgumentNullException leaves run, and the rest of the snapshot is not handled
			// because the queue was already cleared.
			foreach (string[] elements in list)
			{
				try
				{
					parseAction(elements);
				}
				catch (System.ArgumentNullException ex)
				{
					// The inner handler logs the record and rethrows, so the outer catch logs the
					// same failure again with the exception details.
					Debug.LogWarning("ServerResponseManager :: run :: ArgumentNullException - elements is null? elements: " + elements);
					throw ex;
				}
			}
		}
		catch (System.ArgumentNullException ex)
		{
			Debug.LogWarning("ServerResponseManager :: run :: ArgumentNullException - m: " + ex.Message + " - p: " + ex.ParamName +
				" - s: " + ex.Source + " - t: " + ex.TargetSite + " - list: " + list);
			throw ex;
		}
	}

	private void parseAction(string[] elements)
	{
		// Element 1 must be a decimal integer, or int.Parse throws FormatException; element 0 is
		// not read here.
		int actionId = int.Parse(elements[1]);

		switch ((ActionEnum)actionId)
		{
			// The four attack variants share one rule: a flag of "1" in element 2 passes the whole
			// record and the action to combatData.setDefender, and any other flag restarts the
			// game.
			case ActionEnum.ATTACK:
			case ActionEnum.ALLIANCE_ATTACK:
			case ActionEnum.REVENGE_TARGET:
			case ActionEnum.REVENGE_TARGET_REGION:
				if (elements[2] != "1") {
					Game.restart (1);
				} else {
					if (Game.instance.combatData != null) {
						Game.instance.combatData.setDefender (elements, (ActionEnum)actionId);
					}
				}
				break;
			case ActionEnum.REVENGE_TARGET_ONLINE:
				// Unlike the attack cases, a failed flag restarts only when no combat data exists;
				// otherwise it just sets revengeTargetOnline.
				if (elements [2] != "1") {
					if (Game.instance.combatData != null) {
						Game.instance.combatData.revengeTargetOnline = true;
					} else {
						Game.restart (1);
					}
				} else {
					if (Game.instance.combatData != null) {
						Game.instance.combatData.setDefender(elements, (ActionEnum)actionId);
					}
				}
				break;
			case ActionEnum.CHECK_REVENGE:
				ReportController rController = Game.getController<ReportController>();
				if(rController != null) {
					rController.parseRevengeCheckResponse(elements);
				}
				break;
			case ActionEnum.CHAT_ACK:
				if(ChatController.instance != null)
					ChatController.instance.addChatMessage(elements);
				break;
			case ActionEnum.ATTACK_START:
				Game.instance.setLoadingStatus(false);
				Game.instance.onPause = false;
				break;
			case ActionEnum.RANKING_MESSAGE:
				if(ChatController.instance != null)
					ChatController.instance.addMessage(elements);
				break;
			case ActionEnum.DAILY_BONUS:
				// When Region.instance is null the record is dropped; when the parser returns
				// false, an "Out of sync" exception leaves run.
				if(Region.instance != null)
					if(!Region.instance.parseDailyBonus(elements))
						throw new Exception("Out of sync: " + (ActionEnum)actionId);
				break;
			case ActionEnum.DAILY_COLLECT:
				if(Region.instance != null)
					if(!Region.instance.parseDailyCollectResponse(elements))
						throw new Exception("Out of sync: " + (ActionEnum)actionId);
				break;
			case ActionEnum.RESULT:
				StatisticsController sController = Game.getController<StatisticsController>();
				if(sController != null) {
					sController.loadUserStatistics(elements);
				}
				break;
			case ActionEnum.ALLIANCE_STATS:
				StatisticsController als = Game.getController<StatisticsController>();
				if(als != null) {
					als.loadAllianceStatistics(elements);
				}
				break;
			case ActionEnum.ALLIANCE_JOIN_STATS:
				StatisticsController ajs = Game.getController<StatisticsController>();
				if(ajs != null) {
					ajs.loadJoinAllianceStatistics(elements);
				}
				break;
			case ActionEnum.USER_DATA:
				ProfileController pController = Game.getController<ProfileController>();
				if(pController != null) {
					pController.loadUser(elements);
				}
				break;
			case ActionEnum.UPDATE_FLEET:
				FleetController fController = Game.getController<FleetController>();
				if(fController != null) {
						
				}
				break;
			case ActionEnum.TRAIN_ZONE:
				TrainZoneController tController = Game.getController<TrainZoneController>();
				if(tController != null) {
					tController.load (elements);
				}
				break;
			case ActionEnum.ATTACK_REPORT:
				ReportController aController = Game.getController<ReportController>();
				if(aController != null) {
					aController.loadAttacks(elements);
				}
				break;
			case ActionEnum.DEFENSE_REPORT:
				ReportController dController = Game.getController<ReportController>();
				if(dController != null) {
					dController.loadDefenses(elements);
				}
				break;
			// A VISIT record restarts the game whatever its contents.
			case ActionEnum.VISIT:
				Game.restart(1);
				break;
			case ActionEnum.CHAT_LOAD:
				if(ChatController.instance != null)
					ChatController.instance.loadAck(elements);
				break;
			case ActionEnum.USER_ALLIANCE:
				AllianceController aController2 = Game.getController<AllianceController>();
				if(aController2 != null) {
					aController2.loadAlliance(elements);
				}
				break;
			case ActionEnum.ALLIANCE_JOIN:
				AllianceController aController3 = Game.getController<AllianceController>();
				if(aController3 != null) {
					aController3.joinResponse(elements);
				}
				break;
			case ActionEnum.ALLIANCE_LEFT:
				{
					// With a Region, the record is passed on; without one, elements 2 to 4 are
					// written into the loading data in order as id (int), name and role (int); if
					// both are null the record is ignored.
					if (Region.instance != null)
					{
						Region.instance.setAlliance(elements);
					}
					else if (Server.instance.loadingData != null)
					{
						int i = 2;
						Server.instance.loadingData.allianceId = int.Parse(elements[i++]);
						Server.instance.loadingData.allianceName = elements[i++];
						Server.instance.loadingData.allianceRole = int.Parse(elements[i++]);
					}
					break;
				}
			case ActionEnum.IAP_MSG:
				if(Region.instance != null) {
					// Only handled while a Region exists; element 2 is parsed as an int code and
					// element 3 is passed as is.
					Game.instance.getIAPManager().parseServerResponse(int.Parse(elements[2]), elements[3]);
				}
				break;
			case ActionEnum.SETTINGS:
				SettingsController sController2 = Game.getController<SettingsController>();
				if(sController2 != null) {
					sController2.load(elements);
				}
				break;
			case ActionEnum.SOCIAL_CONNECT:
				// The pending store data is cleared on both outcomes; a failure also resets
				// socialStatus to 0.
				SocialManager.pendingStoreData = null;
				if (elements[2] == "1") {
					NotificationManager.add (Language.get ("social.connect.success"));
				} else {
					Game.instance.socialStatus = 0;
					NotificationManager.addError (Language.get ("social.connect.error"));
				}
				break;
			case ActionEnum.ALLIANCE_FLAG:
				// Here only "0" restarts the game, so any other flag value counts as success.
				if(elements[2] == "0") {
					Game.restart(1);
				} else {
					AllianceSettingsController sController3 = Game.getController<AllianceSettingsController>();
					if(sController3 != null) {
						sController3.setAlliance(elements);
					}
				}
				break;
			// PONG needs no action; ids with no case are ignored by the switch.
			case ActionEnum.PONG:
				break;
		}
	}
}
