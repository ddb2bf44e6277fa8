/*
 * Builds the campaign list from the cfg_campaign CSV. A root row starts a new campaign with a
 * sequential id from 1, and every row, root or not, adds one step to the latest campaign.
 */
using System.Collections.Generic;
using UnityEngine;

static class CfgCampaignDao {

    public static List<CfgCampaign> get() {

        List<CfgCampaign> cfgCampaigns = new List<CfgCampaign>();

        CfgCampaign actualCampaign = null;
        int id = 1;

        string[] rows = CSVUtils.getRows("cfg_campaign");

        foreach(string row in rows) {

            string[] cols = CSVUtils.getCols(row);

            int index = 0;

            if(CSVUtils.isRoot(cols)) {

				// Root rows hold the name in column 0 and the type in column 3. A non-empty column
				// 4 holds an id whose meaning depends on the type.
				index = 3;
                actualCampaign = new CfgCampaign(id++,
                    cols[0],
					(CampaignTypeEnum)int.Parse(cols[index++]));
				if(cols[index] != string.Empty) {
					if(actualCampaign.getType() == CampaignTypeEnum.DEFENSE) {
						actualCampaign.setDefenseCfgId(int.Parse(cols[index++]));
					} else if(actualCampaign.getType() == CampaignTypeEnum.BUILDING) {
						actualCampaign.setBuildingCfgId(int.Parse(cols[index++]));
					} else {
						actualCampaign.setReferenceId(int.Parse(cols[index++]));
					}
				}
                cfgCampaigns.Add(actualCampaign);
            }

            // Columns 1 and 2 of every row give the step's two values. The first row must be a
            // root, since steps attach to actualCampaign.
            index = 1;

            CfgCampaignStep cfgCampaignStep = new CfgCampaignStep(
                int.Parse(cols[index++]),
                int.Parse(cols[index++])
            );

            actualCampaign.addStep(cfgCampaignStep);
        }
        return cfgCampaigns;
    }
}
