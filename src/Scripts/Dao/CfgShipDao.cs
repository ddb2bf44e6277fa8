/*
 * Reads cfg_ship, where a root row opens a new CfgShip from columns 8 to 19. Every row, the root
 * included, then adds one CfgUnitLevelInfo from columns 1 to 7, reusing the root's construction
 * seconds; the first row must be a root row, since cfg starts null.
 */
using System.Collections.Generic;
using System.Globalization;

static class CfgShipDao
{
    public static List<CfgShip> get(List<CfgTechnology> techs)
    {
        List<CfgShip> list = new List<CfgShip>();
        CfgShip cfg = null;
        int id = 1;
        int constructionSeconds = 0;

        string[] rows = CSVUtils.getRows("cfg_ship");
        foreach (string row in rows)
        {
            string[] cols = CSVUtils.getCols(row);
            int index = 0;

            if (CSVUtils.isRoot(cols))
            {
                index = 8;
                constructionSeconds = int.Parse(cols[index++]);
                // The technology column is 1-based: a value of 3 selects techs[2]. That entry has
                // id 3 if techs is the list from CfgTechnologyDao, which numbers entries from 1 in
                // row order.
                cfg = new CfgShip(id++, cols[0], constructionSeconds, int.Parse(cols[index++]), int.Parse(cols[index++]), techs[int.Parse(cols[index++]) - 1], float.Parse(cols[index++], CultureInfo.InvariantCulture), float.Parse(cols[index++], CultureInfo.InvariantCulture), (ShotEnum)int.Parse(cols[index++]), int.Parse(cols[index++]), float.Parse(cols[index++], CultureInfo.InvariantCulture), float.Parse(cols[index++], CultureInfo.InvariantCulture), int.Parse(cols[index++]), new CfgLevelRequirements(0, int.Parse(cols[index++])));
                list.Add(cfg);
            }

            index = 1;

            cfg.addUnitLevelInfo(new CfgUnitLevelInfo(constructionSeconds, new GameResources(int.Parse(cols[index++]), int.Parse(cols[index++]), int.Parse(cols[index++]), int.Parse(cols[index++])), int.Parse(cols[index++]), int.Parse(cols[index++]), cols[index++]));
        }

        return list;
    }
}
