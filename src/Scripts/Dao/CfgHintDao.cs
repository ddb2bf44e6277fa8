/*
 * Picks a random localized hint from the cfg_hint table, filtered by row type and a level range.
 * The filtered codes are cached per level, so the table is parsed again only when the requested
 * level changes. A code whose text is missing from Language is dropped from the cache, and null is
 * returned once no codes remain.
 */
using System;
using System.Collections.Generic;

static class CfgHintDao {

    /// <summary>
    /// Null until first use; a list emptied by removals stays non-null, so it is not rebuilt until
    /// the level arguments change.
    /// </summary>
    private static List<string> loadingCodes = null;
    private static List<string> combatCodes = null;
    private static int loadingHqLevel, combatHqLevel, combatMsLevel;

    /// <summary>
    /// Each value is the character a row's code must start with to count as that kind of hint.
    /// </summary>
    private enum TYPE{ 
        LOADING = 'l',
        COMBAT_HQ = 'h',
        COMBAT_MS = 'm'
    }

    public static string getForLoading(int hqLevel)
    {
        if (loadingCodes == null || loadingHqLevel != hqLevel) {
            loadingHqLevel = hqLevel;
            loadingCodes = new List<string>();
            string[] rows = CSVUtils.getRows("cfg_hint");
            foreach (string row in rows) {
                string[] cols = CSVUtils.getCols(row);

                if (cols[0][0] != (char)TYPE.LOADING) {
                    continue;
                }

                // 总部等级有要求，且满足条件时才加入集合
                if (isValid(cols, hqLevel)) {
                    loadingCodes.Add(cols[0]);

                    // 新手字符所对应的准备界面只有一句话，因此只需加入一次即可
                    if (hqLevel == 0) {
                        // At hqLevel 0 only the first matching code is kept, so the cache holds a
                        // single entry.
                        break;
                    }
                }
            }
        }

        // 多语言中无此句话则重新获取（很少存在）
        while (loadingCodes.Count > 0) {
            Random ran = new Random();
            // Draws a random index below Count; a code without text is removed and another is
            // drawn.
            int key = ran.Next(loadingCodes.Count);
            string msg = Language.getWithNull("hint." + loadingCodes[key]);
            if (msg != null) {
                return msg;
            }
            loadingCodes.RemoveAt(key);
        }

        return null;
    }

    public static string getForCombat(int hqLevel, int msLevel)
    {
        if (combatCodes == null || combatHqLevel != hqLevel || combatMsLevel != msLevel) {
            combatHqLevel = hqLevel;
            combatMsLevel = msLevel;
            combatCodes = new List<string>();
            string[] rows = CSVUtils.getRows("cfg_hint");
            foreach (string row in rows) {
                string[] cols = CSVUtils.getCols(row);

                int level;
                // Rows of type h are checked against hqLevel, rows of type m against msLevel, and
                // rows of any other type are skipped.
                switch (cols[0][0]) {
                    case (char)TYPE.COMBAT_HQ:
                        level = hqLevel;
                        break;
                    case (char)TYPE.COMBAT_MS:
                        level = msLevel;
                        break;
                    default:
                        continue;
                }

                // 总部或旗舰等级有要求，且满足条件时才加入集合
                if (isValid(cols, level)) {
                    combatCodes.Add(cols[0]);
                }
            }
        }

        // 多语言中无此句话则重新获取（很少存在）
        while (combatCodes.Count > 0) {
            Random ran = new Random();
            int key = ran.Next(combatCodes.Count);
            string msg = Language.get("hint." + combatCodes[key]);
            if (msg != null) {
                return msg;
            }
            combatCodes.RemoveAt(key);
        }

        return null;
    }

    // 条件判断（各种最小等级要求、最大等级要求）
    private static bool isValid(string[] cols, int level)
    {
        string min = cols[1];
        string max = cols[2];

        // An empty min or max means no bound, and both bounds are inclusive: with min 3 and max 5,
        // level 5 passes and level 6 fails.
        if (min != string.Empty && int.Parse(min) > level) {
            return false;
        }

        if (max != string.Empty && int.Parse(max) < level) {
            return false;
        }

        return true;
    }

}
