/*
 * Shows the preview object that matches the selected crash effect and object trail, and hides the
 * others. Preview children are found by enum name: crash-effect child i uses value i+1 and trail
 * child i uses value i. Calls to UpdateState that arrive before Awake finishes only store the
 * values, and Awake then applies them.
 */
using UnityEngine;

public class CostumePropManager : MonoBehaviour {
	CrashEffect.Effect lastCE;
	ObjectTrail.Trail lastOT = ObjectTrail.Trail.None;
	
	GameObject[] CEPreviews;
	GameObject[] OTPreviews;

	bool bInited = false;
	// Use this for initialization
	void Awake () {
		// Any exception, such as a child whose name doesn't match, is logged and leaves bInited
		// false, so UpdateState keeps only storing values.
		try{
			Transform previewCE = this.transform.Find("CrashEffectsPreview");
			if(previewCE != null)
			{
				CEPreviews = new GameObject[previewCE.childCount];
			
				for(int i=0;i<previewCE.childCount;i++)
				{
					CrashEffect.Effect f = (CrashEffect.Effect)(i+1);
					string	CEName = f.ToString();
				
					CEPreviews[i] = previewCE.Find(CEName).gameObject;
				}
			}

			
			Transform previewOT = this.transform.Find("ObjectTrailPreview");
			if(previewOT != null)
			{
				OTPreviews = new GameObject[previewOT.childCount];

				for(int i=0;i<previewOT.childCount;i++)
				{
					ObjectTrail.Trail f = (ObjectTrail.Trail)i;
					string OTName = f.ToString();
				
					OTPreviews[i] = previewOT.Find(OTName).gameObject;
				}
			}
			
			var ceState = lastCE;
			SetCrashEffect(ceState);
			var OTState = lastOT;
			SetObjectTrail(OTState);
			
			bInited = true;
		}
		catch(System.Exception)
		{
			UnityEngine.Debug.Log("devlog--CostumePropManager--Awake捕获异常");
		}
	}
	
	
	void SetCrashEffect(CrashEffect.Effect CE)
	{
		for(int i=0;i<CEPreviews.Length;i++)
		{
			// A crash-effect value of 0 gives index -1, so no preview stays active.
			bool isNeedActive = (i == ((int)CE-1));
			CEPreviews[i].SetActive(isNeedActive);
		}
		lastCE = CE;
	}
	
	void SetObjectTrail(ObjectTrail.Trail OT)
	{
		for(int i=0;i<OTPreviews.Length;i++)
		{
			bool isNeedActive = (i == (int)OT);
			OTPreviews[i].SetActive(isNeedActive);
		}
		lastOT = OT;
	}
	
	public void UpdateState(CrashEffect.Effect CE, ObjectTrail.Trail OT)
	{
		// Before initialization the preview arrays may be null, so the values are stored and
		// applied later by Awake.
		if(!bInited)
		{
			lastCE = CE;
			lastOT = OT;
			return;
		}
		
		if(CE != lastCE)
		{
			SetCrashEffect(CE);
		}
		
		if(OT != lastOT)
		{
			SetObjectTrail(OT);
		}
	}
}
