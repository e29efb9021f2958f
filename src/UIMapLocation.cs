/*
 * Drives one location on a world map: a pin image and a matching map plate, with an optional
 * progression line and a completion label. Initialize looks up the location's theme entry by
 * themeMapLocation, fetches the plate, gives the pin its own material copy and starts an
 * asynchronous pin load that sets bReady. ScaleIn then runs a coroutine that waits for bReady,
 * pops the plate and pin in, and fades them to the stored saturation. Saturation and selection set
 * before that finishes are only stored, then applied once finishedScaling turns true. Enabling or
 * disabling resets everything to hidden and unscaled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UI = UnityEngine.UI;

public class UIMapLocation : MonoBehaviour {
    static public int imagesLoading = 0;

    private static Dictionary<string, byte[]> data = new Dictionary<string, byte[]>();

    private UI.Text locationCompletionTxt;
    public string themeMapLocation = string.Empty;
    private TweenScale locationIconSelectedTween;

    [NonSerialized]
    public FilledPath2D progressionLine;

    private UI.Button button;
    private WorldMapRig.MapPlate mapPlate;
    private Color solidColor;
    private Color desaturatedColor;
    private UI.Image pinImage;
    private Material pinMaterial;
    private int databaseIdx;

    private bool bReady;
    private bool bAwake;

    private float saturation;
    private bool selected;
    public Vector3 pinPosition{
        get{
            return pinImage.transform.position;
        }
    }
    public Vector3 position{
        get{
            return pinImage.transform.position;
        }
    }
    /// <summary>
    /// Guarded by bAwake so Initialize can call it again without repeating the lookups.
    /// </summary>
    public void Awake(){
        if(bAwake){

            return;
        }
        pinImage = transform.Get<UI.Image>("Icon");
        locationCompletionTxt = pinImage.Get<UI.Text>("Completion");
        locationCompletionTxt.SetActiveContent(null);
        locationIconSelectedTween = pinImage.Get<TweenScale>(null);
        bAwake = true;
    }
    public void Initialize(Action onClick){
        Awake();
        var path = transform.Find("Progression");
        if ((bool)path) {
            progressionLine = path.Get<FilledPath2D>();
        }

        button = pinImage.Get<UI.Button>();
        button.Set(() => {
            onClick();
        });
        pinImage.enabled = false;

        var location = System.Array.Find(ThemeMapDatabase.instance.content, iter => iter.id == themeMapLocation);

        databaseIdx = ThemeMapDatabase.instance.GetMapIndex(location.theme);
        solidColor = location.mapPlateColor;
        // Makes a grey from the average of the plate colour's channels, so (0.9, 0.6, 0.3) gives
        // 0.6 on every channel.
        var v = (solidColor.r + solidColor.g + solidColor.b) * 0.3333333f;
        desaturatedColor = new Color(v, v, v);

        mapPlate = WorldMapRig.instance.GetPlateObj(databaseIdx);

        // Copies the material so that setting _Saturation changes only this pin.
        pinMaterial = new Material(pinImage.material);
        pinImage.material = pinMaterial;

        mapPlate.SetScale(0f);
        finishedScaling = false;
        if (progressionLine != null) {
            progressionLine.gameObject.SetActive(true);
        }

        location.LoadPin((spr) => {
            // The load may finish after this component is destroyed; Unity's null comparison
            // catches that case.
            if(this == null) {
                return;
            }
            pinImage.sprite = spr;
            pinImage.enabled = true;
            // Moves the pin under the shared pins container, keeping its world position, and hides
            // it at zero scale until ScaleIn.
            pinImage.transform.SetParent(WorldMap.instance.locationPins, true);
            pinImage.transform.localScale = Vector3.zero;
            bReady = true;

        });
    }
    

    public bool finishedScaling{ get; private set; }

    /// <summary>
    /// Waits for the pin to load, then raises saturation from 0 to 1 over about half a second.
    /// </summary>
    IEnumerator UnlockArea(){
        while (!bReady){
            yield return null;
        }
        float counter = 0;
        while (counter < 1){
            SetSaturation(counter);
            counter += Time.deltaTime * 2;
            yield return null;
        }
        SetSaturation(1);
    }

    IEnumerator ScaleInPlate(int selected){
        while (!bReady) { 
            yield return null;
        }
        ApplySaturation(1);
        SetScale(0);
        pinImage.enabled = true;
        // Staggers plates by distance from the selected index: index 5 with selected 2 waits 0.3
        // seconds.
        yield return new WaitForSeconds(0.1f * Mathf.Abs(databaseIdx - selected));
        var evalTimer = 0f;
        // Pops in along the curve over about a quarter second, holds for half a second, then fades
        // from full colour to the stored saturation in about a sixth of a second.
        while (evalTimer < 1){
            SetScale(WorldMap.instance.platePopInCurve.Evaluate(evalTimer));
            evalTimer += Time.deltaTime * 4;
            yield return null;
        }

        SetScale(1);

        yield return new WaitForSeconds(0.5f);

        evalTimer = 0;
        while (evalTimer < 1){
            ApplySaturation(Mathf.Lerp(1, saturation, evalTimer));
            evalTimer += Time.deltaTime * 6;
            yield return null;
        }
        ApplySaturation(saturation);
        finishedScaling = true;
        SetSelected(this.selected);
    }
    public void SetScale(float scale){
        mapPlate.SetScale(scale);
        var scaleVec = new Vector3(scale, scale, scale);
        pinImage.transform.localScale = scaleVec;
    }
    /// <summary>
    /// Always stores the value but applies it only after scale-in, since ScaleInPlate sets the
    /// colour itself until then and applies the stored value at its end.
    /// </summary>
    public void SetSaturation(float value){
        saturation = value;
        if (finishedScaling){
            ApplySaturation(saturation);
        }
    }
    private void ApplySaturation(float value){
        // Value 0 maps to a quarter of the way to the plate colour and 0.15 pin saturation; value
        // 1 gives full colour on both.
        mapPlate.SetColor(Color.Lerp(desaturatedColor, solidColor, Mathf.Lerp(.25f, 1, value))); // won't be saturaion 1 because it'd be too white
        pinMaterial.SetFloat("_Saturation", Mathf.Lerp(.15f, 1, value)); // won't be saturaion 0 because it'd be semi-transparent
        
    }
    public void SetProgression(float value){
        if (progressionLine){
            progressionLine.SetFill(value);
        }
    }
    public void SetLocked(bool locked, bool newUnlock){
        if (locked){
            SetSaturation(0);
        }            
        else if (newUnlock){
            StartCoroutine(UnlockArea());
        }
        else {
            SetSaturation(1);
        }
    }
    public void SetLabel(string value){
        locationCompletionTxt.SetActiveContent(value);
    }
    public void SetSelected(bool on){
        selected = on;
        if (finishedScaling){
            if (on){
                locationIconSelectedTween.mode = TweenMode.PingPong;
                locationIconSelectedTween.Play();
            }
            else{
                locationIconSelectedTween.mode = TweenMode.Once;
            }
        }
    }
    public void EnableInteraction(bool on){
        if (button != null){
            button.interactable = on;
        }
    }
    public void ScaleIn(int selected){
        StartCoroutine(ScaleInPlate(selected));
    }

    public void OnEnable(){
        Reset();
    }

    void OnDisable(){
        Reset();
        locationIconSelectedTween.mode = TweenMode.Once;
        locationIconSelectedTween.Stop();
    }

    /// <summary>
    /// Returns to the hidden, unscaled state and clears finishedScaling, so saturation and
    /// selection are held until the next ScaleIn.
    /// </summary>
    void Reset(){
        if(gameObject == null) {
            return;
        }
        if (mapPlate != null){
            SetScale(0);
        }
        if (pinImage != null){
            pinImage.enabled = false;
        }
        if (locationCompletionTxt != null){
            locationCompletionTxt.SetActiveContent(null);
        }
        finishedScaling = false;
    }
}
