/*
 * Builds building configs from the "cfg_building" rows. A root row starts a new building with the
 * next id and reads its layout fields from column 10 on. Every row, the root included, adds one
 * level from columns 1 to 9 to the building most recently opened. Optional multi-base requirements
 * come from column 18 onward.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

static class CfgBuildingDao {

    public static List<CfgBuilding> get() {

        List<CfgBuilding> cfgBuildings = new List<CfgBuilding>();

        CfgBuilding actualBuilding = null;
        List<CfgLevelRequirements> requirements = null;
        int id = 1;
        string[] rows = CSVUtils.getRows("cfg_building");

        foreach(string row in rows) {

            string[] cols = CSVUtils.getCols(row);

            int index = 0;

            if(CSVUtils.isRoot(cols)) {

                // The headquarters maximum level is stored only when the next root row begins,
                // after all headquarters level rows have been added.
                if(actualBuilding != null && actualBuilding.getId() == (int)BuildingEnum.HEADQUARTERS) {
                    Game.MAX_HQ_LEVEL = actualBuilding.getMaxLevel();
                }

                index = 10;

                // With index at 10, these read columns 7 and 8. Those are the same cells the level
                // parser reads as this row's second requirement value and its double. So the first
                // level's values also serve as the base requirement and the damage divisor, and a
                // positive divisor marks the building as having defense.
                int baseLevelRequired = int.Parse(cols[index - 3]);
                double baseDmgDivisor = double.Parse(cols[index - 2], CultureInfo.InvariantCulture);

                requirements = getMultiBaseRequirements(cols, baseLevelRequired);

                actualBuilding = new CfgBuilding(id++,
                    cols[0],
                    new Vector2(float.Parse(cols[index++], CultureInfo.InvariantCulture), float.Parse(cols[index++], CultureInfo.InvariantCulture)),
                    float.Parse(cols[index++], CultureInfo.InvariantCulture),
                    float.Parse(cols[index++], CultureInfo.InvariantCulture),
                    new Vector3(float.Parse(cols[index++], CultureInfo.InvariantCulture), float.Parse(cols[index++], CultureInfo.InvariantCulture)),
                    new Vector3(float.Parse(cols[index++], CultureInfo.InvariantCulture), float.Parse(cols[index++], CultureInfo.InvariantCulture)),
                    requirements,
                    baseDmgDivisor > 0 //hasDefense
                );
                cfgBuildings.Add(actualBuilding);
            }

            // Level fields start at column 1 on every row, so a root row also supplies its own
            // first level.
            index = 1;
            actualBuilding.addLevelInfo(new CfgLevelInfo(
                int.Parse(cols[index++]),
                new GameResources(int.Parse(cols[index++]), int.Parse(cols[index++]), int.Parse(cols[index++]), int.Parse(cols[index++])),
                new CfgLevelRequirements(int.Parse(cols[index++]), int.Parse(cols[index++])),
                double.Parse(cols[index++], CultureInfo.InvariantCulture),
                int.Parse(cols[index++])));
        }
        return cfgBuildings;
    }

    /// <summary>
    /// Returns null when column 18 is empty. Otherwise it returns a list that starts with the base
    /// requirement and adds one entry per filled column from 18 up to 22, stopping at the first
    /// empty one, so 2 to 6 entries. Example: columns 18 and 19 hold 3 and 5 and column 20 is
    /// empty, giving base, 3, 5.
    /// </summary>
    private static List<CfgLevelRequirements> getMultiBaseRequirements(string[] cols, int baseLevelRequired) {
        int index = 18; // first after BASE_LEVEL_REQUIREMENTS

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
