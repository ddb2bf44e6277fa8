/*
 * Holds an integer resource and animates its on-screen number and optional fill image from the
 * last shown value toward the real one. addValue changes the real value, caps gains at maxValue
 * and starts or restarts the animation. run must then be called every frame: it returns true while
 * an animation is still going. refreshUI adds up Time.deltaTime and lerp interpolates between
 * uiValue and value. Nothing is drawn until setUIObjects binds the Text and Image, because
 * setResource skips whichever of them is still null.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RegionResource {

    private int value, uiValue, maxValue;
    private float deltaTime, animationSeconds = 1f;
    /// <summary>
    /// True while an animation is running; run only refreshes the UI while it is set, and refreshUI
    /// clears it once the animation is complete.
    /// </summary>
    private bool changed = true;
    
    private Text text;
    private Image image;
    
    public RegionResource(int value, int maxValue) {
        this.value = value;
        this.uiValue = value;
        this.maxValue = maxValue;
    }
    
    public void setUIObjects(string subPath, Transform panelTransform, bool withImage) {
        text = panelTransform.Find(subPath + "/Number").GetComponent<Text>();
        if (withImage) {
            image = panelTransform.Find(subPath + "/Fill").GetComponent<Image>();
        }

        changed = false; //para fazer a alteração imediata da UI.
        setResource(uiValue);
    }
    
    public bool run() {
        if (changed == false) {
            return false;
        }
        
        refreshUI();
        
        return changed;
    }

    public int getValue() {
        return this.value;
    }
    public int getMaxValue() {
        return this.maxValue;
    }
    public void setMaxValue(int maxValue) {
        this.maxValue = maxValue;
        // With no animation running, redraw at once so the fill ratio uses the new maximum; during
        // an animation the next refreshUI picks it up.
        if (changed == false) {
            this.setResource(this.value);
        }
    }
    
    public void addValue(int addValue, bool skipAnim) {
        if (addValue == 0) {
            return;
        }
        
        int newValue = this.value + addValue;
        // Throws only when the sum crosses from non-negative to negative, e.g. value 3 plus -5
        // gives -2. A value that is already negative may keep falling.
        if (newValue < 0 && this.value >= 0) {
            throw new SystemException("Negative value");
        }
        // Gains stop at the cap and losses are never capped. With value 80, max 100 and +30, 110
        // is not below 100, so it becomes Math.Max(100, 80) = 100. A value already above max (120)
        // stays at 120, and the method returns with no change.
        newValue = (newValue < maxValue || addValue < 0 ? newValue : Math.Max(maxValue, this.value));
        if (this.value == newValue) {
            return;
        }
        
        if (skipAnim) {
            this.uiValue = newValue;
        } else {
            // If an animation is midway, the point currently shown becomes the new start, so the
            // display does not jump back before moving to the new target.
            if (changed) {
                float perc = deltaTime / animationSeconds;
                this.uiValue = lerp(perc);
                deltaTime = 0;
            } else {
                changed = true;
            }
            // Duration is 0.1 s per unit, capped at 1 s. Adding 4 animates over 0.4 s, and adding
            // 25 over 1 s.
            if (Mathf.Abs(addValue) >= 10) {
                this.animationSeconds = 1f;
            } else {
                this.animationSeconds = Mathf.Abs(addValue) * 0.1f;
            }
        }
        this.value = newValue;
        
        this.refreshUI();
    }

    private void refreshUI() {
        deltaTime += Time.deltaTime;
        float perc = deltaTime / animationSeconds;

        if (perc < 1f) {//animação em andamento
            this.setResource(lerp(perc));
        } else {
            changed = false;
            this.deltaTime = 0;
            this.uiValue = this.value;
            this.setResource(this.uiValue);
        }
    }
    
    private int lerp(float perc) {
        // The step is truncated toward zero. With uiValue 20, value 50 and perc 0.5, this gives 20
        // + (int)15 = 35.
        return this.uiValue + (int) ((this.value - this.uiValue) * perc);
    }
    
    private void setResource(int value) {
        if (text != null) {
            text.text = NumberUtils.format(value);
        }
        if (image != null) {
            // An exact match is drawn as full directly, which also covers a maxValue of zero with
            // a value of zero.
            if (value == maxValue) {
                image.fillAmount = 1f;
            } else {
                image.fillAmount = (float) value / maxValue;
            }
        }
    }

}
