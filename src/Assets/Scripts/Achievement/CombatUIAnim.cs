/*
 * Animates a combat damage fraction in the UI. Each run call with a new target restarts a 15-step
 * linear move from the value now on screen. Each call advances one step and writes the resource
 * amounts, the percentage text and the fill bar. run returns true while the animation is in
 * progress, so the caller can keep calling it until it returns false. The amounts shown are the
 * initial resources scaled by what the damage leaves.
 */
using UnityEngine;
using UnityEngine.UI;

public class CombatUIAnim {
    private float value;
    private float uiValue;
    private bool changed = true;
    private int steps = 15;
    private int step;
    private GameResources iniResources;
    private Text txMetal;
    private Text txDiamond;
    private Text txZion;
    private Text txDamage;
    private Image iDamage;
    private bool hasZion;

    public CombatUIAnim(GameResources iniResources, bool hasZion, Transform tResources, Transform tDamage) {
        this.iniResources = iniResources;
        this.hasZion      = hasZion;
        txMetal           = tResources.Find("Metal/Text").GetComponent<Text>();
        txDiamond         = tResources.Find("Diamond/Text").GetComponent<Text>();
        txZion            = tResources.Find("Zion/Text").GetComponent<Text>();
        tResources.Find("Zion").gameObject.SetActive(this.hasZion);
        txDamage          = tDamage.Find("Value").GetComponent<Text>();
        iDamage           = tDamage.Find("Fill").GetComponent<Image>();
        // With changed false, the next run call with a new damage starts an animation from
        // uiValue, which is still 0 here, so the panel first shows 0% damage.
        changed           = false;
        setData(uiValue);
    }

    public bool run(float damage) { 
        if (this.value != damage) { 
            // If a new target arrives mid-animation, the value shown now becomes the new start, so
            // the display does not jump. Example: at step 5 of 15, going from 0 to 0.6, uiValue
            // becomes 0.2.
            if (changed) {
                float perc   = (float) step / (float) steps;
                this.uiValue = lerp(perc);
            } else {
                this.changed = true;
            }
            this.step       = 0;
            this.value      = damage;
        } else if (!changed) {
            return false;
        }
        refreshUI();
        return this.changed;
    }

    private void refreshUI() { 
        this.step++;
        float perc = (float) this.step / (float) this.steps;
        if (perc < 1f) {
            setData(lerp(perc));
        } else {
            this.changed = false;
            this.step    = steps;
            this.uiValue = this.value;
            setData(this.uiValue);
        }
    }

    private float lerp(float perc) { 
        return this.uiValue + (this.value - this.uiValue) * perc;
    }

    private void setData(float damage) { 
        GameResources damageResources = getResources(damage);
        this.txMetal.text             = NumberUtils.format(damageResources.metal);
        this.txDiamond.text           = NumberUtils.format(damageResources.diamond);
        if (this.hasZion) { 
            this.txZion.text = NumberUtils.format(damageResources.zion);
        }
        this.txDamage.text  = Mathf.RoundToInt(damage * 100f) + "%";
        this.iDamage.fillAmount = damage;
    }

    private GameResources getResources(float damage) {
        float _damage = damage;
        // Below full damage, the loss is damage times 0.8 passed through NumberUtils.floor with 2.
        // For 0.5 that is 0.4, so prod receives 0.6.
        if (damage < 1f) {
            _damage = NumberUtils.floor(_damage * 0.8f, 2);
        }
        return this.iniResources.prod(1f - _damage);
    }
}
