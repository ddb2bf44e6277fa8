/*
 * Reads cfg_ms_level into CfgMotherShipLevel objects with no generated id. Each row supplies seven
 * values in column order: two ints, two invariant-culture floats, and three more ints.
 */
using System.Collections.Generic;
using System.Globalization;

public class CfgMotherShipLevelDao
{
	public CfgMotherShipLevelDao()
	{
    }

    public static List<CfgMotherShipLevel> get()
    {
        List<CfgMotherShipLevel> arr = new List<CfgMotherShipLevel>();

        string[] rows = CSVUtils.getRows("cfg_ms_level");
        foreach (string row in rows)
        {
            string[] cols = CSVUtils.getCols(row);
            int index = 0;
            arr.Add(new CfgMotherShipLevel(int.Parse(cols[index++]), int.Parse(cols[index++]), float.Parse(cols[index++], CultureInfo.InvariantCulture), float.Parse(cols[index++], CultureInfo.InvariantCulture), int.Parse(cols[index++]), int.Parse(cols[index++]), int.Parse(cols[index++])));
        }

        return arr;
    }
}
