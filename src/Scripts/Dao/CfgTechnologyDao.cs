/*
 * Reads cfg_technology, where a root row opens a new CfgTechnology named by column 0 and numbered
 * from 1. Each row, the root included, adds one CfgLevelInfo from columns 1 to 7, with the last
 * two arguments fixed at 0.
 */
using System.Collections.Generic;

static class CfgTechnologyDao
{
    public static List<CfgTechnology> get()
    {
        List<CfgTechnology> arrayList = new List<CfgTechnology>();
        // Starts null, so the first row must be a root row.
        CfgTechnology t = null;

        int id = 1;
        string[] rows = CSVUtils.getRows("cfg_technology");
        foreach (string row in rows)
        {
            string[] cols = CSVUtils.getCols(row);
            int index = 0;
            if (CSVUtils.isRoot(cols))
            {
                t = new CfgTechnology(id++, cols[0]);
                arrayList.Add(t);
            }
            index = 1;
            t.addLevelInfo(new CfgLevelInfo(int.Parse(cols[index++]), new GameResources(int.Parse(cols[index++]), int.Parse(cols[index++]), int.Parse(cols[index++]), int.Parse(cols[index++])), new CfgLevelRequirements(int.Parse(cols[index++]), int.Parse(cols[index++])), 0, 0));
        }

        return arrayList;
    }
}
