/*
 * Runs a prize-choice screen of up to three crates seen through an orthographic camera. Awake
 * caches named child transforms. Init sets the prize count, places the crates and builds hidden
 * prize models inside them. Update accepts one pick by gamepad or touch, which starts a timed
 * chain: the crates open in turn, the reveal event and effects fire, and the camera glides and
 * zooms to the chosen prize while the others shrink away. The focusing and sequenceComplete flags
 * decide how orientation changes re-place the prizes and set the camera size.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PrizeScreenCameraController : MonoBehaviour
{
	public static PrizeScreenCameraController instance;

	public static Action onPrizeRevealed;

	public static Action<PrizeInfo> onPrizeSelected;

	/// <summary>
	/// Used only in portrait, where the width/height ratio picks a value between these two bounds
	/// that is added to the base start width.
	/// </summary>
	public float orthoStartMin;

	public float orthoStartMax;

	public AnimationCurve transitionCurve;

	public LayerMask buttonMask;

	[NonSerialized]
	public PrizeInfo[] prizes;

	private GameObject currentUIVehicleRoot;

	private const int MAX_PRIZE_COUNT = 3;

	private Transform cameraXForm;

	private Camera cam;

	private GameObject audioSource;

	private Transform effects;

	private bool selectingEnabled;

	/// <summary>
	/// Static, so all instances share it; it stays 3 until Init sets it.
	/// </summary>
	private static int prizeCount = 3;

	public float transitionTime = 1f;

	public float secondCrateDelay = 5f;

	public float thirdCrateDelay = 0.5f;

	public float focusDelay = 1f;

	public float FXDelay = 3.5f;

	private float orthoStartBase = 26;

	public float orthographicStartBaseWidth = 1;
	public float startOrthoSize = 1;
	public float endOrthoSize = 1;
	public float minEndOrthoSize = 4.5f;
	public float orthographicEndBaseWidth = 7.5f;

	public float minEndOrthoSizeCostumePortrait = 2.25f;

	public float orthoEndWidthCostumePortrait = 2.25f;

	private Vector3 camOffsetPortrait = new Vector3(0, 1f, 0);

	public float minEndOrthoSizeCostumeLandscape = 3.5f;

	public float orthoEndWidthCostumeLandscape = 3.5f;

	private Vector3 camOffsetLandscape = new Vector3(0, 0.75f, 0);

	/// <summary>
	/// -1 means nothing has been picked yet; both input paths and the gamepad highlight run only
	/// while it is -1.
	/// </summary>
	private int selectedPrizeIndex = -1;

	/// <summary>
	/// Set only at the end of FocusOnPrize; after that, orientation changes keep the end zoom and
	/// reparent the camera to the chosen prize.
	/// </summary>
	private bool sequenceComplete;

	/// <summary>
	/// True while FocusOnPrize animates, so CalculateOrthoSize leaves the camera size to that loop.
	/// </summary>
	private bool focusing;

	private int gamepadSelectedPrize = 1;

	/// <summary>
	/// Stays true until ACTION has been released once, so a press carried over from the previous
	/// screen cannot pick a crate.
	/// </summary>
	private bool gamepadActionNotHeldDownOnStart = true;

	/// <summary>
	/// Starts blocked, so the stick must come back near centre before its first step counts.
	/// </summary>
	private bool gamepadRepeatedInputBlocker = true;

	private Vector2 touchPos;

	private Transform[] LS_Pos = new Transform[MAX_PRIZE_COUNT];

	private Transform[] PT_Pos = new Transform[MAX_PRIZE_COUNT];

	private Transform winningRoot;

	private Transform[] prizeRoot = new Transform[MAX_PRIZE_COUNT];

	private Animator[] prizeAnimator = new Animator[MAX_PRIZE_COUNT];

	private Transform[] prizeOffset = new Transform[MAX_PRIZE_COUNT];

	private Transform[] crateRoot = new Transform[MAX_PRIZE_COUNT];

	private Transform[] touchColliders = new Transform[MAX_PRIZE_COUNT];

	private float[] prizeScalers = new float[MAX_PRIZE_COUNT];
	private bool playJumpBuffer;

	private void Awake()
	{
		instance = this;
		Transform o = this.transform;
		for (int x = 0; x < MAX_PRIZE_COUNT; x++)
		{

			// Children are found by name; for x = 0 this looks up LS_Pos_01, PT_Pos_01 and
			// PrizeRoot_01, and a missing one makes Find return null and the next line throw.
			LS_Pos[x] = o.Find(("LS_Pos_0") + (x + 1));
			PT_Pos[x] = o.Find(("PT_Pos_0") + (x + 1));
			prizeRoot[x] = o.Find("PrizeRoot_0" + (x + 1));
			
			crateRoot[x] = prizeRoot[x].transform.Find("CarCrate");
			prizeAnimator[x] = crateRoot[x].GetComponent<Animator>();
			prizeOffset[x] = o.Find("Prize_0" + (x + 1) + "_xForm");
			touchColliders[x] = prizeRoot[x].Find("TouchCollider");
		}

		effects = o.Find("FX");
		audioSource = o.Find("Audio").gameObject;

		// o is reused here, because the camera sits under CamRoot rather than directly under this
		// object.
		o = transform.Find("CamRoot");
		cameraXForm = o.Find("Camera");

		cam = cameraXForm.GetComponent<Camera>();

		CalculateOrthoSize();
	}

	public void Init(VehicleInfo[] vehicles, CostumeItemInfo[] costumes)
	{
		// The larger array sets the count; with 2 vehicles and 1 costume there are two prizes, and
		// the second holds only a vehicle.
		prizeCount = Mathf.Max(vehicles.Length, costumes.Length);

		SetPrizeDisplayPositions();
		selectingEnabled = true;

		for (var i = 0; i < MAX_PRIZE_COUNT; ++i)
		{

				// This only switches crates on; crates past the count keep whatever active state
				// they already had.
				if (i < prizeCount) crateRoot[i].gameObject.SetActive(true);

		}
		SetTouchColliders();
		CreatePrizes(vehicles, costumes);
	}

	private void SetPrizeDisplayPositions()
	{
		Transform[] slots = GameManager.instance.orientation == ScreenOrientation.Landscape ? LS_Pos : PT_Pos;

		// With three prizes each uses its own slot. With two, each goes into slot i, and slot i
		// moves to the middle x of slots i and i+1 (slot x values 0 and 4 give 2). With one, slot
		// 0 is centred at x 0.
		if (prizeCount > 2)
		{

			for (var i = 0; i < prizeCount; ++i)
			{

					prizeRoot[i].parent = slots[i];
					prizeRoot[i].localPosition = Vector3.zero;

			}
		}
		else if (prizeCount == 2)
		{
			for (var i = 0; i < prizeCount; ++i)
			{
				prizeRoot[i].parent = slots[i];
				prizeRoot[i].localPosition = Vector3.zero;

				if (i < prizeCount)
				{
					float pos = (slots[i].position.x + slots[i + 1].position.x) / 2f;
					slots[i].localPosition = new Vector3(pos, slots[i].localPosition.y, slots[i].localPosition.z);
				}
			}
		}
		else
		{
			prizeRoot[0].parent = slots[0];
			slots[0].localPosition = new Vector3(0, slots[0].localPosition.y, slots[0].localPosition.z);
		}
	}

	private void SetTouchColliders()
	{
		for (int s = 0; s < touchColliders.Length; s++)
		{
			// Colliders at index prizeCount and above are turned off, so a touch cannot pick an
			// empty crate; with two prizes only index 2 is disabled, and this method never turns
			// any back on.
			if (s > prizeCount - 1)
			{
				touchColliders[s].gameObject.SetActive(false);
			}
		}
	}

	private void OnEnable()
	{
		// Pick state resets every time the screen is enabled, before the orientation handler is
		// hooked up and run once.
		selectedPrizeIndex = -1;
		gamepadSelectedPrize = 1;
		gamepadActionNotHeldDownOnStart = true;
		gamepadRepeatedInputBlocker = true;

		prizeScalers[0] = 1.0f;
		prizeScalers[1] = 1.0f;
		prizeScalers[2] = 1.0f;

		GameManager.onOrientationChanged += UpdateOrientation;
		UpdateOrientation();
	}

	private void UpdateOrientation()
	{
		CalculateOrthoSize();
		SetPrizePositions();
	}

	private void CalculateOrthoSize()
	{
		// This local shadows the field of the same name and is copied into it below.
		float startOrthoSize = 0;
		float w = Screen.width;
		float h = Screen.height;
		float wDivh = w / h;

		if (GameManager.instance.orientation == ScreenOrientation.Landscape)
		{
			orthographicStartBaseWidth = orthoStartBase;
			// Landscape example: a base of 26 on a 16:9 screen gives a ratio of 1.778 and a size
			// of 26 / 1.778 / 2 ≈ 7.31.
			startOrthoSize = orthographicStartBaseWidth / wDivh / 2;
		}
		else
		{
			// Mathf.Lerp clamps t to 0..1, so the ratio chooses the added width between
			// orthoStartMin and orthoStartMax; the extra division by 2 halves the size compared
			// with the landscape formula.
			orthographicStartBaseWidth = orthoStartBase + Mathf.Lerp(orthoStartMin, orthoStartMax, wDivh);
			startOrthoSize = orthographicStartBaseWidth / 2 / wDivh / 2;
		}

		this.startOrthoSize = startOrthoSize;
		// End example: 7.5 on a 16:9 screen gives 7.5 / 1.778 / 2 ≈ 2.11, which is raised to a
		// minEndOrthoSize of 4.5; a 9:16 screen gives ≈ 6.67, which is kept.
		endOrthoSize = orthographicEndBaseWidth / wDivh / 2;
		if (endOrthoSize < minEndOrthoSize)
		{
			endOrthoSize = minEndOrthoSize;
		}

		// After the sequence the end zoom applies; while focusing nothing is written here, because
		// FocusOnPrize sets the size each frame.
		if (sequenceComplete)
		{
			cam.orthographicSize = endOrthoSize;
		}
		else if (!focusing)
		{
			cam.orthographicSize = startOrthoSize;
		}
	}

	private void SetPrizePositions()
	{
		Transform[] slots = GameManager.instance.orientation == ScreenOrientation.Landscape ? LS_Pos : PT_Pos;

		for (var i = 0; i < prizeCount; ++i)
		{

				prizeRoot[i].parent = slots[i];
				prizeRoot[i].localPosition = Vector3.zero;

		}

		// selectedPrizeIndex is valid here, since both flags are set only after a pick.
		if (sequenceComplete || focusing)
		{
			effects.position = prizeRoot[selectedPrizeIndex].position;
			if (!focusing)
			{
				cameraXForm.parent = prizeOffset[selectedPrizeIndex];
			}
		}
	}

	private void OnDisable()
	{
		GameManager.onOrientationChanged -= UpdateOrientation;
	}

	private IEnumerator PrizeOpeningSequece()
	{
		audioSource.SetActive(true);
		// This runs alongside the opening chain; with the default delays the reveal fires 3.5 s
		// after the pick, before the second crate opens.
		StartCoroutine(DelayEffects());

		// Each row starts with the picked crate. Picking 2 opens crate 2, then crate 1 after
		// secondCrateDelay (5 s by default), then crate 0 after thirdCrateDelay.
		int[][] order = new[] {
		new int[] { 0,1,2 },
		new int[] { 1,0,2 },
		new int[] { 2,1,0 }
	};

		prizeAnimator[order[selectedPrizeIndex][0]].SetTrigger("Open");
		yield return new WaitForSeconds(secondCrateDelay);

		if (prizeAnimator.Length > 1)
		{
			prizeAnimator[order[selectedPrizeIndex][1]].SetTrigger("Open");
		}

		yield return new WaitForSeconds(thirdCrateDelay);

		if (prizeAnimator.Length > 2)
		{
			prizeAnimator[order[selectedPrizeIndex][2]].SetTrigger("Open");
		}
	}

	private IEnumerator DelayEffects()
	{
		yield return new WaitForSeconds(FXDelay);
		if (onPrizeRevealed != null)
		{
			onPrizeRevealed();
		}
		effects.position = prizeRoot[selectedPrizeIndex].position;
		effects.gameObject.SetActive(true);
		prizeRoot[selectedPrizeIndex].GetComponent<Rotator>().enabled = true;
		// With the default delays the camera focus starts 4.5 s after the pick.
		yield return new WaitForSeconds(focusDelay);
		StartCoroutine(FocusOnPrize());
	}

	private IEnumerator FocusOnPrize()
	{
		focusing = true;
		Vector3 startPos = cameraXForm.position;
		Vector3 endPos = prizeOffset[selectedPrizeIndex].position;

		// t grows by deltaTime / transitionTime and is capped at 1, so the loop lasts about
		// transitionTime seconds and exits once t reaches 1, without a pass at t = 1.
		for (float t = 0; t < 1; t = Mathf.Min(1, t + Time.deltaTime / transitionTime))
		{
			float evalT = transitionCurve.Evaluate(t);

			for (int p = 0; p < prizeCount; ++p)
			{
				if (p != selectedPrizeIndex)
				{
					prizeRoot[p].localScale = Vector3.Lerp(Vector3.one, Vector3.zero, evalT);
				}
			}

			cameraXForm.position = Vector3.Lerp(startPos, endPos, evalT);
			cam.orthographicSize = Mathf.Lerp(startOrthoSize, endOrthoSize, evalT);

			// Called every frame, so an orientation change during the glide recomputes the zoom
			// targets and re-places the roots and effects.
			UpdateOrientation();

			yield return null;
		}


		for (int p1 = 0; p1 < prizeCount; ++p1)
		{
			if (p1 != selectedPrizeIndex)
			{
				prizeRoot[p1].gameObject.SetActive(false);
			}
		}

		focusing = false;
		sequenceComplete = true;
		// Runs with sequenceComplete set, so the camera takes the end size and is parented to the
		// chosen prize's offset transform.
		UpdateOrientation();
	}

	public void CreatePrizes(VehicleInfo[] vehicles, CostumeItemInfo[] costumes)
	{
		prizes = new PrizeInfo[prizeCount];

		for (var p = 0; p < prizeCount; ++p)
		{
			// When one array is shorter, later prizes get null from it, so a prize may hold a
			// costume, a vehicle or both.
			CostumeItemInfo costumeInfo = p >= costumes.Length ? null : costumes[p];
			VehicleInfo vehicleInfo = p >= vehicles.Length ? null : vehicles[p];

			prizes[p] = new PrizeInfo(costumeInfo, vehicleInfo);

			List<MeshRenderer> meshes = new List<MeshRenderer>();

			GameObject costumeObj = null;

			if (costumeInfo != null)
			{
				// The costume prefab is spawned only to supply meshes and is destroyed below.
				GameObject costumeDoll = Instantiate(costumeInfo.LoadPrefab());
				var oldMeshFilters = costumeDoll.GetComponentsInChildren<MeshFilter>();

				costumeObj = Instantiate(Resources.Load<GameObject>(costumeInfo.GetDollPath()), crateRoot[p]);
				var costumeMeshFilters = new List<MeshFilter>();

				var childMeshFilters = costumeObj.GetComponentsInChildren<MeshFilter>();

				for (int i = 0; i < childMeshFilters.Length; i++)
				{
					// Filters under a transform named Head are skipped, and the rest are matched
					// to the source filters by index, so the doll needs at least as many non-Head
					// filters as the prefab has.
					if (childMeshFilters[i].transform.parent.name != "Head")
					{
						costumeMeshFilters.Add(childMeshFilters[i]);
					}
				}

				for (int i = 0; i < oldMeshFilters.Length; i++)
				{
					costumeMeshFilters[i].sharedMesh = oldMeshFilters[i].mesh;
				}
				costumeObj.name = "Doll";

				costumeObj.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>(costumeInfo.GetAnimationPath());

				Destroy(costumeDoll);
				meshes.AddRange(costumeObj.GetComponentsInChildren<MeshRenderer>());
			}

			GameObject vehicleObj = null;

			if (vehicleInfo != null)
			{
				vehicleObj = Instantiate(vehicleInfo.LoadPrefab(), crateRoot[p]);
				vehicleObj.GetComponent<Vehicle>().rBody.isKinematic = true;
				vehicleObj.GetComponent<Vehicle>().rBody.interpolation = RigidbodyInterpolation.None;
				vehicleObj.GetComponent<Vehicle>().DisableEffects();

				meshes.AddRange(vehicleObj.GetComponentsInChildren<MeshRenderer>());
			}

			if (costumeInfo != null && vehicleInfo != null)
			{
				// When a prize holds both, the doll sits at x 1.5 and the vehicle at x -0.8 inside
				// the crate.
				costumeObj.transform.localPosition = new Vector3(1.5f, 0f, 0f);
				vehicleObj.transform.localPosition = new Vector3(-0.8f, 0f, 0f);
			}

			int uiLayer = LayerMask.NameToLayer("UI");
			foreach (var meshRenderer in meshes)
			{
				meshRenderer.gameObject.layer = uiLayer;
				// Renderers move to the UI layer and start hidden until ShowPrizeMeshes turns them
				// on.
				meshRenderer.enabled = false;
			}
			prizes[p].meshes = meshes.ToArray();
		}
	}

	private void UpdateSelectedScale()
	{
		for (var i = 0; i < prizeCount; ++i)
		{
			// The stored scale is applied first and then moved 45% of the way to its target, so
			// the visible scale lags one step: from 1.0 toward 1.1 it goes 1.045, then about
			// 1.070.
			prizeRoot[i].localScale = new Vector3(prizeScalers[i], prizeScalers[i], prizeScalers[i]);
			float newVal = 1;

			if (selectedPrizeIndex == -1 && Gamepad.UsingGamepad())
			{
				// The highlighted crate aims for 1.1 and the others for 0.9; without a gamepad, or
				// after a pick, the target is 1.
				newVal = gamepadSelectedPrize == i ? 1.1f : 0.9f;
			}
			prizeScalers[i] += (newVal - prizeScalers[i]) * 0.45f;
		}
	}

	private void FixedUpdate()
	{
		UpdateSelectedScale();
	}

	private void Update()
	{
		if (!selectingEnabled)
		{
			return;
		}

		if (Gamepad.UsingGamepad() && selectedPrizeIndex == -1)
		{
			float prizeotherChoice = Gamepad.GetAxis(Gamepad.Axis.D_PAD_X) + Gamepad.GetAxis(Gamepad.Axis.L_JOYSTICK_X);

			if (!gamepadRepeatedInputBlocker && Mathf.Abs(prizeotherChoice) > .25f)
			{
				if (prizeotherChoice < 0)
				{
					gamepadSelectedPrize--;
				}
				else
				{
					gamepadSelectedPrize++;
				}

				// The highlight is clamped to valid crate indices, for example 0..1 with two
				// prizes.
				gamepadSelectedPrize = Mathf.Clamp(gamepadSelectedPrize, 0, Mathf.Max(0, Mathf.Min(prizeCount, MAX_PRIZE_COUNT) - 1));
				gamepadRepeatedInputBlocker = true;
			}

			//Unlocking horizontal movement
			if (gamepadRepeatedInputBlocker && Mathf.Abs(prizeotherChoice) < .25f)
			{
				gamepadRepeatedInputBlocker = false;
			}

			if (!gamepadActionNotHeldDownOnStart && Gamepad.GetButtonDown(Gamepad.Button.ACTION))
			{
				// The index is set before the coroutine starts, because the whole opening chain
				// reads it.
				selectedPrizeIndex = gamepadSelectedPrize;
				StartCoroutine(PrizeOpeningSequece());
				winningRoot = crateRoot[selectedPrizeIndex].parent;

				if (onPrizeSelected != null)
				{
					onPrizeSelected(prizes[selectedPrizeIndex]);
				}
			}

			if (gamepadActionNotHeldDownOnStart && Gamepad.GetButtonUp(Gamepad.Button.ACTION))
			{
				gamepadActionNotHeldDownOnStart = false;
			}



		}


		if (Input.touchCount > 0 && selectedPrizeIndex == -1)
		{
			// Only the first touch is tested, and only on the frame it begins.
			Touch touch = Input.GetTouch(0);
			if (touch.phase == TouchPhase.Began)
			{
				Vector3 touchPos = cam.ScreenToWorldPoint(Input.GetTouch(0).position);
				RaycastHit hit;
				// The touch's world point is cast 200 units along the camera's forward axis
				// against buttonMask, triggers included; the hit Touchable's touchID becomes the
				// pick.
				if (Physics.Raycast(touchPos, cameraXForm.forward, out hit, 200, buttonMask, QueryTriggerInteraction.Collide))
				{
					Touchable touchable = hit.transform.GetComponent<Touchable>();
					if (touchable != null)
					{
						selectedPrizeIndex = touchable.touchID;
						StartCoroutine(PrizeOpeningSequece());
						winningRoot = touchable.transform.parent;
						onPrizeSelected(prizes[selectedPrizeIndex]);
					}
				}
			}

		}
	}

	private void ShowPrizeMeshes(int index)
	{
		// index must be below prizeCount, since prizes holds only that many entries.
		foreach (MeshRenderer item in prizes[index].meshes)
		{
			item.enabled = true;
		}
	}

	public void Prize_01_Revealed()
	{
		ShowPrizeMeshes(0);
	}

	public void Prize_02_Revealed()
	{
		ShowPrizeMeshes(1);
	}

	public void Prize_03_Revealed()
	{
		ShowPrizeMeshes(2);
	}
}
