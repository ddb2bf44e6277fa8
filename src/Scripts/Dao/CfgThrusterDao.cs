/*
 * Builds a fixed table of thruster offsets with one entry per slot from 0 to 9, using the same
 * slot labels as CfgFirePointDao.getShips, for ten elements in all. Each configured slot gets a
 * CfgThruster with one or more nine-point Vector2 arrays added through addVersion; slots 1 to 4, 7
 * and 8 are null.
 */
using System.Collections.Generic;
using UnityEngine;

static class CfgThrusterDao
{
    public static List<CfgThruster> get()
    {
        List<CfgThruster> arr = new List<CfgThruster>();

        //0.飞机
        CfgThruster p = new CfgThruster();
        // Nine points, indexes 0 to 8. The x value starts near 0, swings to -2.986 at index 4 and
        // returns near 0, while y goes from 2.337 down to -2.265.
        Vector2[] version = new Vector2[9];
        version[0] = new Vector2(0.025f, 2.337f);
        version[1] = new Vector2(-1.053f, 2.095f);
        version[2] = new Vector2(-1.978f, 1.692f);
        version[3] = new Vector2(-2.789f, 0.846f);
        version[4] = new Vector2(-2.986f, 0.037f);
        version[5] = new Vector2(-2.805f, -0.838f);
        version[6] = new Vector2(-2.035f, -1.506f);
        version[7] = new Vector2(-1.147f, -1.981f);
        version[8] = new Vector2(0.002f, -2.265f);
        p.addVersion(version);
        arr.Add(p);

        //1.轻战
        arr.Add(null);

        //2.重战
        arr.Add(null);

        //3.巡洋
        arr.Add(null);

        //4.战列
        arr.Add(null);

        //5.撞击
        p = new CfgThruster();
        // A fresh array is allocated before each version, so the array already passed to
        // addVersion is not written over; this slot gets two versions.
        version = new Vector2[9];
        version[0] = new Vector2(-0.048f, 1.279f);
        version[1] = new Vector2(-0.517f, 1.169f);
        version[2] = new Vector2(-1.01f, .882f);
        version[3] = new Vector2(-1.419f, .488f);
        version[4] = new Vector2(-1.625f, .104f);
        version[5] = new Vector2(-1.436f, -.298f);
        version[6] = new Vector2(-1.063f, -.667f);
        version[7] = new Vector2(-.571f, -.992f);
        version[8] = new Vector2(-.084f, -1.152f);
        p.addVersion(version);
        // The second version keeps the first one's shape with slightly shifted points; index 4,
        // for example, moves from (-1.625, 0.104) to (-1.775, 0.117).
        version = new Vector2[9];
        version[0] = new Vector2(-.006f, 1.487f);
        version[1] = new Vector2(-.621f, 1.336f);
        version[2] = new Vector2(-1.214f, 1.033f);
        version[3] = new Vector2(-1.591f, .539f);
        version[4] = new Vector2(-1.775f, .117f);
        version[5] = new Vector2(-1.586f, -.267f);
        version[6] = new Vector2(-1.162f, -.698f);
        version[7] = new Vector2(-.579f, -1.027f);
        version[8] = new Vector2(-.007f, -1.174f);
        p.addVersion(version);
        arr.Add(p);

        //6.航母
        p = new CfgThruster();
        version = new Vector2[9];
        version[0] = new Vector2(.03f, 2.05f);
        version[1] = new Vector2(-.97f, 1.89f);
        version[2] = new Vector2(-1.71f, 1.39f);
        version[3] = new Vector2(-2.32f, .74f);
        version[4] = new Vector2(-2.63f, -.01f);
        version[5] = new Vector2(-2.42f, -.68f);
        version[6] = new Vector2(-1.87f, -1.28f);
        version[7] = new Vector2(-1.01f, -1.75f);
        version[8] = new Vector2(.02f, -1.79f);
        p.addVersion(version);
        arr.Add(p);

        //7.旗舰
        arr.Add(null);

        //8.破碎者
        arr.Add(null);

        //9.巨噬者
        p = new CfgThruster();
        // Unlike the null slots, this slot gets a real CfgThruster, with all nine points at the
        // origin.
        version = new Vector2[9];
        version[0] = new Vector2(0, 0);
        version[1] = new Vector2(0, 0);
        version[2] = new Vector2(0, 0);
        version[3] = new Vector2(0, 0);
        version[4] = new Vector2(0, 0);
        version[5] = new Vector2(0, 0);
        version[6] = new Vector2(0, 0);
        version[7] = new Vector2(0, 0);
        version[8] = new Vector2(0, 0);
        p.addVersion(version);
        arr.Add(p);

        return arr;
    }
}
