/*
 * Displays one item of a pack screen. Awake looks up child UI parts by fixed names, and Show fills
 * them from a PackScreen.PackItem and stores the callback that the child button invokes. Show
 * depends on Awake having run, because it writes through the cached references. The type icon is
 * taken from itemTypes by the item's type, and the label passes through a name mapping. Only the
 * special-ability child whose name matches is shown, and the bonus-coins badge is hidden when its
 * value is zero.
 */
using UnityEngine;
using UnityEngine.UI;

using Unity;

public class PackScreenItem : MonoBehaviour
{
    [System.NonSerialized] public Button button;

    private Image itemImg;
    private Image itemIcon;

    private GameObject bonusCoinsObj;
    private Text bonusCoinsTxt;
    /// <summary>
    /// The setter hides the badge when the value is "0" and otherwise shows it with a leading plus,
    /// so 25 becomes "+25". A hidden badge keeps its old text, and the getter returns the shown
    /// text including the plus.
    /// </summary>
    private string bonusCoins
    {
        get { return bonusCoinsTxt.text; }
        set
        {
            bonusCoinsObj.SetActive(value != "0");
            if (!bonusCoinsObj.activeSelf)
            {
                return;
            }
            
            bonusCoinsTxt.text = "+" + value;
        }
    }

    /// <summary>
    /// Indexed by the numeric value of PackItem.type, so its order must follow that enum.
    /// </summary>
    public Sprite[] itemTypes;
    /// <summary>
    /// Awake replaces this with the children of SpecialAbility/Icons in hierarchy order, and Show
    /// compares their object names to the item's ability string.
    /// </summary>
    public GameObject[] specialAbilities;

    private GameObject specialAbility;

    private Text itemName;

    private System.Action onSelect;

    private Image itemBorder;
    private Image itemBG;

    void Awake()
    {
        // The first Button found on this object or its children; its click is routed to OnSelect.
        button = transform.GetComponentInChildren<Button>();
        button.onClick.AddListener(OnSelect);
        
        itemImg = transform.Find("ItemRender").GetComponent<Image>();
        itemIcon = transform.Find("Icon").GetComponent<Image>();

        itemName = transform.Find("Name").GetComponent<Text>();

        specialAbility = transform.Find("SpecialAbility").gameObject;
        Transform icons = transform.Find("SpecialAbility/Icons");
        specialAbilities = new GameObject[icons.childCount];

        for (int i = 0; i < specialAbilities.Length; i++)
        {
            specialAbilities[i] = icons.GetChild(i).gameObject;
        }

        bonusCoinsObj = transform.Find("BonusCoins").gameObject;
        bonusCoinsTxt = bonusCoinsObj.GetComponentInChildren<Text>();
    }

    public void Show(PackScreen.PackItem data, System.Action onPress)
    {
        onSelect = onPress;

        itemImg.sprite = data.itemImage;
        itemIcon.sprite = itemTypes[(int)data.type];

        itemName.text = ChineizationMotorcycle(data.label);

        // The string "None" hides the whole special-ability block and leaves the icon children as
        // they were.
        specialAbility.SetActive(data.specialAbility != "None");
        if (specialAbility.activeSelf)
        {
            foreach (GameObject obj in specialAbilities)
            {
                // If a child's name equals the ability string, only that icon stays visible; if
                // none matches, all icons are hidden while the block itself stays shown.
                obj.SetActive(obj.name == data.specialAbility);
            }
        }

        bonusCoins = data.bonusCoins.ToString();
    }

    public void ReskinItem(Sprite sprite)
    {
        itemBorder.sprite = sprite;
        itemBG.sprite = sprite;
    }

    /// <summary>
    /// Invokes the callback stored by the latest Show; a click before any Show does nothing.
    /// </summary>
    void OnSelect()
    {
        if (onSelect != null)
            onSelect();
    }


    /// <summary>
    /// Exact matches on the listed labels return a fixed replacement string, and any other label
    /// containing "Helper" gets one shared replacement. Every other label comes back unchanged.
    /// </summary>
    private string ChineizationMotorcycle(string name=null)
    {
        if(name.Equals("The Miller"))
            name = "米勒";
        else if (name.Equals("The Sprint"))
            name = "全迈";
        else if (name.Equals("The Crowbar"))
            name = "库巴";
        else if (name.Equals("The Graverobber"))
            name = "快德利";
        else if (name.Equals("The Megola"))
            name = "迈格拉";
        else if (name.Equals("The Hog"))
            name = "奥格";
        else if (name.Equals("The Reynolds"))
            name = "雷诺";
        else if (name.Equals("The Striker"))
            name = "前锋";
        else if (name.Equals("The Roczen"))
            name = "洛肯";
        else if (name.Equals("The Tribe"))
            name = "贝克";
        else if (name.Equals("The Mecha"))
            name = "机甲";
        else if (name.Equals("The Senpai"))
            name = "森派";
        else if (name.Contains("Helper"))
            name = "卡麦";

        return name;
    }
}
