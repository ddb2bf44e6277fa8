/*
 * Drives the initial load as a chain of server requests. The constructor sends LOAD_REGION, and
 * each parse method stores its part of the split reply, then sends the next request, ending with
 * LOAD_FINISH, which markAsLoaded handles. Replies carry server processing time at index 2, server
 * millis at index 3 and the payload from index 4. Every reply goes through addSyncData, which
 * keeps the server time from the reply with the smallest round trip. finishSync then turns that
 * into the server time at game start and a refresh difference. The nested classes parse one
 * '@'-separated record each.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using System;

public class LoadingData
{
	public GameResources resources;
	public GameResources marketStock;
	public MotherShip motherShip;
	public List<Building> buildings = new List<Building>();
	public List<Defense> defenses = new List<Defense>();
	public List<Debris> debris = new List<Debris>();
	public List<int> technologies = new List<int>();
	public List<int> ships = new List<int>();
	public List<Campaign> campaigns = new List<Campaign>();
	public string userName;
	public string allianceName;
	public int lastRefreshDif;
	public int xpLevel;
	public int xpPoints;
	public int medals;
	public int lastMedals;
	public int marketRestockLeft;
	public int attacksWon;
	public int defensesWon;
	public int tutorialStep;
	public int currentTrainZone;
	public int protectionLeft;
	public int protectionCoolDownLeft;
	public int protectionLastPackageId;
	public int socialStatus;
	public int dailyBonusType;
	public int dailyBonusLeague;
	public int dailyBonusLeft;
	public long totalStealMetal;
	public long totalStealDiamond;
	public long totalStealZion;
	public long marketTotalTrade;
	public int trainZonesCount;
	public int fleetReloadResult;
	public int dailyTargetLeft;
	public int allianceId;
	public int allianceRole;
	public int maintenanceLeft;
	public bool isFromAttack;
	public bool newReports;
	public float dailyTargetDamage;
	private bool loaded;

	//acção para sincronizar os milissegundos
	public long baseServerMillis; // valor dos milissegundos da acção com mais rápida resposta
	/// <summary>
	/// Static and set by setReceivedAction. It has to be stamped when each reply arrives, before
	/// its parse method runs, or addSyncData measures against the previous reply's arrival.
	/// </summary>
	private static long receivedActionMilis; // milisegundos quando a acção chegou
	private long sentActionMilis; // milisegundos quando a acção foi enviada
	private long loadRegionServerMillis; // income dos milissegundos da acção de carregar a região (loada cedo)
	private long baseTimeSinceStartup; // milissegundos que o jogo já estava aberto na altura da baseServerMillis
	private int loadRegionRefreshDif; // valor da refresh da acção de carrgar a região
	private int minRoundTripTime; // roudtrip time da acção com mais rápida resposta

	/// <summary>
	/// Clears the attack countdown and sets the sync minimum before the first request is sent.
	/// </summary>
	public LoadingData(bool isFromAttack)
    {
		this.isFromAttack = isFromAttack;
		UnderAttack.secondsLeft = 0;
		resetSyncData();
		send(ActionEnum.LOAD_REGION);
    }

	public void parseRegion(string[] elements)
    {
		// A three-field reply carries only an attack countdown at index 2. It sets UnderAttack and
		// returns without sending LOAD_BUILDINGS, so the chain stops here.
		if(elements.Length == 3)
        {
			UnderAttack.set(int.Parse(elements[2]));
			return;
        }

		int index = 4;

		addSyncData(elements);

		userName = elements[index++];
		allianceId = int.Parse(elements[index++]);
		allianceName = elements[index++];
		allianceRole = int.Parse(elements[index++]);
		loadRegionRefreshDif = int.Parse(elements[index++]);
		// The server time of this reply is kept apart from the sync base. finishSync uses the gap
		// between the two to move the region's refresh difference forward.
		loadRegionServerMillis = long.Parse(elements[3]);
		resources = loadResources(elements, ref index);
		xpLevel = int.Parse(elements[index++]);
		xpPoints = int.Parse(elements[index++]);
		medals = int.Parse(elements[index++]);
		lastMedals = int.Parse(elements[index++]);
		protectionLeft = int.Parse(elements[index++]);
		protectionCoolDownLeft = int.Parse(elements[index++]);
		protectionLastPackageId = int.Parse(elements[index++]);
		newReports = elements[index++] == "1";
		fleetReloadResult = int.Parse(elements[index++]);
		tutorialStep = int.Parse(elements[index++]);
		currentTrainZone = int.Parse(elements[index++]);
		trainZonesCount = int.Parse(elements[index++]);
		attacksWon = int.Parse(elements[index++]);
		defensesWon = int.Parse(elements[index++]);
		totalStealMetal = long.Parse(elements[index++]);
		totalStealDiamond = long.Parse(elements[index++]);
		totalStealZion = long.Parse(elements[index++]);
		marketTotalTrade = long.Parse(elements[index++]);
		marketStock = loadResources(elements, ref index);
		marketRestockLeft = int.Parse(elements[index++]);
		// Turns seconds left into a deadline on the realtimeSinceStartup clock, one second later.
		// For example, 600 left at 42.7 s since startup gives 600 + 42 + 1 = 643.
		dailyTargetLeft = int.Parse(elements[index++]) + (int) Time.realtimeSinceStartup + 1;
		dailyTargetDamage = float.Parse(elements[index++], CultureInfo.InvariantCulture);
		parseDailyBonus(elements[index++]);

		send(ActionEnum.LOAD_BUILDINGS);
    }

	private GameResources loadResources(string[] elements, ref int index)
    {
		int metal = int.Parse(elements[index++]);
		int diamond = int.Parse(elements[index++]);
		int zion = int.Parse(elements[index++]);
		int buildersFree = int.Parse(elements[index++]);
		return new GameResources(metal, diamond, zion, buildersFree);
    }

	private void parseDailyBonus(string element)
    {
		// A field with '@' gives type and league: "3@2" sets type 3 and league 2. Without '@' it
		// is a single number that goes to dailyBonusLeft, and type and league are left unchanged.
		int index = 0;
		string[] args = element.Split('@');

		if (args.Length > 1)
        {
			dailyBonusType = int.Parse(args[index++]);
			dailyBonusLeague = int.Parse(args[index++]);
		} else
        {
			dailyBonusLeft = int.Parse(args[index++]);
        }

	}

	public void parseBuildings(string[] elements)
    {
		addSyncData(elements);

		// Each element after the four header fields is one '@'-separated building record.
		for (int i = 4; i < elements.Length; i++)
        {
			buildings.Add(new Building(elements[i].Split('@')));
        }

		send(ActionEnum.LOAD_DEFENSES);
    }

	public void parseDefenses(string[] elements)
    {
		addSyncData(elements);

		for(int i = 4; i < elements.Length; i++)
        {
			defenses.Add(new Defense(elements[i].Split('@')));
        }

		send(ActionEnum.LOAD_DEBRIS);
    }

	public void parseDebris(string[] elements)
    {
		addSyncData(elements);

		for(int i = 4; i < elements.Length; i++)
        {
			Debris newDebris = new Debris(elements[i].Split('@'));
			debris.Add(newDebris);

			// A record written like "40+2" also yields debris 41 and 42, which are built only from
			// CfgDebrisBaseDao rows.
			for(int index = 1; index <= newDebris.needToProcess; index ++)
            {
				debris.Add(new Debris(newDebris.itemId + index));
			}
		}

		send(ActionEnum.LOAD_TECHNOLOGIES);
	}

	public void parseTechnologies(string[] elements)
    {
		addSyncData(elements);

		for (int i = 4; i < elements.Length; i++)
        {
			technologies.Add(int.Parse(elements[i]));
		}

		send(ActionEnum.LOAD_MOTHERSHIP);
	}

	public void parseMotherShip(string[] elements)
    {
		addSyncData(elements);
		motherShip = new MotherShip(elements);

		send(ActionEnum.LOAD_SHIPS);
	}

	public void parseShips(string[] elements)
    {
		addSyncData(elements);

		for(int i = 4; i < elements.Length; i++)
        {
			ships.Add(int.Parse(elements[i]));
		}

		send(ActionEnum.LOAD_CAMPAIGNS);
	}

	public void parseCampaigns(string[] elements)
    {
		addSyncData(elements);

		for(int i = 4; i < elements.Length; i++)
        {
			campaigns.Add(new Campaign(elements[i].Split('@')));
        }

		send(ActionEnum.LOAD_FINISH);
	}

	public bool markAsLoaded(string[] elements)
    {
		// The LOAD_FINISH reply also takes part in timing sync before finishSync converts the
		// base.
		finishSync(elements);
		int index = 4;
		maintenanceLeft = int.Parse(elements[index++]);

		if(elements.Length > index)
        {
			socialStatus = int.Parse(elements[index]);
		}

		// A maintenanceLeft from 0 to 30 returns false and leaves loaded unset. Values of -1, or
		// 31 and above, complete the load. socialStatus is optional and keeps its previous value
		// when absent.
		if(maintenanceLeft != -1 && maintenanceLeft <= 30)
        {
			return false;
        }

		loaded = true;
		return true;
    }

	public bool isLoaded()
    {
		return loaded;
    }

	private void send(ActionEnum actionEnum)
    {
		sentActionMilis = getMilis();
		Server.send(actionEnum);
    }

	public static void setReceivedAction()
    {
		receivedActionMilis = getMilis();
    }

	private void resetSyncData()
    {
		// One hour in milliseconds, so any measured round trip below it replaces this. Without the
		// reset the field would start at 0, and no reply could become the sync base.
		minRoundTripTime = 3600000;
    }

	private void addSyncData(string[] elements)
    {
		long serverProcessingTime = long.Parse(elements[2]);
		// Example: sent at 1000 ms, received at 1300 ms, with 50 ms of server processing, gives
		// 250 ms. The reply with the smallest such value supplies baseServerMillis and the local
		// time it was taken.
		int roundTripTime = (int) (receivedActionMilis - sentActionMilis - serverProcessingTime);

		if(roundTripTime < minRoundTripTime)
        {
			minRoundTripTime = roundTripTime;
			baseServerMillis = long.Parse(elements[3]);
			baseTimeSinceStartup = getMilis(); //millis do jogo neste momento
		}
    }

	private void finishSync(string[] elements)
    {
		addSyncData(elements);

		// Example: a region refresh of 100, and base server millis 500000 against region millis
		// 498000, adds 2 to give 102. A base local time of 12300 ms then subtracts ceil(12.3) =
		// 13, leaving 89. baseServerMillis becomes 487700, the server time at local time zero.
		lastRefreshDif = loadRegionRefreshDif + (int) ((baseServerMillis - loadRegionServerMillis) / 1000d);  //nova refresh diference
		lastRefreshDif = lastRefreshDif - ((int) Math.Ceiling(baseTimeSinceStartup / 1000d));  //retirar os segundos que o jogo já tava a correr

		baseServerMillis = baseServerMillis - baseTimeSinceStartup; //hora do server quando o jogo começou
	}

	private static long getMilis()
    {
		// Real time since startup, unaffected by Time.timeScale, so all sync values share one
		// clock.
		return (long)(Time.realtimeSinceStartup * 1000);
    }

	public class BuildingWorking
	{
		public int cfgId;
		public int level;
		public int left;

		/// <summary>
		/// Reads from the shared index so several entries can follow each other in one record. Only
		/// the first entry carries a time left; later entries are two fields.
		/// </summary>
		public BuildingWorking(string[] elements, ref int index, bool first)
        {
			cfgId = int.Parse(elements[index++]); // id da construção
			level = int.Parse(elements[index++]); // nivel a que vai ficar
			if(first){
				left = int.Parse(elements[index++]); //upgradeLeft
			}
		}
	}

	public class Building
	{
		public int cfgId;
		public int level;
		public int upgradeLeft;
		public Vector2 tilePos;
		public double production;
		public List<BuildingWorking> workingList;

		public Building(string[] elements)
		{
			int index = 0;
			cfgId = int.Parse(elements[index++]);
			level = int.Parse(elements[index++]);
			tilePos = new Vector2(float.Parse(elements[index++], CultureInfo.InvariantCulture), float.Parse(elements[index++], CultureInfo.InvariantCulture));

			if(index < elements.Length)
			{
				production = double.Parse(elements[index++], CultureInfo.InvariantCulture);
			}

			if(index < elements.Length)
			{
				upgradeLeft = int.Parse(elements[index++]);
			}

			bool first = true;
			
			// workingList stays null when no entries follow, and isWorking and getWork test for
			// that null rather than for an empty list.
			while(elements.Length > index)
            {
				if(first){
					workingList = new List<BuildingWorking>();
				}

				workingList.Add(new BuildingWorking(elements, ref index, first));
				first = false;
			}
		}

		public bool isWorking()
        {
			return !(workingList == null);
        }

		public BuildingWorking getWork(){
			if(isWorking())
            {
				return workingList[0];
			}

			return null;
		}
	}

	public class Defense
	{
		public int cfgId;
		public int level;
		public int shieldLevel;
		public int upgradeLeft;
		public Vector2 tilePos;

		/// <summary>
		/// Layout is cfgId, level, shieldLevel, x, y, then an optional upgradeLeft.
		/// </summary>
		public Defense(string[] elements)
		{
			int index = 0;
			cfgId = int.Parse(elements[index++]);
			level = int.Parse(elements[index++]);
			shieldLevel = int.Parse(elements[index++]);
			tilePos = new Vector2(float.Parse(elements[index++], CultureInfo.InvariantCulture), float.Parse(elements[index++], CultureInfo.InvariantCulture));

			if(index < elements.Length)
            {
				upgradeLeft = int.Parse(elements[index++]);
            }
		}
	}

	public class Debris
	{
		public int itemId;
		public int cfgId;
		public int level;
		public int rubits;
		public int upgradeLeft;
		public Vector2 tilePos;
		public bool buildingSide;
		public int needToProcess;

		public Debris(string[] elements)
		{
			int index = 0;

			// An id written as "id+n" announces n following debris. IndexOf > 0 requires the '+'
			// to come after at least one character.
			if(elements[index].IndexOf("+") > 0)
            {
				string[] itemNeed = elements[index++].Split('+');
				itemId = int.Parse(itemNeed[0]);
				needToProcess = int.Parse(itemNeed[1]);
            }
            else
            {
				itemId = int.Parse(elements[index++]);
            }
			
			// For base debris only the id and an optional upgradeLeft come from the server. The
			// rest comes from the CfgDebrisBaseDao row, read from the same index, so a time left
			// in that row overrides the server's value.
			if(isBaseDebris())
            {
				if(index < elements.Length)
                {
					upgradeLeft = int.Parse(elements[index]);
				}

				elements = CfgDebrisBaseDao.get(itemId);
			}

			setData(elements, index);
		}

		public Debris(int itemId)
        {
			this.itemId = itemId;
			// Index 1 skips the row's first field, as in the base-debris branch of the other
			// constructor.
			setData(CfgDebrisBaseDao.get(this.itemId), 1);
        }

		private void setData(string[] elements, int index)
        {
			cfgId = int.Parse(elements[index++]);
			level = int.Parse(elements[index++]);
			tilePos = new Vector2(float.Parse(elements[index++], CultureInfo.InvariantCulture), float.Parse(elements[index++], CultureInfo.InvariantCulture));
			buildingSide = elements[index++] == "1";
			rubits = int.Parse(elements[index++]);

			if(index < elements.Length)
			{
				upgradeLeft = int.Parse(elements[index++]);
			}
		}

		public bool isBaseDebris()
        {
			return itemId <= 285;
        }
	}

	public class MotherShip
	{
		public string name;
		public int boughtSecondsDif;
		public int experienceLevel;
		public int experiencePoints;
		public int trainingCount;
		public List<int> components = new List<int>();
		public List<int> abilities = new List<int>();

		public MotherShip(string[] elements)
        {
			// Receives the whole reply, so it skips the four header fields itself. Components and
			// abilities are '@'-separated id lists.
			int index = 4;

			name = elements[index++];
			experienceLevel = int.Parse(elements[index++]);
			experiencePoints = int.Parse(elements[index++]);
			trainingCount = int.Parse(elements[index++]);

			string[] componentsArray = elements[index++].Split('@');

			for(int i = 0; i < componentsArray.Length; i++)
            {
				components.Add(int.Parse(componentsArray[i]));
            }

			string[] abilitiesArray = elements[index++].Split('@');

			for(int i = 0; i < abilitiesArray.Length; i++)
            {
				abilities.Add(int.Parse(abilitiesArray[i]));
            }

			boughtSecondsDif = int.Parse(elements[index++]);
		}
	}

	public class Campaign
    {
		public int cfgId;
		public int currentStep;
		public bool finished;

		public Campaign(string[] elements)
        {
			int index = 0;
			cfgId = int.Parse(elements[index++]);
			currentStep = int.Parse(elements[index++]);
			// Any third field above zero counts as finished.
			finished = int.Parse(elements[index++]) > 0;
        }
    }
}
