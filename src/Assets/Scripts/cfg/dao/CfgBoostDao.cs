/*
 * Builds the boost list from the "cfg_boost" rows. A root row opens a new boost with the next id,
 * counting from 1. Every row, the root included, then appends one power value from its second
 * column to the most recently opened boost.
 */
using System.Collections.Generic;
using System.Globalization;

static class CfgBoostDao {

    public static List<CfgBoost> get(List<CfgTechnology> techs) {

        List<CfgBoost> cfgBoosts = new List<CfgBoost>();

        CfgBoost actualBoost = null;
        int id = 1;
        string[] rows = CSVUtils.getRows("cfg_boost");

        foreach(string row in rows) {

            string[] cols = CSVUtils.getCols(row);

            if(CSVUtils.isRoot(cols)) {

                int index = 2;
                // Columns 2 to 7 hold the root fields. The technology column is 1-based, so a
                // value of 1 picks techs[0].
                actualBoost = new CfgBoost(id++,
                    cols[0],
                    int.Parse(cols[index++]),
                    int.Parse(cols[index++]),
                    int.Parse(cols[index++]),
                    techs[int.Parse(cols[index++]) - 1],
                    (BoostBonusEnum)int.Parse(cols[index++]),
                    int.Parse(cols[index++]));

                cfgBoosts.Add(actualBoost);
            }
            actualBoost.addPower(float.Parse(cols[1], CultureInfo.InvariantCulture));
        }
        return cfgBoosts;
    }

}
