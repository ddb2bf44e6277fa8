/*
 * Reads cfg_shield, where a root row opens a new CfgShield and each row, the root included, adds
 * one level built from columns 1 to 6 plus a colour.
 */
using System.Collections.Generic;
using UnityEngine;

static class CfgShieldDao
{

    public static List<CfgShield> get()
    {
        List<CfgShield> list = new List<CfgShield>();
        CfgShield cfg = null;
        Color color = new Color();
        int id = 1;

        string[] rows = CSVUtils.getRows("cfg_shield");
        foreach (string row in rows)
        {
            string[] cols = CSVUtils.getCols(row);
            int index = 0;

            if (CSVUtils.isRoot(cols))
            {
                // Reset at each root row so a shield never takes on the colour of the previous
                // shield.
                color = new Color();
                cfg = new CfgShield(id++, cols[0]);
                list.Add(cfg);
            }

            index = 1;

            // Column 7 holds a hex colour without the leading '#'; when it is empty, the colour
            // from an earlier row of the same shield is reused.
            if (cols[7] != string.Empty)
            {
                ColorUtility.TryParseHtmlString("#"+cols[7], out color);
            }
            cfg.addLevelInfo(new CfgShieldLevelInfo(new GameResources(int.Parse(cols[index++]), int.Parse(cols[index++]), int.Parse(cols[index++]), int.Parse(cols[index++])), new CfgLevelRequirements(0, int.Parse(cols[index++])), int.Parse(cols[index++]), color));
        }
        return list;
    }

}
