/*
 * Shows one mission row: its name, description, icon, fill bar and percentage. Awake and SetValues
 * may happen in either order. Each sets its own flag, and the one that comes second calls
 * ApplyValues, so values are never written before the UI references exist.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionStub : MonoBehaviour
{
    private Text           nameTxt;
    private Text           descriptionTxt;
    private Text           progressTxt;
    private Image          missionImg;
    private Image          progressFillImg;
    public  string         id_;
    private string         name_;
    private string         description_;
    private float          completeness_;
    private string[]       rewards_;
    private int[]          qtys_;
    private Sprite         mission_;
    private bool           bInited;
    private bool           bSet;

    void Awake()
    {
        nameTxt = transform.Find("Text/Name").GetComponent<Text>();
        descriptionTxt = transform.Find("Text/Description").GetComponent<Text>();
        missionImg = transform.Find("Icon").GetComponent<Image>();
        progressFillImg = transform.Find("Progress/Color/Fill").GetComponent<Image>();
        progressTxt = transform.Find("Progress/Text").GetComponent<Text>();

        
        bInited = true;
        if (bSet)
        {
            ApplyValues();
        }
    }

    public void SetValues(string id, string name, string description, float completeness, string[] rewards, int[] qtys, Sprite mission)
    {
        id_ = id;
        name_ = name;
        description_ = description;
        completeness_ = completeness;
        rewards_ = rewards;
        qtys_ = qtys;
        mission_ = mission;
        bSet = true;

        // If Awake has not run yet, its own check of bSet will apply the values later.
        if (bInited)
        {
            ApplyValues();
        }
    }

    void ApplyValues()
    {
        progressFillImg.fillAmount = completeness_;
        // The percentage is truncated, not rounded: 0.999 shows "99%".
        progressTxt.text = (((int)(completeness_ * 100f)).ToString() + "%");
        nameTxt.text = name_;
        descriptionTxt.text = description_;
        // A null sprite keeps the icon already on the row.
        if (mission_ != null)
        {
            missionImg.sprite = mission_;
        }
    }
}
