/*
 * Reads column 0 of each cfg_experience_level row as an integer and returns the values in file
 * order; a non-numeric value makes int.Parse throw.
 */
using System.Collections.Generic;

static class CfgExperienceLevelDao {

    public static List<int> get() {

        List<int> cfgExperienceLevels = new List<int>();

        string[] rows = CSVUtils.getRows("cfg_experience_level");

        foreach(string row in rows) {

            string[] cols = CSVUtils.getCols(row);

            cfgExperienceLevels.Add(int.Parse(cols[0]));
        }
        return cfgExperienceLevels;
    }
}
