/*
 * Loads cfg_properties as a key-value map from columns 0 and 1; a repeated key makes
 * Dictionary.Add throw, so every key must be unique.
 */
using System.Collections.Generic;

static class CfgPropertiesDao {

    public static Dictionary<string, string> get()
    {
        Dictionary<string, string> dic = new Dictionary<string, string>();
        string[] rows = CSVUtils.getRows("cfg_properties");
        foreach (string row in rows)
        {
            string[] cols = CSVUtils.getCols(row);
            dic.Add(cols[0], cols[1]);
        }
        return dic;
    }

}
