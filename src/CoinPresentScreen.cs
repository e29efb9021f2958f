/*
 * Runs the present-opening screen. It hides the player vehicle, lets one button first open a
 * present and then leave, awards coins, and routes to the prize or game-over screen.
 * CollectPresent starts the present's Open animation. OpenPresent is not called within this class;
 * the present's AE_SendMessage is pointed at this object. The collecting and collected flags turn
 * the same button into a two-step control.
 */
using UnityEngine;
using UnityEngine.UI;

public class CoinPresentScreen : MonoBehaviour
{
    Transform rewardBanner;
    Transform prizeBanner;
    Animator presentAnim;
    public GameObject coinPresentObj;
    bool collecting = false;
    bool collected = false;
    GameObject present;
    Transform blingPoint;
    Transform coinIcon;
    OscillatingMover coinScaler;
    Button backButton;

    void Awake()
    {
        rewardBanner = transform.Find("RewardBanner");
        backButton = transform.Find("OpenPresent").GetComponent<Button>();
        backButton.interactable = true;
        backButton.onClick.AddListener(() => CollectPresent());
        prizeBanner = transform.Find("PrizeBanner");
        // This button is reached when the coin total after an award is 200 or more. It restores
        // the distances hidden in OnEnable and removes the present before moving to the prize
        // screen.
        prizeBanner.Find("Root/Button").GetComponent<Button>().onClick.AddListener(() => { 
            CommonScreen.instance.ToggleDistances(true);
            HUDManager.instance.GoToScreen(HUDManager.Screen.Prize );
            Destroy(present);
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
        });
        present = Instantiate(coinPresentObj);
        present.GetComponentInChildren<AE_SendMessage>().reciever = this.gameObject;
        presentAnim = present.GetComponentInChildren<Animator>();
        blingPoint = transform.Find("BlingPoint");
        coinIcon = transform.Find("Coin");
        coinScaler = coinIcon.GetComponent<OscillatingMover>();
    }

    void OnEnable()
    {
        if (GameManager.instance.playerVehicle.gameObject != null) {
			GameManager.instance.playerVehicle.gameObject.SetActive(false);
		}
        CommonScreen.instance.ToggleDistances(false);
        Gamepad.SetFirstButtonForNavigation(backButton );
        Fader.instance.FadeIn(0.2f, false);
    }

    public void CollectPresent()
    {
        // Disabled on every press. Only the reward-banner branch of OpenPresent enables it again.
        backButton.interactable = false;
        // Presses during the opening animation are ignored.
        if(collecting)
            return;
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select );
        if(collected){
            CommonScreen.instance.ToggleDistances(true);
            HUDManager.instance.GoToScreen(HUDManager.Screen.GameOver);
            Destroy(present);
            return;
        }
        collecting = true;
        present.transform.Find("Audio").GetComponent<AudioSource>().Play();
        presentAnim.SetTrigger("Open");
    }
    
    void OpenPresent()
    {
        collecting = false;
        collected = true;
        int coins;
        // The first present always pays 200. After that, a roll below 0.6 gives 100, a roll from
        // 0.6 to 0.9 gives 150, and anything higher gives 200. That is 60, 30 and 10 percent,
        // averaging 125 coins.
        if(GameData.GetPresentsCollected()==0)
        {
            coins = 200;
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.PresentAwardLarge );
        } else 
        {
            float roll = UnityEngine.Random.value;
            if(roll < .6f)
            {
                coins = 100;
                AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.PresentAwardMedium );
            } else if(roll < .9f)
            {
                coins = 150;
                AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.PresentAwardMedium);
            } else
            {
                coins = 200;
                AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.PresentAwardLarge);
            }
        }
        coinIcon.gameObject.SetActive(true);
        StartCoroutine(AnimateCoinIn());
        coinIcon.GetComponentInChildren<Text>().text = coins.ToString();
        CoinBlinger.instance.SpawnBling(CoinBlinger.instance.canvasRect.InverseTransformPoint(blingPoint.position), coins);
        GameData.AddPresentCoins(coins);
        GameData.SetPresentCollected();
        GameData.Save(false);
        Analytics.PresentCollected(coins);
        
        // A total of 200 or more leads to the prize banner; for example, 120 held plus a 100
        // present gives 220. Otherwise the reward text shows and the back button works again, now
        // leading to game over.
        if(GameData.GetTotalCoinCount() >= 200)
        {
            prizeBanner.gameObject.SetActive(true);
            Gamepad.SetFirstButtonForNavigation(prizeBanner.Find("Root/Button").GetComponent<Button>());
        } else {
            rewardBanner.Find("Root/Text").GetComponent<Text>().text = Translation.Format("gameoverscreen.bling", coins);
            rewardBanner.gameObject.SetActive(true);
            backButton.interactable = true;
        }
    }
    
    System.Collections.IEnumerator AnimateCoinIn()
    {
        float duration = .25f;
        float elapse = 0;
        float progress = 0;
        
        // The scale set in the editor is kept as the target, and the icon grows from zero to it
        // over 0.25 seconds.
        Vector3 finalValue = coinIcon.localScale;
        
        coinIcon.localScale = Vector3.zero;
        while(progress<1)
        {
            elapse += Time.deltaTime;
            progress = elapse/duration;
            coinIcon.localScale = Vector3.Slerp(Vector3.zero, finalValue, progress );   
            yield return null;
        }
        // Progress can pass 1 on the last frame, so the exact scale is set before the oscillation
        // starts from it.
        coinIcon.localScale = finalValue;
        coinScaler.enabled = true;
    }
    
}
