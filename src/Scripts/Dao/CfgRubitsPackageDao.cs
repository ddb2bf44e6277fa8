/*
 * Builds one CfgRubitsPackage per cfg_rubits_package row, numbered from 1 in row order, from a
 * string column followed by an int column.
 */
using System.Collections.Generic;

static class CfgRubitsPackageDao
{
    public static List<CfgRubitsPackage> get()
    {
        List<CfgRubitsPackage> list = new List<CfgRubitsPackage>();

        int id = 1;
        string[] rows = CSVUtils.getRows("cfg_rubits_package");
        foreach (string row in rows)
        {
            int index = 0;
            string[] cols = CSVUtils.getCols(row);
            list.Add(new CfgRubitsPackage(id++, cols[index++], int.Parse(cols[index++])));
        }

        return list;
    }
}
