/*
 * Reads each cfg_league row into a CfgLeague whose id is its 1-based row position. The columns
 * are, in order: a string, two ints, four ints for GameResources, and two floats parsed with the
 * invariant culture, so the decimal separator is always a dot.
 */
using System.Collections.Generic;
using System.Globalization;

static class CfgLeagueDao
{
    public static List<CfgLeague> get()
    {
        List<CfgLeague> arr = new List<CfgLeague>();

        int id = 1;
        string[] rows = CSVUtils.getRows("cfg_league");
        foreach (string row in rows)
        {
            string[] cols = CSVUtils.getCols(row);
            int index = 0;
            arr.Add(new CfgLeague(id++, cols[index++], int.Parse(cols[index++]), int.Parse(cols[index++]), new GameResources(int.Parse(cols[index++]), int.Parse(cols[index++]), int.Parse(cols[index++]), int.Parse(cols[index++])), float.Parse(cols[index++], CultureInfo.InvariantCulture), float.Parse(cols[index++], CultureInfo.InvariantCulture)));
        }

        return arr;
    }
}
