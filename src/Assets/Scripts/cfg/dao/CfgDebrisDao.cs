/*
 * Builds debris configs from the "cfg_debris" rows. A root row opens a new entry from columns 4 to
 * 11, and its last three columns are flags that are true only for the text "1". Each row then adds
 * a level from columns 1 to 3 with zero cost and no requirements.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

static class CfgDebrisDao {

    public static List<CfgDebris> get() {

        List<CfgDebris> cfgDebris = new List<CfgDebris>();

        CfgDebris actualDebris = null;
        int id = 1;

        string[] rows = CSVUtils.getRows("cfg_debris");

        foreach(string row in rows) {

            string[] cols = CSVUtils.getCols(row);

            int index = 0;

            if(CSVUtils.isRoot(cols)) {

                index = 4;

                actualDebris =  new CfgDebris(id++,
                    cols[0],
                    new Vector2(float.Parse(cols[index++], CultureInfo.InvariantCulture), float.Parse(cols[index++], CultureInfo.InvariantCulture)),
                    float.Parse(cols[index++], CultureInfo.InvariantCulture),
                    new Vector3(float.Parse(cols[index++], CultureInfo.InvariantCulture), float.Parse(cols[index++], CultureInfo.InvariantCulture)),
                    cols[index++] == "1",
                    cols[index++] == "1",
                    cols[index++] == "1"
                );
                cfgDebris.Add(actualDebris);
            }

            // Root rows reach this step too, so each debris entry gets its first level from its
            // own root row.
            index = 1;
            actualDebris.addLevelInfo(new CfgLevelInfo(
                int.Parse(cols[index++]),
                new GameResources(0),
                null,
                float.Parse(cols[index++], CultureInfo.InvariantCulture),
                int.Parse(cols[index++])
            ));
        }
        return cfgDebris;
    }

}
