/*
 * Shows a daily bonus dialog in which the player picks one of four resources to collect. open
 * reads the bonus from the region, skips the dialog when there is nothing to give, and otherwise
 * lets the base class open it before refresh fills the league image and the option buttons. Each
 * collect handler credits only its own resource and then closes the dialog.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DailyBonusController : LazyModalBaseController
{
    private GameResources bonus;

    public override void open()
    {
        bonus = Region.instance.getDailyBonus();

        // A missing bonus or a total of zero leaves the dialog closed.
        if(bonus == null || bonus.sum() == 0)
        {
            return;
        }

        base.open();
        // The base class decides through canOpen whether the dialog actually opened, so refresh
        // runs only then.
        if(!canOpen)
        {
            return;
        }

        refresh();
    }

    protected override bool init()
    {
        section = SectionEnum.DAILY_BONUS;
        
        // This runs from the base class; the listeners are attached here and are not attached
        // again in refresh.
        setCloseEvent("Box/Close");

        ((Text)tPanel.Find("Box/Title").GetComponent(typeof(Text))).text = Language.get("dailyBonus.title");
        ((Text)tPanel.Find("Box/Text").GetComponent(typeof(Text))).text = Language.get("dailyBonus.text");

        Transform tOptions = tPanel.Find("Box/Options");
        
        setListener(tOptions.Find("Metal"), onCollectMetal);
        setListener(tOptions.Find("Diamond"), onCollectDiamond);
        setListener(tOptions.Find("Zion"), onCollectZion);
        setListener(tOptions.Find("Rubits"), onCollectRubits);

        return true;
    }

    private void refresh()
    {
        Image iLeague = (Image)tPanel.Find("Box/League").GetComponent(typeof(Image));

        iLeague.sprite = Region.instance.getLeague().getSprite();
        iLeague.SetNativeSize();

        Transform tOptions = tPanel.Find("Box/Options");

        setButton(tOptions.Find("Metal"), bonus.metal);
        setButton(tOptions.Find("Diamond"), bonus.diamond);
        setButton(tOptions.Find("Zion"), bonus.zion);
        setButton(tOptions.Find("Rubits"), bonus.rubits);
    }

    private void setButton(Transform tButton, int value)
    {
        // A resource with no amount hides its option, so only available choices can be clicked.
        tButton.gameObject.SetActive(value > 0);
        ((Text)tButton.Find("Text").GetComponent(typeof(Text))).text = NumberUtils.format(value);
    }
    
    public void onCollectMetal()
    {
        // This guard ignores clicks when the amount is zero.
        if(bonus.metal <= 0)
        {
            return;
        }

        // Only the chosen resource is credited, and the other amounts stay zero.
        Region.instance.addDailyBonus(new GameResources(bonus.metal, 0, 0), CollectedBonusEnum.METAL);
        close(true);
    }

    public void onCollectDiamond()
    {
        if(bonus.diamond <= 0)
        {
            return;
        }

        Region.instance.addDailyBonus(new GameResources(0, bonus.diamond, 0), CollectedBonusEnum.DIAMOND);
        close(true);
    }

    public void onCollectZion()
    {
        if(bonus.zion <= 0)
        {
            return;
        }

        Region.instance.addDailyBonus(new GameResources(0, 0, bonus.zion), CollectedBonusEnum.ZION);
        close(true);
    }

    public void onCollectRubits()
    {
        if(bonus.rubits <= 0)
        {
            return;
        }

        // Rubits take the fourth constructor argument, after metal, diamond and zion.
        Region.instance.addDailyBonus(new GameResources(0, 0, 0, bonus.rubits), CollectedBonusEnum.RUBITS);
        close(true);
    }

    public override void close(bool closeToRegion)
    {
        // This override only forwards to the base close.
        base.close(closeToRegion);
    }
}
