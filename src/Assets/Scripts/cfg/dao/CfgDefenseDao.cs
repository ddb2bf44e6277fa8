/*
 * Builds defense configs from the "cfg_defense" rows. A root row opens a new defense with the next
 * id and reads its unit fields from columns 11 through 25, plus optional multi-base requirements
 * from column 26. Every row, the root included, adds one unit level from columns 1 to 10 to the
 * latest defense: cost from columns 2 to 5, requirement from 6 and 7, then two ints and a float.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

static class CfgDefenseDao {

    public static List<CfgDefense> get() {

        List<CfgDefense> cfgDefense = new List<CfgDefense>();

        CfgDefense actualDefense = null;
        List<CfgLevelRequirements> requirements = null;
        int id = 1;
        string[] rows = CSVUtils.getRows("cfg_defense");

        foreach(string row in rows) {

            int index = 0;
            string[] cols = CSVUtils.getCols(row);

            if(CSVUtils.isRoot(cols)) {

                index = 11;
                // Column 7 is the second requirement value of the root row's own level, reused
                // here as the base level requirement.
                int baseLevelRequired = int.Parse(cols[index - 4]);
                requirements = getMultiBaseRequirements(cols, baseLevelRequired);

                // The size passed next is this factor rounded up on each axis. For example, a
                // factor of (1.5, 2) gives (2, 2).
                Vector2 factor = new Vector2(float.Parse(cols[index++], CultureInfo.InvariantCulture), float.Parse(cols[index ++], CultureInfo.InvariantCulture));

                // Both position vectors are built from two columns each, with z set to 0.
                actualDefense = new CfgDefense(id++,
                    cols[0],
                    new Vector2(Mathf.Ceil(factor.x), Mathf.Ceil(factor.y)),
                    factor,
                    new Vector3(float.Parse(cols[index++], CultureInfo.InvariantCulture), float.Parse(cols[index++], CultureInfo.InvariantCulture), 0),
                    new Vector3(float.Parse(cols[index++], CultureInfo.InvariantCulture), float.Parse(cols[index++], CultureInfo.InvariantCulture), 0),
                    (DefenseAnimEnum)int.Parse(cols[index++]),
                    cols[index++] == "1",
                    float.Parse(cols[index++], CultureInfo.InvariantCulture),
                    float.Parse(cols[index++], CultureInfo.InvariantCulture),
                    (ShotEnum)int.Parse(cols[index++]),
                    int.Parse(cols[index++]),
                    float.Parse(cols[index++], CultureInfo.InvariantCulture),
                    float.Parse(cols[index++], CultureInfo.InvariantCulture),
                    int.Parse(cols[index++]),
                    requirements
                );
                cfgDefense.Add(actualDefense);
            }

            index = 1;
            // Defense levels always get an empty trailing text field.
            actualDefense.addLevelInfo(new CfgUnitLevelInfo(
                int.Parse(cols[index++]),
                new GameResources(int.Parse(cols[index++]), int.Parse(cols[index++]), int.Parse(cols[index++]), int.Parse(cols[index++])),
                new CfgLevelRequirements(int.Parse(cols[index++]), int.Parse(cols[index++])),
                int.Parse(cols[index++]),
                int.Parse(cols[index++]),
                float.Parse(cols[index++], CultureInfo.InvariantCulture),
                string.Empty));
        }
        return cfgDefense;
    }

    /// <summary>
    /// Same shape as the building version, but starting at column 26. It returns null when that
    /// column is empty. Otherwise it returns the base requirement followed by one entry per filled
    /// column up to 30, stopping at the first empty one. Example: column 26 holds 4 and column 27
    /// is empty, giving base, then 4.
    /// </summary>
    private static List<CfgLevelRequirements> getMultiBaseRequirements(string[] cols, int baseLevelRequired) {
        int index = 26; // first after BASE_LEVEL_REQUIREMENTS

        if(cols[index] == string.Empty) {
            return null;
        }

        List<CfgLevelRequirements> requirementsResult = new List<CfgLevelRequirements>();
        requirementsResult.Add(new CfgLevelRequirements(0, baseLevelRequired));
        requirementsResult.Add(new CfgLevelRequirements(0, int.Parse(cols[index++])));

        if(cols[index] == string.Empty) {
            return requirementsResult;
        }
        requirementsResult.Add(new CfgLevelRequirements(0, int.Parse(cols[index++])));
        if(cols[index] == string.Empty) {
            return requirementsResult;
        }
        requirementsResult.Add(new CfgLevelRequirements(0, int.Parse(cols[index++])));
        if(cols[index] == string.Empty) {
            return requirementsResult;
        }
        requirementsResult.Add(new CfgLevelRequirements(0, int.Parse(cols[index++])));
        if(cols[index] == string.Empty) {
            return requirementsResult;
        }
        requirementsResult.Add(new CfgLevelRequirements(0, int.Parse(cols[index++])));

        return requirementsResult;
    }
}
