/*
 * Reads cfg_ms_component, where a root row starts a new CfgMotherShipComponent named by column 0,
 * with a Vector2 taken from columns 9 and 10. Every row, the root included, then adds one
 * CfgLevelInfo built from columns 1 to 8.
 */
using System.Collections.Generic;
using UnityEngine;

public class CfgMotherShipComponentDao
{
    public CfgMotherShipComponentDao()
    {
    }

    public static List<CfgMotherShipComponent> get()
    {
        List<CfgMotherShipComponent> arr = new List<CfgMotherShipComponent>();
        // Holds the component that the following rows attach to; it starts null, so the first row
        // must be a root row.
        CfgMotherShipComponent p = null;

        int id = 1;
        string[] rows = CSVUtils.getRows("cfg_ms_component");
        foreach (string row in rows)
        {
            string[] cols = CSVUtils.getCols(row);
            int index = 0;
            if (CSVUtils.isRoot(cols))
            {
                index = 9;
                p = new CfgMotherShipComponent(id++, cols[0], new Vector2(int.Parse(cols[index++]), int.Parse(cols[index++])));
                arr.Add(p);
            }
            index = 1;
            p.addLevelInfo(new CfgLevelInfo(int.Parse(cols[index++]), new GameResources(int.Parse(cols[index++]), int.Parse(cols[index++]), int.Parse(cols[index++]), int.Parse(cols[index++])), new CfgLevelRequirements(int.Parse(cols[index++]), int.Parse(cols[index++])), 0, int.Parse(cols[index++])));
        }

        return arr;
    }
}
