using UnityEngine;

//placed on the parent grandparent object of a balloon prop
//this allows us to easily get the shadow transform of the balloon prop in order to disable it too

//this is still less work than re-rigging the balloon prop
public class SpecialPrize : MonoBehaviour
{
    DestructibleProp destructibleProp;
    
    //DDQ callback functions
    public static System.Func<int> onGetEligibility;
    public static System.Action<bool> onSetEligibility;

    void Awake()
    {
        destructibleProp = GetComponent<DestructibleProp>();

        if (!bInitedStaticFunctions)
        {
            // Added once for all instances, as a static handler.
            GameManager.onBeforeWorldBuilder += ResetForRun;//if you die, don't be penalized -- allow them to have a shot again
            bInitedStaticFunctions = true;
        }

        //Don't need to do this in OnEnable - Map won't change
        currentMapIndex = ThemeMapDatabase.instance.GetMapIndex(ThemeInfoSet.instance.data[ThemeInfo.currentIndex]);
    }

    //Placed here so that mesh is destroyed AFTER DestructibleProp has finished explosion callback
    void OnEnable()
    {
        //Hack: Ensure that SecretPrize is a child of RandomProp
        if (gameObject.GetComponentInParent<RandomProp>() != null)
        {
            // Only props under a RandomProp take part; others stay as they are.
            if (GetEligibleSpecialPrize())
            {
                destructibleProp.onDestructCallback += OnDestruct;
                destructibleProp.onShotCallback += OnShot;
                SetActive(true);
            }
            else//make sure we disable the shadow as well
            {
                SetActive(false);
            }
        }
    }

    void SetActive(bool setter)
    {
        gameObject.SetActive(setter);

        // Assumes a grandparent exists; its "Shadow" child is toggled with the balloon.
        Transform shadow = transform.parent.parent.Find("Shadow");
        if (shadow)
        {
            shadow.gameObject.SetActive(setter);
        }
    }

    void OnDestruct()
    {
        SetCollectedPrize();
    }

    void OnShot()
    {
        SetCollectedPrize();
    }

    //static variables

    //whether or not the secret prize mechanics are apply to this theme / map
    static bool bUsingSpecialPrizes = false;

    //if we just collected one ANYWHERE
    static bool bCollectedSpecialPrize = false;

    //if we collected one on this run
    static bool bHasCollectedSpecialPrize = false;

    static int currentMapIndex = -1;

    static System.Random rng = new System.Random();

    public static void SetCollectedPrize()
    {
        // bCollectedSpecialPrize is read once by GetCollectedPrize; bHasCollectedSpecialPrize
        // blocks more prizes this run.
        bCollectedSpecialPrize = true;
        bHasCollectedSpecialPrize = true;

        //just for fun
        GameManager.instance.playerVehicle.Explode();
    }

    static bool bInitedStaticFunctions = false;

    /// <summary>
    /// Read-and-clear: only the first call after a collect returns true.
    /// </summary>
    public static bool GetCollectedPrize()
    {
        bool tempCollectedSpecialPrize = bCollectedSpecialPrize;

        bCollectedSpecialPrize = false;

        return tempCollectedSpecialPrize;
    }

    //reset variables on death/reload
    public static void ResetForRun()
    {
        //reset bUsingSpecialPrizes and bCollectedSpecialPrize
        bUsingSpecialPrizes = ThemeMapDatabase.instance.ThemeEligibleForSecretPrize(currentMapIndex);

        bCollectedSpecialPrize = false;

        // A revive keeps the collected flag, so a revived run cannot win a second prize.
        if ( !BrakesReplayManager.instance.revived )
        {
            bHasCollectedSpecialPrize = false;
        }
    }

    /// <summary>
    /// Callbacks return -1 when no decision is stored, else 1 for eligible; the roll is then stored
    /// so it is made once per decision.
    /// </summary>
    public static bool GetEligibleSpecialPrize()
    {
        if (onGetEligibility != null && onSetEligibility != null)
        {
            int eligibilityResult = onGetEligibility();

            if (eligibilityResult == -1)
            {
                bool eligibility = CalculateEligibleSpecialPrize();
                onSetEligibility(eligibility);
                return eligibility;
            }
            else
            {
                // Any value besides -1 and 1 counts as not eligible.
                return eligibilityResult == 1 ? true : false;
            }
        }
        else
        {
            return CalculateEligibleSpecialPrize();
        }
    }

    /// <summary>
    /// The random roll is checked last, so rng advances only when the other conditions hold.
    /// </summary>
    static bool CalculateEligibleSpecialPrize()
    {
        return ( bUsingSpecialPrizes
            && !bCollectedSpecialPrize
            && !bHasCollectedSpecialPrize
            && (rng.NextDouble() < ThemeMapDatabase.instance.GetSecretUnlockChance(currentMapIndex)) );
    }
}
