/*
 * Static helpers shared by the game's UI and rendering code. init() loads icon sprites, a
 * grayscale material, two structure canvas prefabs and the ships atlas from Resources, and
 * resolves the sorting layer IDs into static fields. It must run before any of those fields or
 * getShipsAtlas() are read, because until then they hold null or 0. The defense atlas is
 * different: it loads itself on first use. The remaining helpers drive metric bars and tab groups
 * built from a fixed child-name layout, fetch numbered sprites from atlases, hash strings, and
 * filter characters typed into text fields.
 */
using System;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using UnityEngine.U2D;

public static class General
{
    public static class Scenario { public const int Loading = 0; }

    public static Sprite metalIcon, diamondIcon, zionIcon, rubitIcon, robotIcon, armorIcon, powerIcon, spaceIcon, upgradingSprite, workingSprite, cleaningSprite, repairingSprite, collectSprite;
    public static Material grayScale;
    public static GameObject structureCanvasCollect;
    public static GameObject structureCanvasInfo;

    // Sorting Layers
    public static int SORT_LAYER_DEFAULT;
    public static int SORT_LAYER_MOVING;
    public static int SORT_LAYER_SHOTS;
    public static int SORT_LAYER_SHIPS_XS;
    public static int SORT_LAYER_SHIPS_S;
    public static int SORT_LAYER_SHIPS_M;
    public static int SORT_LAYER_SHIPS_L;
    public static int SORT_LAYER_SHIPS_MS;
    public static int SORT_LAYER_UPPER;

    /// <summary>
    /// Fills every cached asset field except defenseGeneralAtlas. The sorting layer fields are
    /// resolved once by name so that callers can compare IDs without looking up strings each time.
    /// </summary>
    public static void init()
    {
        metalIcon = Resources.Load<Sprite>("Icons/metal");
        diamondIcon = Resources.Load<Sprite>("Icons/diamond");
        zionIcon = Resources.Load<Sprite>("Icons/zion");
        rubitIcon = Resources.Load<Sprite>("Icons/rubit");
        robotIcon = Resources.Load<Sprite>("Icons/icon-robot");
        armorIcon = Resources.Load<Sprite>("Icons/armor");
        powerIcon = Resources.Load<Sprite>("Icons/power");
        spaceIcon = Resources.Load<Sprite>("Icons/space");
        upgradingSprite = Resources.Load<Sprite>("Icons/upgrading");
        workingSprite = Resources.Load<Sprite>("Icons/working");
        repairingSprite = Resources.Load<Sprite>("Icons/repairing");
        cleaningSprite = Resources.Load<Sprite>("Icons/cleaning");
        collectSprite = Resources.Load<Sprite>("Region/res-collect");
        // Materials
        grayScale = Resources.Load<Material>("Utils/GrayScaleMaterial");
        // Prefabs
        structureCanvasCollect = (GameObject)Resources.Load("Prefabs/StructureCanvasCollect");
        structureCanvasInfo = (GameObject)Resources.Load("Prefabs/StructureCanvasInfo");
        shipsAtlas = Resources.Load<SpriteAtlas>("Hangar/ShipsAtlas");

        // Init sorting layers
        SORT_LAYER_DEFAULT = SortingLayer.NameToID("Default");
        SORT_LAYER_MOVING = SortingLayer.NameToID("Moving");
        SORT_LAYER_SHOTS = SortingLayer.NameToID("Shots");
        SORT_LAYER_SHIPS_XS = SortingLayer.NameToID("Ships XS");
        SORT_LAYER_SHIPS_S = SortingLayer.NameToID("Ships S");
        SORT_LAYER_SHIPS_M = SortingLayer.NameToID("Ships M");
        SORT_LAYER_SHIPS_L = SortingLayer.NameToID("Ships L");
        SORT_LAYER_SHIPS_MS = SortingLayer.NameToID("MS Ship");
        SORT_LAYER_UPPER = SortingLayer.NameToID("Upper");
    }

