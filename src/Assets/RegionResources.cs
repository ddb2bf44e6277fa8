/*
 * Wraps a region's metal, diamond, zion and rubits amounts in RegionResource objects tied to UI
 * under the top-right frame. A dirty flag batches the UI updates. add and sub set the flag, and
 * run then steps every resource until none of them reports further change. sub checks contains
 * before deducting by adding the inverted amounts.
 */
using UnityEngine;
using UnityEngine.UI;

public class RegionResources {

	private RegionResource metal;
	private RegionResource diamond;
	private RegionResource zion;
	private RegionResource rubits;
	
	/// <summary>
	/// Dirty flag: run does nothing while it is false.
	/// </summary>
	private bool changed;
	
	public RegionResources(GameResources resources, GameResources maxResources) {
		Transform panelTransform = GameObject.Find("Canvas/FrameTop/Right").transform;

		this.metal = new RegionResource(resources.metal, maxResources.metal);
		this.metal.setUIObjects("Resources/Metal", panelTransform, true);
		
		this.diamond = new RegionResource(resources.diamond, maxResources.diamond);
		this.diamond.setUIObjects("Resources/Diamond", panelTransform, true);
		
		this.zion = new RegionResource(resources.zion, maxResources.zion);
		this.zion.setUIObjects("Resources/Zion", panelTransform, true);
		
		this.rubits = new RegionResource(resources.rubits, maxResources.rubits);
		this.rubits.setUIObjects("Rubits", panelTransform, false);

		this.changed = true;  //para fazer a alteração imediata da UI.
		this.run();
	}

	public void run() {
		if (changed == false) {
			return;
		}
		
		// Each later run() sits left of ||, so it is always called. Reversing the operands would
		// skip the remaining resources once the flag is true.
		this.changed = metal.run();
		this.changed = diamond.run() || this.changed;
		this.changed = zion.run() || this.changed;
		this.changed = rubits.run() || this.changed;
	}
	
	public void add(GameResources resources, bool skipAnim) {
		metal.addValue(resources.metal, skipAnim);
		diamond.addValue(resources.diamond, skipAnim);
		zion.addValue(resources.zion, skipAnim);
		rubits.addValue(resources.rubits, skipAnim);
		this.changed = true;
	}
	
	public bool sub(GameResources resources) {
		// If any amount is short, nothing is deducted.
		if (contains(resources) == false) {
			return false;
		}
		add(resources.invert(), false);
		return true;
	}
	
	public bool contains(GameResources price) {
		// A zero rubits price skips the rubits check, so rubits only matter when priced.
		return (
			metal.getValue() >= price.metal && 
			diamond.getValue() >= price.diamond && 
			zion.getValue() >= price.zion && 
			(price.rubits == 0 || (rubits.getValue() >= price.rubits))
		);
	}
	
	public GameResources getGameResources() {
		return new GameResources(metal.getValue(), diamond.getValue(), zion.getValue(), rubits.getValue());
	}
	public GameResources getStorage() {
		return new GameResources(metal.getMaxValue(), diamond.getMaxValue(), zion.getMaxValue(), rubits.getMaxValue());
	}
	public GameResources getFreeStorage() {
		int metalSpace = metal.getMaxValue() - metal.getValue();
		int diamondSpace = diamond.getMaxValue() - diamond.getValue();
		int zionSpace = zion.getMaxValue() - zion.getValue();
		// Negative space is clamped. For example, max 100 with value 120 gives -20, which becomes
		// 0.
		return new GameResources(
			(metalSpace > 0 ? metalSpace : 0),
			(diamondSpace > 0 ? diamondSpace : 0), 
			(zionSpace > 0 ? zionSpace : 0)
			//Não é necessário Rubits.
		);
	}
	/// <summary>
	/// This does not set changed, so the new limits wait for the next add or sub to trigger run.
	/// </summary>
	public void setMaxResources(GameResources maxResources) {
		metal.setMaxValue(maxResources.metal);
		diamond.setMaxValue(maxResources.diamond);
		zion.setMaxValue(maxResources.zion);
		rubits.setMaxValue(maxResources.rubits);
	}
	
	public string getActionString() {
		// Joins the values with semicolons, for example "10;5;0;2".
		return metal.getValue()+";"+diamond.getValue()+";"+zion.getValue()+";"+rubits.getValue();
	}

}
