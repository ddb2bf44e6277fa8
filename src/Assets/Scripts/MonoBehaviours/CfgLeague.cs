/*
 * Describes one league: the medals needed to enter it, the medals that expire each day, a daily
 * resource bonus, a steal bonus and a display scale. The name and sprite are looked up from the
 * code through Language and Resources. getDailyBonus(int) returns a copy of the bonus with one
 * resource zeroed.
 */
using System;
using UnityEngine;

public class CfgLeague
{
    private int id;
    private string code;
    private int medalsRequired;
    private int medalsExpirePerDay;
    private GameResources dailyBonus;
    private float stealBonus;
    private float scale; 

    public CfgLeague(int id, string code, int medalsRequired, int medalsExpirePerDay, GameResources dailyBonus, float stealBonus, float scale)
    {
        this.id = id;
        this.code = code;
        this.medalsRequired = medalsRequired;
        this.medalsExpirePerDay = medalsExpirePerDay;
        this.dailyBonus = dailyBonus;
        this.stealBonus = stealBonus;
        this.scale = scale;
    }

    public int getId() { return this.id; }

    public string getCode() { return this.code; }

    public int getMedalsRequired() { return this.medalsRequired; }

    public int getMedalsExpirePerDay() { return this.medalsExpirePerDay; }

    public GameResources getDailyBonus() { return this.dailyBonus; }

    public float getStealBonus() { return this.stealBonus; }

    public string getName() { return Language.get("league." + this.code + ".name"); }

    /// <summary>
    /// Resources.Load returns null if no sprite exists at Icons/Leagues/&lt;code&gt;.
    /// </summary>
    public Sprite getSprite() { return Resources.Load<Sprite>("Icons/Leagues/" + this.code); }

    public float getScale() { return this.scale; }

    public Vector3 getVectorScale() { return new Vector3(this.scale, this.scale, 1f); }


    /// <summary>
    /// Builds a new GameResources from the four stored amounts and zeroes one of them: type 1 zion,
    /// 2 rubits, 3 diamond, 4 metal. Any other type throws. With a bonus of 100 metal and 5 zion,
    /// type 1 gives 100 metal and 0 zion, and the zeroing is never applied to dailyBonus itself.
    /// </summary>
    public GameResources getDailyBonus(int bonusType)
    {
        GameResources gameResources = new GameResources(this.dailyBonus.metal, this.dailyBonus.diamond,
                                                        this.dailyBonus.zion, this.dailyBonus.rubits);
        switch (bonusType)
        {
            case 1: gameResources.zion = 0; break;
            case 2: gameResources.rubits = 0; break;
            case 3: gameResources.diamond = 0; break;
            case 4: gameResources.metal = 0; break;
            default:
                throw new Exception("Invalid daily bonus type");
        }
        return gameResources;
    }
}
