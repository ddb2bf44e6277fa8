/// <summary>
/// Holds three float amounts of metal, diamond and zion, and prints them on one line, such as "2 M,
/// 0.5 D, 1 Z".
/// </summary>
public class GameResourcesRacio {
    public float metal;
    public float diamond;
    public float zion;

    public GameResourcesRacio(float metal, float diamond, float zion) {
        this.metal = metal;
        this.diamond = diamond;
        this.zion = zion;
    }

    public override string ToString() {
        return metal + " M, " + diamond + " D, " + zion + " Z";
    }
}
