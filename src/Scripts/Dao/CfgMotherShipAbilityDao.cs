/*
 * Turns each cfg_ms_ability row into a CfgMotherShipAbility, numbered from 1 in row order. The
 * columns are a string, two ints, an invariant-culture float, a flag that is true only when the
 * column is exactly "1", and a final int.
 */
using System.Collections.Generic;
using System.Globalization;

public class CfgMotherShipAbilityDao
{	
    public CfgMotherShipAbilityDao()
	{
    }

    public static List<CfgMotherShipAbility> get()
    {
        List<CfgMotherShipAbility> arr = new List<CfgMotherShipAbility>();

        int id = 1;
        string[] rows = CSVUtils.getRows("cfg_ms_ability");
        foreach (string row in rows)
        {
            string[] cols = CSVUtils.getCols(row);
            int index = 0;
            arr.Add(new CfgMotherShipAbility(id++, cols[index++], int.Parse(cols[index++]), int.Parse(cols[index++]), float.Parse(cols[index++], CultureInfo.InvariantCulture), cols[index++] == "1", int.Parse(cols[index++])));
        }

        return arr;
    }
}
