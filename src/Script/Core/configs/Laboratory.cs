/// <summary>
/// Wraps the laboratory building fetched from Region at construction, and reports and starts
/// technology research. getStatus classifies the next level of a technology from its requirements,
/// the building's state and whether the price can be afforded. startUpgrade relies on that status:
/// it either reports why research can't start or notifies the server and queues a
/// WorkingLaboratory. The remaining getters read the building's current work, which getWorking
/// casts to WorkingLaboratory.
/// </summary>
public class Laboratory
{
	private Building laboratory;

	public Laboratory()
    {
		laboratory = Region.instance.getBuilding(Game.ID_LABORATORY);
    }

	public TECH_STATUS getStatus(CfgTechnology cfg)
    {
		// Index is the next level to research, so a technology at level 2 is judged on the price
		// and requirements of level 3.
		int index = getLevel(cfg.getId()) + 1;

		if(cfg.getMaxLevel() < index || !cfg.isFulfilled(index)){
			return TECH_STATUS.DISABLED;
        }

		// While the laboratory is being upgraded, anything not DISABLED falls through to REGULAR.
		// While it researches, only the technology in progress is UPGRADING and every other one
		// stays REGULAR.
		if(!isUpgrading())
        {
			if(isWorking()){

				if(laboratory.working.getCfgId() == cfg.getId())
                {
					return TECH_STATUS.UPGRADING;
				}
			}
            else if(Region.instance.canBuy(cfg.getPrice(index), false))
            {
				return TECH_STATUS.AVAILABLE;
			}
		}

		return TECH_STATUS.REGULAR;
	}

	public Building getBuilding()
    {
		return laboratory;
    }

	public int getLevel(int cfgId)
    {
		return Region.instance.getTechnologyLevel(cfgId);
    }

	public int getTechUpgrading()
    {
		return laboratory.working.getCfgId();
    }

	public WorkingLaboratory getWorking()
    {
		return (WorkingLaboratory) laboratory.working;
    }

	public bool isWorking()
    {
		return laboratory.isWorking();
    }

	public bool isUpgrading()
    {
		return laboratory.isUpgrading();
    }

	public float getUpgradePerc()
    {
		return laboratory.working.getUpgradePerc();
    }

	public Response startUpgrade(int cfgId)
    {
		Response response = new Response(laboratory);
		CfgTechnology cfg = Game.instance.getCfgTechnology(cfgId);
		int level = getLevel(cfgId) + 1;
		GameResources price = cfg.getPrice(level);
		TECH_STATUS status = getStatus(cfg);

		// REGULAR fills the response with why research can't start: the building's work flags and,
		// if unaffordable, the price. DISABLED and UPGRADING return the response with only what
		// its constructor set.
		if(status == TECH_STATUS.REGULAR)
        {
			response.isWorking = isWorking();
			response.isUpgrading = isUpgrading();

			if(!Region.instance.canBuy(price, false))
            {
				response.price = price;
			}
		}
        else if (status == TECH_STATUS.AVAILABLE && Region.instance.canBuy(price, true))
        {
			Server.send(ActionEnum.TECHNOLOGY_UPGRADE, cfgId);
			// The queued work targets the same next level that getStatus checked.
			laboratory.addWork(new WorkingLaboratory(cfgId, getLevel(cfgId) + 1));
			response.result = true;
		}

		return response;
    }

	public int getUpgradeLeft()
    {
		return laboratory.working.upgradeLeft;
	}

	public int getFinishPrice()
	{
		return laboratory.working.getFinishPrice();
	}

	public enum TECH_STATUS
	{
		HIDDEN,
		DISABLED,
		REGULAR,
		AVAILABLE,
		UPGRADING
	}
}
