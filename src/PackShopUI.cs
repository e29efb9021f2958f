/*
 * Drives a carousel of purchasable packs. Setup runs once, from OnEnable if needed: it loads the
 * valid packs, wires the view button and the SnapListController, and shows a no-packs message when
 * the list is empty. packIndex is the shared selection: TryIndexCycle moves it within bounds,
 * UpdateItemPlate shows its title, and the preview rack reads packIndex plus drag progression to
 * place pack dioramas, which it asks for through GetItemObject. Clicking the focused item or the
 * view button opens the selected pack in allPacksScreen.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PackShopUI : MonoBehaviour
{
    public SnapListController dragInput;
    public ItemPreviewRack previewRack;
    public GameObject cameraRig;
    public GameObject packDiorama;

    private Text namePlate;
    private Button viewPackObj;

    private int packIndex = 0;
    private PurchasePacks.Pack[] packs;
    private PackPreviewObject packDisplay
    {
        get
        {
            // Entries are filled only when GetItemObject has been called for that index and are
            // null before.
            return packDisplays[packIndex];
        }
    }
    private PackPreviewObject[] packDisplays;

    public static int showThisPack = -1;
    private bool isTransacting = false;
    private bool inTransition = false;

    private bool setupComplete = false;

    public PurchaseStatus purchaseStatus;

    public AllPacksScreen allPacksScreen;
    public PackScreen packsScreen;

    public void Setup()
    {
        // Guards against wiring the button listener and the rack a second time.
        if (setupComplete)
        {
            return;
        }
        namePlate = transform.Find("Item/Text").GetComponent<Text>();
        packs = PurchasePacks.GetAllValidPacks();

        viewPackObj = transform.Find("ViewPack").GetComponent<Button>();
        viewPackObj.onClick.AddListener(LoadPackDetails);

        Initialize();

        setupComplete = true;

        GameObject noPacksMessage = transform.Find("NoPacks").gameObject;

        // SelectedPack is null only when packs is null or empty.
        bool hasPacks = (SelectedPack != null);

        namePlate.transform.parent.gameObject.SetActive(hasPacks);
        viewPackObj.gameObject.SetActive(hasPacks);
        noPacksMessage.SetActive(!hasPacks);
    }

    void OnEnable()
    {
        if (!setupComplete)
        {
            Setup();
        }
        // Each enable resets the selection to the first pack.
        packIndex = 0;

        if (SelectedPack == null)
        {
            previewRack.gameObject.SetActive(false);
        }
        else
        {
            previewRack.gameObject.SetActive(true);
            previewRack.SetItemFocus(packIndex);
        }
        cameraRig.SetActive(true);

        UpdateItemPlate();
    }


    void OnDisable()
    {
        cameraRig.SetActive(false);
        previewRack.gameObject.SetActive(false);
    }

    void Initialize()
    {
        packDisplays = new PackPreviewObject[packs.Length];

        previewRack.Initialize(GetSetProgression, GetItemObject);

        dragInput.onDirectionIncrement = TryIndexCycle;
        dragInput.onFocusClick = LoadPackDetails;
    }

    private float GetSetProgression()
    {
        // For example, packIndex 2 with drag progression 0.4 gives 2.4.
        return packIndex + dragInput.progression;
    }

    private Transform GetItemObject(int index)
    {
        // Indexes past the last pack yield null instead of a diorama.
        if (index >= packs.Length)
        {
            return null;
        }
        PackPreviewObject packPreview = GetPackPreviewObject(packs[index]);
        packPreview.gameObject.SetActive(true);
        packDisplays[index] = packPreview;

        return packPreview.transform;
    }

    public bool TryIndexCycle(int direction)
    {
        if (packs.Length == 0)
        {
            return false;
        }
        int oldIndex = packIndex;

        // The clamp keeps the index in range: with 3 packs at index 2, direction +1 stays at 2 and
        // returns false without updating the plate.
        packIndex = Mathf.Clamp(packIndex + direction, 0, packs.Length - 1);
        if (oldIndex == packIndex)
        {
            return false;
        }

        UpdateItemPlate();

        return true;
    }

    void UpdateItemPlate()
    {
        PurchasePacks.Pack pack = SelectedPack;
        
        if(pack == null)
        {
            return;
        }
        namePlate.text = pack.title;
    }

    private void LoadPackDetails()
    {
        PurchasePacks.Pack pack = SelectedPack;
        if(pack == null)
        {
            return;
        }
        allPacksScreen.GoToPack(pack.productID);
        
    }

    PurchasePacks.Pack SelectedPack
    {
        get
        {
            return packs == null || packs.Length == 0 ? null : packs[packIndex];
        }
    }

    public PackPreviewObject GetPackPreviewObject(PurchasePacks.Pack pack)
    {
        // Every call creates a new diorama instance and skins it for the given pack.
        GameObject packPreviewObject = Instantiate(packDiorama);
        PackPreviewObject packPreview = packPreviewObject.GetComponent<PackPreviewObject>();
        packPreview.Skin(pack);

        return packPreview;
    }
}
