using System.Collections.Generic;
using UnityEngine;

public class CfgFirePoint
{
    private List<Vector2>[] frameAdjustment; // cada frame tiene un vector de posiciones, si el vector tiene N elementos, hay N proyectiles salientes

    public CfgFirePoint()
    {

    }

    public void setAdjustment(List<Vector2>[] adjustment)
    {
        this.frameAdjustment = adjustment;
    }

    public List<Vector2>[] getAdjustment() { return this.frameAdjustment; }
    public List<Vector2> getAdjustment(int frame) { return this.frameAdjustment[frame - 1]; }
}
