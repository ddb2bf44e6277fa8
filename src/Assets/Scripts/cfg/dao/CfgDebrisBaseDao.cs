/*
 * Caches the cfg_debris_base rows as raw column arrays and finds one by the integer in column 0,
 * returning the first match or null.
 */
using System.Collections.Generic;

static class CfgDebrisBaseDao {

    private static List<string[]> baseDebris;

    public static string[] get(int itemId) {

        // Loads on the first call only; later calls reuse the cached list.
        if(baseDebris == null) {
            loadAll();
        }

        foreach(var entry in baseDebris) {
            if(int.Parse(entry[0]) == itemId) {
                return entry;
            }
        }

        return null;
    }

    static void loadAll() {

        baseDebris = new List<string[]>();

        string[] rows = CSVUtils.getRows("cfg_debris_base");

        foreach(string row in rows) {

            string[] cols = CSVUtils.getCols(row);

            baseDebris.Add(cols);
        }
    }
}
