/// <summary>
/// Tracks a queued batch of one ship config: its quantity, the total space (quantity times per-unit
/// space) and the per-unit build seconds read once in the constructor. addQuantity returns the
/// seconds the added units cost. refresh turns the drop between two remaining-time readings into
/// units finished, as 1 plus the elapsed seconds divided by the unit time. For example, 25 seconds
/// at 10 per unit gives 3. The count is capped at quantity and removed from the batch, with space
/// recomputed. A negative difference returns 0.
/// </summary>
public class ConstructionItem {
    public CfgShip cfg;

    public int quantity;

    public int space;

    public int unitConstructionSeconds;
    
    public ConstructionItem(CfgShip cfg, int quantity) {
        this.cfg = cfg;
        this.quantity = quantity;
        this.calcSpace();
        this.unitConstructionSeconds = this.cfg.getLevelInfo().getConstructionSeconds();
    }
    
    public int getConstructionSeconds() {
        return this.quantity * this.unitConstructionSeconds;
    }
    
    public void calcSpace() {
        this.space = this.quantity * this.cfg.getSpace();
    }
    
    public int addQuantity(int addQuantity) {
        this.quantity += addQuantity;
        this.space = this.quantity * this.cfg.getSpace();
        return this.unitConstructionSeconds * addQuantity;
    }
    
    public int refresh(int upgradeLeft, int upgradeLeftRefresh) {
        int builtSeconds = upgradeLeftRefresh - upgradeLeft;
        if(builtSeconds < 0) {
            return 0;
        }
        int unitsBuilt = 1 + builtSeconds / this.unitConstructionSeconds;
        if (unitsBuilt > this.quantity) {
            unitsBuilt = this.quantity;
        }
        this.quantity -= unitsBuilt;
        this.space = this.quantity * this.cfg.getSpace();
        return unitsBuilt;
    }
}