    /// <summary>
    /// Keys are matched exactly and are case-sensitive. Only the eight resource and stat names have
    /// a case, so a key such as "upgrading" or "Metal" returns null. The status sprites are reached
    /// only through their fields.
    /// </summary>
    public static Sprite getIcon (string key)
    {
        switch (key)
        {
            case "metal":
                return metalIcon;
            case "diamond":
                return diamondIcon;
            case "zion":
                return zionIcon;
            case "armor":
                return armorIcon;
            case "rubit":
                return rubitIcon;
            case "robot":
                return robotIcon;
            case "power":
                return powerIcon;
            case "space":
                return spaceIcon;
            default:
                return null;
        }
    }

    /**
     * Set Alpha = 1
     */
    public static void clearAlpha (Image image)
    {
        Color newColor = image.color;
        newColor.a = 1;
        image.color = newColor;
    }

    /// <summary>
    /// Maps speed onto the bar's [0, 1] scale, with 1.8 at the empty end and 4.0 at the full end.
    /// For example, speed 2.9 gives (2.9 - 1.8) / 2.2 = 0.5.
    /// </summary>
    public static void setSpeedMetricBar(Transform metricBar, float speed)
    {
        setMetricBar(metricBar, (speed - 1.8f) / 2.2f);
    }

    /// <summary>
    /// Range 3.5 maps to 0 and 16 maps to 1. For example, range 9.75 gives 6.25 / 12.5 = 0.5.
    /// </summary>
    public static void setRangeMetricBar(Transform metricBar, float range)
    {
        setMetricBar(metricBar, (range - 3.5f) / (16 - 3.5f));
    }

    /**
     * Percentage must be a values between [0, 1]
     */
    public static void setMetricBar(Transform metricBar, float percentage)
    {
        int childCount = metricBar.childCount;
        // One segment is always lit, even at 0. The remaining childCount - 1 segments are scaled
        // by the percentage. With 5 children and 0.5 this gives 1 + RoundToInt(2) = 3 bright
        // segments and 2 faint ones.
        int coloredChildCount = 1 + Mathf.RoundToInt(percentage * (childCount - 1));

        for (int i = 0; i < childCount; i++)
        {
            // Each child must carry an Image component. Lit segments get alpha 0.8 and unlit
            // segments get alpha 0.2.
            if (i < coloredChildCount)
                metricBar.GetChild(i).GetComponent<Image>().color = UIColor.getAlpha(0.8f);
            else
                metricBar.GetChild(i).GetComponent<Image>().color = UIColor.getAlpha(0.2f);

        }
    }

    public static Sprite getDefenseLevelSprite(int index)
    {
        // The atlas holds level sprites named "level-sprite_" followed by the index, so index 2
        // looks up "level-sprite_2".
        return getSprite(getDefenseGeneralAtlas(), "level-sprite_" + index);
    }
    /**
     * Apply a material in all sub Images Recursivelly
     */
    public static void setMaterialInChildren(Transform tParent, Material material)
    {
        // GetComponentsInChildren includes the parent's own Image, if it has one.
        setMaterial(tParent.GetComponentsInChildren<Image>(), material);
    }

    public static void setMaterial(Image[] images, Material material)
    {
        foreach (Image image in images)
        {
            image.material = material;
        }
    }

    public static string getMD5(string str)
    {
        using (MD5 md5 = MD5.Create())
        {
            // The string is encoded as ASCII bytes before hashing. The digest is returned as 32
            // lowercase hex characters with no separators.
            byte[] bytes = md5.ComputeHash(new System.Text.ASCIIEncoding().GetBytes(str));
            return BitConverter.ToString(bytes).Replace("-", String.Empty).ToLowerInvariant();
        }
    }

    /// <summary>
    /// Tabs are siblings under one parent. A tab counts as open when its "Active Image" child is
    /// active. If the clicked tab is already the open one, it is not closed first, so it simply
    /// stays open.
    /// </summary>
    public static void openTab(Transform tab)
    {
        Transform selectedTab = getTabSelected(tab.parent);
        if (selectedTab != null && selectedTab.GetSiblingIndex() != tab.GetSiblingIndex())
        {
            setTabStatus(selectedTab, false);
        }

        setTabStatus(tab, true);
    }

