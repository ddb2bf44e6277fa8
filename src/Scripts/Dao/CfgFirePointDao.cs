/*
 * Builds two fixed, hand-entered tables of fire-point offsets, one for ships and one for defenses,
 * without reading any file. Each table is a list whose position is the slot number written in the
 * comment above each entry, so every slot adds exactly one element: either a configured
 * CfgFirePoint or null. A configured slot holds an array of nine lists of Vector2 offsets that is
 * handed to setAdjustment. The plane and jag entries carry two offsets per row, and the turrets
 * carry one, except the group turret, which has two. Each call allocates new lists and objects, so
 * calls share no state.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stateless holder of the two table builders; it has no fields, so each call rebuilds its list
/// from the literals below.
/// </summary>
static class CfgFirePointDao{

    /// <summary>
    /// Returns ten entries for slots 0 to 9. Only slot 0 (plane) and slot 2 (jag) are configured
    /// and the other eight are null, so any lookup by slot must handle null.
    /// </summary>
    public static List<CfgFirePoint> getShips()
    {
        List<CfgFirePoint> shipsFirePoints = new List<CfgFirePoint>();

        //0.飞机 					
        CfgFirePoint plane =new CfgFirePoint();
        // Nine rows, indexes 0 to 8, are each filled below with two offsets; an index left
        // unassigned would stay null in the array. In row 0 the two points mirror each other
        // across x: (-1.22, 0.45) and (1.22, 0.45).
        List<Vector2>[] planeAdjustment=new List<Vector2>[9];
        planeAdjustment[0] = new List<Vector2>();
        planeAdjustment[0].Add(new Vector2(-1.22f, 0.45f));
        planeAdjustment[0].Add(new Vector2(1.22f, 0.45f));

        planeAdjustment[1] = new List<Vector2>();
        planeAdjustment[1].Add(new Vector2(-1.26f, 0.06f));
        planeAdjustment[1].Add(new Vector2(1.00f, 0.74f));

        planeAdjustment[2] = new List<Vector2>();
        planeAdjustment[2].Add(new Vector2(-1.17f, -.25f));
        planeAdjustment[2].Add(new Vector2(.55f, 0.99f));

        planeAdjustment[3] = new List<Vector2>();
        planeAdjustment[3].Add(new Vector2(-.85f, -.52f));
        planeAdjustment[3].Add(new Vector2(.04f, 1.09f));

        planeAdjustment[4] = new List<Vector2>();
        planeAdjustment[4].Add(new Vector2(-.46f, -.67f));
        planeAdjustment[4].Add(new Vector2(-.45f, 1.08f));

        planeAdjustment[5] = new List<Vector2>();
        planeAdjustment[5].Add(new Vector2(.06f, -.68f));
        planeAdjustment[5].Add(new Vector2(-.9f, 0.92f));

        planeAdjustment[6] = new List<Vector2>();
        planeAdjustment[6].Add(new Vector2(.56f, -.59f));
        planeAdjustment[6].Add(new Vector2(-1.22f, .62f));

        planeAdjustment[7] = new List<Vector2>();
        planeAdjustment[7].Add(new Vector2(.96f, -.39f));
        planeAdjustment[7].Add(new Vector2(-1.31f, .31f));

        planeAdjustment[8] = new List<Vector2>();
        // Row 8 is mirrored again, (-1.22, 0) and (1.22, 0), while the middle rows are not; row 4,
        // for example, has both points near x -0.45, one at y -0.67 and one at y 1.08.
        planeAdjustment[8].Add(new Vector2(-1.22f, .0f));
        planeAdjustment[8].Add(new Vector2(1.22f, .0f));

        // The array is passed in only after all nine rows are filled, so setAdjustment receives
        // every row populated.
        plane.setAdjustment(planeAdjustment);
        // Added at position 0; the order of the Add calls is what maps entries to slot numbers.
        shipsFirePoints.Add(plane);

        //1.轻战					
        shipsFirePoints.Add(null);

        //2.重战					
        CfgFirePoint jag = new CfgFirePoint();
        // Same nine-row, two-point layout as the plane, but with smaller offsets, all within 0.53
        // of the origin on each axis.
        List<Vector2>[] jagAdjustment = new List<Vector2>[9];
        jagAdjustment[0] = new List<Vector2>();
        // Row 0 lists the positive-x point first, (0.40, -0.19) then (-0.39, -0.18), while row 8
        // lists the negative-x point first, so a point's place in the pair is not tied to its
        // side.
        jagAdjustment[0].Add(new Vector2(0.40f, -0.19f));
        jagAdjustment[0].Add(new Vector2(-0.39f, -0.18f));

        jagAdjustment[1] = new List<Vector2>();
        jagAdjustment[1].Add(new Vector2(0.53f, -0.07f));
        jagAdjustment[1].Add(new Vector2(-0.22f, -0.26f));

        jagAdjustment[2] = new List<Vector2>();
        jagAdjustment[2].Add(new Vector2(0.53f, 0.11f));
        jagAdjustment[2].Add(new Vector2(-0.02f, -0.28f));

        jagAdjustment[3] = new List<Vector2>();
        jagAdjustment[3].Add(new Vector2(0.44f, 0.26f));
        jagAdjustment[3].Add(new Vector2(0.15f, -0.25f));

        jagAdjustment[4] = new List<Vector2>();
        jagAdjustment[4].Add(new Vector2(0.32f, 0.24f));
        jagAdjustment[4].Add(new Vector2(0.32f, -0.19f));

        jagAdjustment[5] = new List<Vector2>();
        jagAdjustment[5].Add(new Vector2(0.12f, 0.42f));
        jagAdjustment[5].Add(new Vector2(0.44f, -0.07f));

        jagAdjustment[6] = new List<Vector2>();
        jagAdjustment[6].Add(new Vector2(-.06f, .44f));
        jagAdjustment[6].Add(new Vector2(.48f, .06f));

        jagAdjustment[7] = new List<Vector2>();
        jagAdjustment[7].Add(new Vector2(-.27f, .47f));
        jagAdjustment[7].Add(new Vector2(.47f, .24f));

        jagAdjustment[8] = new List<Vector2>();
        jagAdjustment[8].Add(new Vector2(-0.40f, 0.38f));
        jagAdjustment[8].Add(new Vector2(0.39f, 0.38f));

        jag.setAdjustment(jagAdjustment);
        // Added at position 2, after the null that fills slot 1.
        shipsFirePoints.Add(jag);

        //3.巡洋					
        shipsFirePoints.Add(null);

        //4.战列					
        shipsFirePoints.Add(null);

        //5.撞击					
        shipsFirePoints.Add(null);

        //6.航母					
        shipsFirePoints.Add(null);

        //7.旗舰					
        shipsFirePoints.Add(null);

        //8.破碎者					
        shipsFirePoints.Add(null);

        //9.巨噬者
        shipsFirePoints.Add(null);

        // Ten elements are returned, one Add per slot from 0 to 9.
        return shipsFirePoints;
    }

    /// <summary>
    /// Returns thirteen entries for slots 0 to 12. Slots 1, 2, 3, 5, 7 and 8 are configured, and
    /// slots 0, 4, 6, 9, 10, 11 and 12 are null.
    /// </summary>
    public static List<CfgFirePoint> getDefenses()
    {
        // Slot 0 is filled with null first so that the first turret lands at position 1.
        List<CfgFirePoint> defensesFirePoints = new List<CfgFirePoint>();
        //0.空					
        defensesFirePoints.Add(null);

        //1.基础炮塔
        CfgFirePoint lightTurret = new CfgFirePoint();

        // Each of the nine rows holds a single offset; y climbs steadily from 0.29 in row 0 to
        // 0.90 in row 8, while x peaks at 0.40 in rows 4 and 5.
        List<Vector2>[] lightTurretAdjustment = new List<Vector2>[9];

        lightTurretAdjustment[0] = new List<Vector2>();
        lightTurretAdjustment[0].Add(new Vector2(0.03f, 0.29f));

        lightTurretAdjustment[1] = new List<Vector2>();
        lightTurretAdjustment[1].Add(new Vector2(0.16f, 0.38f));

        lightTurretAdjustment[2] = new List<Vector2>();
        lightTurretAdjustment[2].Add(new Vector2(0.30f, 0.42f));

        lightTurretAdjustment[3] = new List<Vector2>();
        lightTurretAdjustment[3].Add(new Vector2(0.37f, 0.50f));

        lightTurretAdjustment[4] = new List<Vector2>();
        lightTurretAdjustment[4].Add(new Vector2(0.40f, 0.60f));

        lightTurretAdjustment[5] = new List<Vector2>();
        lightTurretAdjustment[5].Add(new Vector2(0.40f, 0.70f));

        lightTurretAdjustment[6] = new List<Vector2>();
        lightTurretAdjustment[6].Add(new Vector2(0.30f, 0.80f));

        lightTurretAdjustment[7] = new List<Vector2>();
        lightTurretAdjustment[7].Add(new Vector2(0.18f, 0.84f));

        lightTurretAdjustment[8] = new List<Vector2>();
        lightTurretAdjustment[8].Add(new Vector2(0.02f, 0.90f));

        lightTurret.setAdjustment(lightTurretAdjustment);
        defensesFirePoints.Add(lightTurret);

        //2.重型炮塔
        CfgFirePoint heavyTurret = new CfgFirePoint();

        // One offset per row; x rises from 0.00 to 0.63 at row 4 and falls back to 0.00 at row 8,
        // while y rises from 0.20 to 1.15.
        List<Vector2>[] heavyTurretAdjustment = new List<Vector2>[9];

        heavyTurretAdjustment[0] = new List<Vector2>();
        heavyTurretAdjustment[0].Add(new Vector2(0.00f, 0.20f));

        heavyTurretAdjustment[1] = new List<Vector2>();
        heavyTurretAdjustment[1].Add(new Vector2(0.28f, 0.27f));

        heavyTurretAdjustment[2] = new List<Vector2>();
        heavyTurretAdjustment[2].Add(new Vector2(0.43f, 0.37f));

        heavyTurretAdjustment[3] = new List<Vector2>();
        heavyTurretAdjustment[3].Add(new Vector2(0.60f, 0.48f));

        heavyTurretAdjustment[4] = new List<Vector2>();
        heavyTurretAdjustment[4].Add(new Vector2(0.63f, 0.65f));

        heavyTurretAdjustment[5] = new List<Vector2>();
        heavyTurretAdjustment[5].Add(new Vector2(0.60f, 0.80f));

        heavyTurretAdjustment[6] = new List<Vector2>();
        heavyTurretAdjustment[6].Add(new Vector2(0.48f, 0.95f));


        heavyTurretAdjustment[7] = new List<Vector2>();
        heavyTurretAdjustment[7].Add(new Vector2(0.30f, 1.10f));

        heavyTurretAdjustment[8] = new List<Vector2>();
        heavyTurretAdjustment[8].Add(new Vector2(0.00f, 1.15f));

        heavyTurret.setAdjustment(heavyTurretAdjustment);
        defensesFirePoints.Add(heavyTurret);

        //3.加农炮塔
        CfgFirePoint bigTurret = new CfgFirePoint();

        // Same single-offset pattern with a wider spread: x goes from -0.03 up to 1.09 at row 4
        // and back down to 0.08, and y goes from -0.11 to 1.40.
        List<Vector2>[] bigTurretAdjustment = new List<Vector2>[9];

        bigTurretAdjustment[0] = new List<Vector2>();
        bigTurretAdjustment[0].Add(new Vector2(-0.03f, -0.11f));

        bigTurretAdjustment[1] = new List<Vector2>();
        bigTurretAdjustment[1].Add(new Vector2(0.38f, -0.10f));

        bigTurretAdjustment[2] = new List<Vector2>();
        bigTurretAdjustment[2].Add(new Vector2(0.70f, 0.10f));

        bigTurretAdjustment[3] = new List<Vector2>();
        bigTurretAdjustment[3].Add(new Vector2(0.98f, 0.30f));

        bigTurretAdjustment[4] = new List<Vector2>();
        bigTurretAdjustment[4].Add(new Vector2(1.09f, 0.58f));

        bigTurretAdjustment[5] = new List<Vector2>();
        bigTurretAdjustment[5].Add(new Vector2(1.05f, 0.85f));

        bigTurretAdjustment[6] = new List<Vector2>();
        bigTurretAdjustment[6].Add(new Vector2(0.85f, 1.10f));

        bigTurretAdjustment[7] = new List<Vector2>();
        bigTurretAdjustment[7].Add(new Vector2(0.51f, 1.33f));

        bigTurretAdjustment[8] = new List<Vector2>();
        bigTurretAdjustment[8].Add(new Vector2(0.08f, 1.40f));

        bigTurret.setAdjustment(bigTurretAdjustment);
        defensesFirePoints.Add(bigTurret);

        //4.
        defensesFirePoints.Add(null);

        //5.电光炮塔
        CfgFirePoint flashTurret = new CfgFirePoint();

        // Widest of the single-offset turrets: x peaks at 1.39 in row 4, and y runs from -0.17 in
        // row 0 to 1.80 in row 8.
        List<Vector2>[] flashTurretAdjustment = new List<Vector2>[9];

        flashTurretAdjustment[0] = new List<Vector2>();
        flashTurretAdjustment[0].Add(new Vector2(0.00f, -0.17f));

        flashTurretAdjustment[1] = new List<Vector2>();
        flashTurretAdjustment[1].Add(new Vector2(0.53f, -0.10f));

        flashTurretAdjustment[2] = new List<Vector2>();
        flashTurretAdjustment[2].Add(new Vector2(0.94f, 0.09f));

        flashTurretAdjustment[3] = new List<Vector2>();
        flashTurretAdjustment[3].Add(new Vector2(1.26f, 0.41f));

        flashTurretAdjustment[4] = new List<Vector2>();
        flashTurretAdjustment[4].Add(new Vector2(1.39f, 0.78f));

        flashTurretAdjustment[5] = new List<Vector2>();
        flashTurretAdjustment[5].Add(new Vector2(1.30f, 1.16f));

        flashTurretAdjustment[6] = new List<Vector2>();
        flashTurretAdjustment[6].Add(new Vector2(1.00f, 1.49f));

        flashTurretAdjustment[7] = new List<Vector2>();
        flashTurretAdjustment[7].Add(new Vector2(0.57f, 1.74f));

        flashTurretAdjustment[8] = new List<Vector2>();
        flashTurretAdjustment[8].Add(new Vector2(0.04f, 1.80f));

        flashTurret.setAdjustment(flashTurretAdjustment);
        defensesFirePoints.Add(flashTurret);

        //6.御风炮塔
        defensesFirePoints.Add(null);


        //7.镭射炮士
        CfgFirePoint misileTurret = new CfgFirePoint();

        // Unlike the other turrets, y stays between 0.76 and 1.00 across all rows and x stays
        // within 0.21 of zero, so the offset barely moves from row to row.
        List<Vector2>[] misileTurretAdjustment = new List<Vector2>[9];

        misileTurretAdjustment[0] = new List<Vector2>();
        misileTurretAdjustment[0].Add(new Vector2(0.04f, 0.90f));

        misileTurretAdjustment[1] = new List<Vector2>();
        misileTurretAdjustment[1].Add(new Vector2(0.0f, 1.00f));

        misileTurretAdjustment[2] = new List<Vector2>();
        misileTurretAdjustment[2].Add(new Vector2(-0.06f, 0.97f));

        misileTurretAdjustment[3] = new List<Vector2>();
        misileTurretAdjustment[3].Add(new Vector2(-0.15f, 0.93f));

        misileTurretAdjustment[4] = new List<Vector2>();
        misileTurretAdjustment[4].Add(new Vector2(-0.21f, 0.85f));

        misileTurretAdjustment[5] = new List<Vector2>();
        misileTurretAdjustment[5].Add(new Vector2(-0.12f, 0.83f));

        misileTurretAdjustment[6] = new List<Vector2>();
        misileTurretAdjustment[6].Add(new Vector2(-0.05f, 0.84f));

        misileTurretAdjustment[7] = new List<Vector2>();
        misileTurretAdjustment[7].Add(new Vector2(-0.04f, 0.79f));

        misileTurretAdjustment[8] = new List<Vector2>();
        misileTurretAdjustment[8].Add(new Vector2(0.08f, 0.76f));

        misileTurret.setAdjustment(misileTurretAdjustment);
        // Added at position 7, after the null for slot 6.
        defensesFirePoints.Add(misileTurret);

        //8.群导炮塔
        CfgFirePoint groupTurret = new CfgFirePoint();

        // Two offsets per row, the only defense entry with a pair; both points sit at y 0.32 in
        // row 0 and at y 1.58 in row 8.
        List<Vector2>[] groupTurretAdjustment = new List<Vector2>[9];

        groupTurretAdjustment[0] = new List<Vector2>();
        groupTurretAdjustment[0].Add(new Vector2(-0.30f, 0.32f));
        groupTurretAdjustment[0].Add(new Vector2(0.35f, 0.32f));

        groupTurretAdjustment[1] = new List<Vector2>();
        groupTurretAdjustment[1].Add(new Vector2(-0.02f, 0.29f));
        groupTurretAdjustment[1].Add(new Vector2(0.58f, 0.48f));

        groupTurretAdjustment[2] = new List<Vector2>();
        groupTurretAdjustment[2].Add(new Vector2(0.29f, 0.32f));
        groupTurretAdjustment[2].Add(new Vector2(0.73f, 0.66f));

        groupTurretAdjustment[3] = new List<Vector2>();
        groupTurretAdjustment[3].Add(new Vector2(0.54f, 0.43f));
        groupTurretAdjustment[3].Add(new Vector2(0.76f, 0.85f));

        groupTurretAdjustment[4] = new List<Vector2>();
        groupTurretAdjustment[4].Add(new Vector2(0.74f, 0.59f));
        groupTurretAdjustment[4].Add(new Vector2(0.75f, 1.05f));

        groupTurretAdjustment[5] = new List<Vector2>();
        groupTurretAdjustment[5].Add(new Vector2(0.77f, 0.77f));
        groupTurretAdjustment[5].Add(new Vector2(0.52f, 1.18f));

        groupTurretAdjustment[6] = new List<Vector2>();
        groupTurretAdjustment[6].Add(new Vector2(0.75f, 0.97f));
        groupTurretAdjustment[6].Add(new Vector2(0.30f, 1.32f));

        groupTurretAdjustment[7] = new List<Vector2>();
        groupTurretAdjustment[7].Add(new Vector2(0.67f, 1.24f));
        groupTurretAdjustment[7].Add(new Vector2(0.08f, 1.44f));

        groupTurretAdjustment[8] = new List<Vector2>();
        // Row 8 lists the positive-x point first, the reverse of row 0, so a point's place in the
        // pair does not fix its side.
        groupTurretAdjustment[8].Add(new Vector2(0.35f, 1.58f));
        groupTurretAdjustment[8].Add(new Vector2(-0.30f, 1.58f));

        groupTurret.setAdjustment(groupTurretAdjustment);
        // Added at position 8; slots 9 to 12 that follow are all null.
        defensesFirePoints.Add(groupTurret);

        //9.双联光矛
        defensesFirePoints.Add(null);

        //10.行星火神
        defensesFirePoints.Add(null);

        //11.木星离子
        defensesFirePoints.Add(null);

        //12.桥塔1
        defensesFirePoints.Add(null);

        // Thirteen elements are returned, one per slot from 0 to 12.
        return defensesFirePoints;
    }
}
