/*
 * Builds one CfgShieldPackage per cfg_shield_package row, numbered from 1 in row order, from a
 * name column followed by three int columns.
 */
using System.Collections.Generic;

static class CfgShieldPackageDao
{
    public static List<CfgShieldPackage> get()
    {
        List<CfgShieldPackage> list = new List<CfgShieldPackage>();

        int id = 1;
        string[] rows = CSVUtils.getRows("cfg_shield_package");
        foreach (string row in rows)
        {
            int index = 0;
            string[] cols = CSVUtils.getCols(row);
            list.Add(new CfgShieldPackage(id++, cols[index++], int.Parse(cols[index++]), int.Parse(cols[index++]), int.Parse(cols[index++])));
        }

        return list;
    }
}