    static bool isTabActive(Transform tab)
    {
        return tab.Find("Active Image").gameObject.activeSelf;
    }

    /// <summary>
    /// Returns the first sibling whose "Active Image" is active, or null when none is.
    /// </summary>
    static Transform getTabSelected(Transform tabs)
    {
        foreach (Transform tab in tabs)
        {
            if (isTabActive(tab))
                return tab;
        }

        return null;
    }

    /// <summary>
    /// Expects each tab to have a Text component and children named "Active Image" and "Link
    /// Image". The content panel is the child of "Contents", two levels up, at the same sibling
    /// index as the tab. Tabs that have no matching panel only change their own look.
    /// </summary>
    static void setTabStatus(Transform tab, bool active)
    {
        Text text = tab.GetComponent<Text>();
        text.color = active ? UIColor.CYAN : UIColor.CYAN_FADED;
        tab.Find("Active Image").gameObject.SetActive(active);
        tab.Find("Link Image").gameObject.SetActive(!active);

        Transform contents = tab.parent.parent.Find("Contents");
        if (contents.childCount > tab.GetSiblingIndex())
        {
            contents.GetChild(tab.GetSiblingIndex()).gameObject.SetActive(active);
        }
    }

    /// <summary>
    /// Closes every tab in the group, including its panel, so afterwards no tab is open until
    /// openTab is called.
    /// </summary>
    public static void resetTabs(Transform tabs)
    {
        foreach (Transform tab in tabs)
        {
            setTabStatus(tab, false);
        }
    }

    public static Sprite[] getSprites(SpriteAtlas atlas, string name)
    {
        return getSprites(atlas, name, 9);
    }
    /// <summary>
    /// Builds names with a zero-based suffix. For example, name "ship" with count 3 looks up
    /// "ship_0", "ship_1" and "ship_2". Any frame that is missing from the atlas leaves its slot as
    /// whatever GetSprite returns.
    /// </summary>
    public static Sprite[] getSprites(SpriteAtlas atlas, string name, int count)
    {
        Sprite[] sprites = new Sprite[count];

        for (int i = 0; i < count; i++)
        {
            sprites[i] = getSprite(atlas, name + "_" + i);
        }

        return sprites;
    }

    public static Sprite getSprite(SpriteAtlas atlas, string name)
    {
        return atlas.GetSprite(name);
    }

    static SpriteAtlas defenseGeneralAtlas;
    public static SpriteAtlas getDefenseGeneralAtlas()
    {
        // Uses Unity's object truth test, so a null or destroyed atlas triggers a fresh load.
        if (!defenseGeneralAtlas)
        {
            defenseGeneralAtlas = Resources.Load<SpriteAtlas>("Defenses/DefensesGeneralAtlas");
        }
        return defenseGeneralAtlas;
    }

    static SpriteAtlas shipsAtlas;
    /// <summary>
    /// This getter does not load anything. It returns the atlas cached by init().
    /// </summary>
    public static SpriteAtlas getShipsAtlas()
    {
        return shipsAtlas;
    }

    /// <summary>
    /// The signature matches InputField's onValidateInput delegate, in which returning '\0' drops
    /// the typed character. Letters, decimal digits and the characters in the regex class pass.
    /// Surrogate halves are rejected, so characters outside the Basic Multilingual Plane never get
    /// in.
    /// </summary>
    public static char checkName(string text, int charIndex, char addedChar)
    {
        Regex regex = new Regex(@"[\p{L}\p{Nd}-_\u0020]");
        if (regex.IsMatch(addedChar.ToString()) && !char.IsSurrogate(addedChar))
        {
            return addedChar;
        }

        return '\0';
    }

    /// <summary>
    /// Accepts any character except surrogate halves and line breaks, which keeps the input on a
    /// single line.
    /// </summary>
    public static char checkText(string text, int charIndex, char addedChar)
    {
        if (
            !char.IsSurrogate(addedChar) &&
            addedChar != '\n' &&
            addedChar != '\r'
         )
        {
            return addedChar;
        }

        return '\0';
    }
}
