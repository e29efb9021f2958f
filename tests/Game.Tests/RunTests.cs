/*
 * Tests a run's behaviour on a scene put together in code. BuildRun uses Node, Car, Rider and
 * Section to make the objects and named children the game's components look up, switches the roots
 * on together, runs the intro frames and opens the Game screen. Each test then acts the way the
 * engine would (trigger and collision messages, button clicks, key presses, whole frames) and
 * checks game state, the HUD screen and the time scale. The fields car, ghost, hud, world, prefabs
 * and roots are set by BuildRun, so Spawn, Touch, HitGround, Impact, Click and StartRun are only
 * used after it. The rule, hash and parabola tests build no scene.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using PickupType = PickupManager.PickupType;

namespace Game.Tests
{
	/// <summary>
	/// The jobs of a run. The engine stand-in has no scenes or prefabs, so each test puts together the game scene
	/// in code: the objects and named children the run's classes look up, switched on together as a scene loads.
	/// </summary>
	public class RunTests : EngineTest
	{
		/// <summary>
		/// Set by BuildRun; ghost is only set when BuildRun is called with withGhost, so ghost
		/// tests must ask for it.
		/// </summary>
		Vehicle car, ghost;
		HUDManager hud;
		WorldBuilder world;
		Transform prefabs;
		/// <summary>
		/// Every root Node makes, kept switched off until BuildRun turns them all on. Node also
		/// searches this list by name, because a root has no parent to Find under.
		/// </summary>
		readonly List<GameObject> roots = new List<GameObject>();

		/// <summary>
		/// The layer index for a layer name. Colliders are put on the layers that the game's masks
		/// and triggers select on.
		/// </summary>
		static int Layer(string name) { return LayerMask.NameToLayer(name); }

		// The object at a slash path (from a scene root when parent is null), made where missing, with the given
		// components added. Roots start switched off: BuildRun switches them on together, as a scene loads.
		GameObject Node(Transform parent, string path, params Type[] components)
		{
			// A null parent means the first path part is a scene root, which is looked up in roots
			// rather than with Transform.Find.
			Transform t = parent;
			foreach (string part in path.Split('/'))
			{
				// Find only looks at direct children, so the path is walked one part at a time. If
				// a part exists it is reused, so calling Node twice on the same path returns the
				// same object; for example, the two "Pickups" calls give one object with all three
				// components.
				Transform next = t != null ? t.Find(part) : roots.Find(r => r.name == part)?.transform;
				if (next == null)
				{
					next = new GameObject(part).transform;
					// Passing false keeps the child at local zero under its parent rather than at
					// its world position.
					if (t != null)
						next.SetParent(t, false);
					else
					{
						// A new root starts off so that none of its components start running until
						// BuildRun switches every root on, after the whole scene exists.
						next.gameObject.SetActive(false);
						roots.Add(next.gameObject);
					}
				}
				t = next;
			}
			// Components are added only to the last object of the path, after all of its parents
			// exist.
			foreach (Type c in components)
				t.gameObject.AddComponent(c);
			return t.gameObject;
		}

		// A rider as the costume prefab holds it: one renderer per Costume.Limb in order, the head's faces.
		void Rider(Transform seat, bool isGhost)
		{
			GameObject rider = Node(seat, "Rider", typeof(Animator), typeof(Costume));
			// One child per Costume.Limb name, in enum order, each with a mesh, a renderer and a
			// box collider on the Driver layer; a coin touched through one of these parts reaches
			// the pickup as a Driver-layer collider.
			foreach (string limb in Enum.GetNames(typeof(Costume.Limb)))
				Node(rider.transform, limb, typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider)).layer = Layer("Driver");
			// If a limb of the same name was made above, Node reuses it and only adds the
			// Rigidbody.
			Node(rider.transform, "Pelvis", typeof(Rigidbody));
			Node(rider.transform, "Chest", typeof(Rigidbody));
			Node(rider.transform, "Chest/HeadShadow", typeof(MeshFilter));
			Node(rider.transform, "ArmLeftUpper", typeof(ArmIK));
			Node(rider.transform, "ArmRightUpper", typeof(ArmIK));
			Node(rider.transform, "Head", typeof(DriverHead));
			// One Face_ child per DriverHead.Expression name under Head, for example
			// Head/Face_<name>.
			foreach (string face in Enum.GetNames(typeof(DriverHead.Expression)))
				Node(rider.transform, "Head/Face_" + face);
			// Driver is added after all of the rider's children exist. Under a switched-off root
			// it does not run until the scene is switched on.
			Driver driver = rider.AddComponent<Driver>();
			driver.info = DriverInfoSet.instance.data[0];
			driver.isGhost = isGhost;
		}

		Vehicle Car(Transform parent, string name, bool isGhost)
		{
			// The car root carries the Rigidbody, the vehicle and its ability and collision
			// managers. bGhost is set before the scene is switched on.
			GameObject go = Node(parent, name, typeof(Rigidbody), typeof(Vehicle), typeof(VehicleAbilityManager), typeof(CollisionManager));
			go.GetComponent<Vehicle>().bGhost = isGhost;
			// Body is the default part that Touch passes to a pickup. It sits on the Vehicle
			// layer, which is inside the pickups' collect mask.
			Node(go.transform, "Body", typeof(BoxCollider)).layer = Layer("Vehicle");
			Node(go.transform, "Body/COM");
			Node(go.transform, "Body/CamTarget");
			Node(go.transform, "Body/CockpitCameraPosition");
			// HitGround sends its message to this trigger.
			Node(go.transform, "Body/CrashTrigger", typeof(BoxCollider), typeof(CrashTrigger));
			// Because the rider sits under Body/DriverPosition, its parts are reached as
			// "Body/DriverPosition/Rider/<part>", the path the ghost-coin and cliff tests use.
			Rider(Node(go.transform, "Body/DriverPosition").transform, isGhost);
			return go.GetComponent<Vehicle>();
		}

		// A track piece as the Sections prefabs hold it: its name is the rules' symbol, its ends 30 m apart.
		GameObject Section(Transform parent, string name)
		{
			// StartPoint stays at the section's origin. Sections are chained end to start, which
			// the recycling test checks within 0.01 m.
			GameObject go = Node(parent, name, typeof(WorldSection));
			Node(go.transform, "StartPoint");
			Node(go.transform, "EndPoint").transform.localPosition = new Vector3(0f, 0f, 30f);
			return go;
		}

		// The game scene of a run, on the Game screen with the car at the start, and the run's services.
		void BuildRun(bool withGhost = false)
		{
			// What the splash screen sets up before any run: the save, then the game's services (missions among them).
			GameData.Load();
			BrakesGlobal.Create();
			// Templates are kept under this switched-off holder. It is made with new GameObject,
			// not with Node, so it is not in roots and the switch-on leaves it off.
			prefabs = new GameObject("Prefabs").transform;
			prefabs.gameObject.SetActive(false);

			Node(null, "Audio", typeof(AudioManager));
			Node(null, "Fader", typeof(Image), typeof(Fader));
			car = Car(null, "Car", false);
			if (withGhost)
				ghost = Car(null, "Ghost", true);

			// GameManager.Awake spawns the car from its prefab in an asset bundle, which this build cannot open;
			// it stays off and is given the car built here.
			GameObject manager = new GameObject("GameManager");
			manager.SetActive(false);
			GameManager.instance = manager.AddComponent<GameManager>();
			GameManager.instance.playerVehicle = car;

			GameObject hudGo = Node(null, "HUD");
			// Every screen is named screen + "Screen", except Shop, which becomes "ShopPanel". All
			// start off, so the first GoToScreen decides what shows.
			foreach (string screen in new[] { "VehicleTrial", "PresentCollect", "GiftCollect", "Start", "Home", "Game", "Pause", "Crash", "GameOver", "Prize",
				"Settings", "Credits", "Draranor", "Screenshot", "PlayGames", "ReviveStart", "Missions", "IAPShop", "Shop", "PowerupSelect" })
				Node(hudGo.transform, screen == "Shop" ? "ShopPanel" : screen + "Screen").SetActive(false);
			// The crash screen's buttons are made first; the third call finds the same CrashScreen
			// object and only adds the component.
			Node(hudGo.transform, "CrashScreen/EndButton", typeof(Button));
			Node(hudGo.transform, "CrashScreen/Screenshot", typeof(Button));
			Node(hudGo.transform, "CrashScreen", typeof(CrashScreen));
			// The Game screen: one stored-ability button per Vehicle.Ability, the armor row, the pickup name.
			Transform game = hudGo.transform.Find("GameScreen");
			// Casting i from 0 to 4 to Vehicle.Ability gives each button its enum name, so a
			// stored ability is reached as "GameScreen/Root/<ability>", as Click does for LMG
			// later.
			for (int i = 0; i < 5; i++)
			{
				Node(game, "Root/" + (Vehicle.Ability)i, typeof(OscillatingMover), typeof(Button));
				Node(game, "Root/" + (Vehicle.Ability)i + "/Fill", typeof(Image));
				Node(game, "Root/" + (Vehicle.Ability)i + "/Icon", typeof(Image));
			}
			Node(game, "Root/ArmorDisplay", typeof(RectTransform));
			// Paths ending in "Text" get a Text and the rest an Image: three armor pips 0 to 2,
			// and the pickup name's label.
			foreach (string path in new[] { "Root/ArmorDisplay/0", "Root/ArmorDisplay/1", "Root/ArmorDisplay/2", "Root/PickupName/Text" })
				Node(game, path, path.EndsWith("Text") ? typeof(Text) : typeof(Image));
			Node(game, "Root/PickupName", typeof(Animator));
			Node(game, "Root/PowerupHint");
			Node(game, "Pause", typeof(Button));
			Node(game, "Screenshot", typeof(Button));
			// GameScreen is added after every child it looks up exists.
			game.gameObject.AddComponent<GameScreen>();
			Transform pause = hudGo.transform.Find("PauseScreen");
			// "Sound/Image" makes Sound and its Image first; the later "Sound" path finds that
			// object and adds the Button. The same holds for Camera.
			foreach (string path in new[] { "Sound/Image", "Camera/Image", "Resume", "Restart", "Camera", "Sound", "Button_Coin", "Button_Debug", "Button_God", "Button_Gifts" })
				Node(pause, path, path.EndsWith("Image") ? typeof(Image) : typeof(Button));
			// Two empty sprite slots, which is all the pause screen is given for its camera-view
			// images.
			pause.gameObject.AddComponent<PauseScreen>().cameraPerspectiveBikes = new Sprite[2];
			// HUDManager is added last, once every screen object exists under hudGo.
			hud = hudGo.AddComponent<HUDManager>();
			Node(null, "TimeScale", typeof(TimeScaleController));
			Node(null, "Replays", typeof(BrakesReplayManager));

			Transform common = Node(null, "CommonScreen", typeof(Animator)).transform;
			// Only paths beginning "CrashEffectUI/" get an Image. For example,
			// "CrashEffectUI/TimerUI/Timer" gets an Image, while "CrashEffectName/Text" gets a
			// Text because the check includes the slash.
			foreach (string text in new[] { "DriverDistance", "Distance", "ChallengeDistance", "CoinRoot/Coin/Text",
				"CrashEffectUI/TimerUI/Timer", "CrashEffectUI/EffectIcon", "CrashEffectName/Text", "Feedback/Text" })
				Node(common, text, text.StartsWith("CrashEffectUI/") ? typeof(Image) : typeof(Text));
			Node(common, "CoinRoot", typeof(Animator));
			Node(common, "CoinRoot/CoinGlow");
			Node(common, "CrashEffectUI", typeof(RectTransform));
			Node(common, "CrashEffectName", typeof(Animator));
			Node(common, "Feedback", typeof(Animator));
			common.gameObject.AddComponent<CommonScreen>();
			Node(null, "CoinBlinger", typeof(RectTransform), typeof(CoinBlinger));

			// The cameras follow the car once a run starts; here only the camera the coins fly from is wanted.
			Node(null, "CameraManager/Camera", typeof(Camera));
			// The previous call already made this root with a Camera child, so Node finds it in
			// roots and returns it.
			GameObject cameras = Node(null, "CameraManager");
			CameraManager cameraManager = cameras.AddComponent<CameraManager>();
			cameraManager.cockpitCam = Node(cameras.transform, "CockpitCamera");
			// The component is switched off. Only its cockpitCam is set here.
			cameraManager.enabled = false;

			FXManager fx = Node(null, "FX").AddComponent<FXManager>();
			GameObject effect = Node(prefabs, "Effect", typeof(ParticleSystem), typeof(ParticleSystemRenderer));
			// Reflection fills every public int field with 1 and every public GameObject field
			// with the one Effect template, so any effect FXManager plays is made from that
			// template. Fields of other types keep their defaults.
			foreach (FieldInfo f in typeof(FXManager).GetFields())
			{
				if (f.FieldType == typeof(int))
					f.SetValue(fx, 1);
				else if (f.FieldType == typeof(GameObject))
					f.SetValue(fx, effect);
			}

			// One pickup prefab per PickupType bit, in the manager's order.
			Vehicle.Ability[] abilities = { Vehicle.Ability.None, Vehicle.Ability.None, Vehicle.Ability.Armor, Vehicle.Ability.Shield,
				Vehicle.Ability.LMG, Vehicle.Ability.Missiles, Vehicle.Ability.Hourglass };
			// Index i stands for the PickupType bit 1 << i. For example, i = 2 gives (PickupType)4
			// with Armor, and i = 0 is the coin. The template is named after that enum value.
			GameObject[] pickups = new GameObject[abilities.Length];
			for (int i = 0; i < pickups.Length; i++)
			{
				// Only index 0 gets CoinPickup; the rest are plain Pickup with the ability from
				// the array above.
				pickups[i] = Node(prefabs, ((PickupType)(1 << i)).ToString(), i == 0 ? typeof(CoinPickup) : typeof(Pickup));
				Pickup pickup = pickups[i].GetComponent<Pickup>();
				pickup.abilityType = abilities[i];
				// The car's Body (Vehicle layer) and rider limbs (Driver layer) both fall inside
				// this mask, so either can reach the pickup's collect check.
				pickup.collectLayers = LayerMask.GetMask("Vehicle", "Driver", "HamsterBall");
			}
			Node(null, "Pickups", typeof(PickupManager), typeof(ObjectPool));
			// The same "Pickups" root is found again and gets the pool that holds the templates.
			Node(null, "Pickups", typeof(PickupPool)).GetComponent<PickupPool>().objects = pickups;

			// The world's bake settings are a data asset of the scene; nothing here is baked.
			world = Node(null, "WorldBuilder").AddComponent<WorldBuilder>();
			world.bakeConfig = new VertexBakeConfig();
			// An empty group array gives the builder a config with nothing to bake.
			world.bakeConfig.bakeGroups = new VertexBakeConfig.BakeGroup[0];
			// At z = -20 with its end point 30 m on, the start section ends at z = 10, ahead of a
			// car that stands near the origin.
			Section(null, "StartSection").transform.position = new Vector3(0f, 0f, -20f);

			// Roots are switched on in the order they were made, so their components start in that
			// order within the same step.
			foreach (GameObject root in roots)
				root.SetActive(true);

			// The sections are prefabs under Resources, which this build cannot hold: the pool gets one per symbol.
			List<GameObject> sections = new List<GameObject>();
			// One template per terminal symbol, named without leading '-'. For example, "-Turn"
			// gives "Turn", and the Find check stops a name that occurs twice from being made
			// twice.
			foreach (string symbol in WorldBuilder.GetRules().GetTerminalSymbols())
			{
				if (prefabs.Find(symbol.TrimStart('-')) == null)
					sections.Add(Section(prefabs, symbol.TrimStart('-')));
			}
			// Section_Pool is not made here; it is looked up by name only after the switch-on, and
			// Init gets the section templates.
			GameObject.Find("Section_Pool").GetComponent<ObjectPool>().Init(sections.ToArray(), true);

			// The run starts a moment after the scene: a second of the intro.
			EngineLoop.RunFrames(60);
			// A rider's costume mesh comes from an asset bundle too: Driver.Start stops there, after its set-up.
			EngineLoop.Errors.RemoveAll(e => e.StackTrace.Contains("BrakesBundleManager."));
			hud.GoToScreen(HUDManager.Screen.Game);
			Assert.Empty(EngineLoop.Errors);
		}

		// A pickup put out at a spawn point ahead of the car, as a section's PickupSpawn asks for one.
		static GameObject Spawn(PickupType allowed)
		{
			// The point is a new active object 5 m ahead of the origin. The spawned pickup is
			// taken to be its first child, so RequestSpawn must parent it there.
			Transform point = new GameObject("SpawnPoint").transform;
			point.position = new Vector3(0f, 0f, 5f);
			PickupManager.RequestSpawn(point, true, allowed);
			return point.GetChild(0).gameObject;
		}

		// Something touches the pickup's trigger.
		static void Touch(GameObject pickup, Vehicle by, string part = "Body")
		{
			// The pickup gets OnTriggerEnter as if the given part's collider had entered it; part
			// defaults to the car's Body.
			pickup.SendMessage("OnTriggerEnter", by.transform.Find(part).GetComponent<Collider>());
		}

		// The car's crash trigger meets the ground.
		static void HitGround(Vehicle v)
		{
			// A fresh collider on the Ground layer, sent to the car's crash trigger. It is not
			// placed anywhere; only the message matters.
			GameObject ground = new GameObject("Ground", typeof(BoxCollider));
			ground.layer = Layer("Ground");
			v.transform.Find("Body/CrashTrigger").gameObject.SendMessage("OnTriggerEnter", ground.GetComponent<Collider>());
		}

		// The car, at speed, runs into something that stops it dead.
		static void Impact(Vehicle v, GameObject into)
		{
			// Two frames at 24 m/s along z, then velocity zero and a collision with a relative
			// velocity of 24 m/s and a backward contact normal, so the car goes from full speed to
			// a stop at the moment of impact.
			v.rBody.velocity = new Vector3(0f, 0f, 24f);
			EngineLoop.RunFrames(2);
			v.rBody.velocity = Vector3.zero;
			v.gameObject.SendMessage("OnCollisionEnter", new Collision(into, new Vector3(0f, 0f, 24f), new ContactPoint(v.transform.position, Vector3.back)));
		}

		[Fact]
		public void CoinPickedUpAddsToTheRunsCoins()
		{
			BuildRun();
			int coins = GameData.coinsCollected;
			Text counter = GameObject.Find("CommonScreen/CoinRoot/Coin/Text").GetComponent<Text>();
			Assert.Equal(GameData.GetTotalCoinCount().ToString(), counter.text);

			GameObject coin = Spawn(PickupType.CoinPickup);
			Touch(coin, car);

			// Touching a coin adds exactly one GetCoinValue to the run's coins and switches the
			// coin off at once. The counter text catches up with the total within 120 frames.
			Assert.Equal(coins + GameData.GetCoinValue(), GameData.coinsCollected);
			Assert.False(coin.activeSelf);
			Assert.True(EngineLoop.RunUntil(() => counter.text == GameData.GetTotalCoinCount().ToString(), 120));
			Assert.Empty(EngineLoop.Errors);
		}

		[Fact]
		public void ArmorTakesOneHitAndTheNextCrashesTheCar()
		{
			BuildRun();
			Touch(Spawn(PickupType.ArmorPickup), car);
			// One armor pickup gives one point. The first ground hit takes it (1 → 0) without a
			// crash, and the second hit crashes the car and opens the Crashed screen.
			Assert.Equal(1, car.abilityManager.GetCurrentArmorPoints());

			HitGround(car);
			Assert.False(car.crashed);
			Assert.Equal(0, car.abilityManager.GetCurrentArmorPoints());

			HitGround(car);
			Assert.True(car.crashed);
			Assert.Equal(HUDManager.Screen.Crashed, hud.GetCurrentScreen());
			Assert.Empty(EngineLoop.Errors);
		}

		[Fact]
		public void CrashRaisesTheEventAndEndsTheRun()
		{
			BuildRun();
			int crashes = 0;
			Action count = () => crashes++;
			// The event is static, so the handler is removed in finally. Otherwise it would stay
			// attached and keep counting in later tests.
			Vehicle.onVehicleCrashed += count;
			try
			{
				Impact(car, new GameObject("Wall", typeof(BoxCollider)));
				EngineLoop.Frame();
			}
			finally
			{
				Vehicle.onVehicleCrashed -= count;
			}

			Assert.Equal(1, crashes);
			Assert.True(car.crashed);
			// The crash throws the rider off: the driver's transform no longer has a parent.
			Assert.Null(car.myDriver.transform.parent);
			Assert.Equal(HUDManager.Screen.Crashed, hud.GetCurrentScreen());

			// The stand-in has no ground for the thrown rider to come to rest on, so the player ends the run.
			hud.transform.Find("CrashScreen/EndButton").GetComponent<Button>().OnPointerClick(null);
			// The result of RunUntil is not asserted. The next line accepts any of the three
			// screens a run can end on.
			EngineLoop.RunUntil(() => hud.GetCurrentScreen() != HUDManager.Screen.Crashed, 60);
			Assert.Contains(hud.GetCurrentScreen(), new[] { HUDManager.Screen.GiftCollect, HUDManager.Screen.PresentCollect, HUDManager.Screen.GameOver });
			Assert.Empty(EngineLoop.Errors);
		}

		[Fact]
		public void PowerUpRunsItsTimeThenEnds()
		{
			BuildRun();
			List<string> changes = new List<string>();
			Action<Vehicle.Ability, bool> record = (ability, on) => changes.Add(ability + (on ? " on" : " off"));
			VehicleAbilityManager.onPickupStatusChanged += record;
			float start = Time.time;
			try
			{
				Touch(Spawn(PickupType.ShieldPickup), car);
				Assert.True(car.abilityManager.IsAbilityActive(Vehicle.Ability.Shield));
				// Up to 1000 frames for the shield to run out; it should end between 7.5 s and 7.6
				// s of game time after the pickup, with exactly one on and one off notice.
				Assert.True(EngineLoop.RunUntil(() => !car.abilityManager.IsAbilityActive(Vehicle.Ability.Shield), 1000));
			}
			finally
			{
				VehicleAbilityManager.onPickupStatusChanged -= record;
			}

			Assert.InRange(Time.time - start, 7.5f, 7.6f);
			Assert.Equal(new[] { "Shield on", "Shield off" }, changes);
			Assert.Empty(EngineLoop.Errors);
		}

		[Fact]
		public void SectionsAreBuiltAheadOfTheCarAndRecycledBehindIt()
		{
			BuildRun();
			Transform target = car.myDriver.mainBody.transform;
			// Sections are built from the rider's main body. The checks measure distances from its
			// z, using the builder's own minDistanceFromEnd and minDistanceFromStart.
			world.StartBuild(target);
			WorldSection first = world.GetFirstSection();
			Assert.True(world.GetLastSection().GetEndPoint().position.z - target.position.z >= world.minDistanceFromEnd);

			// The whole car hierarchy jumps 400 m forward, and 30 frames give the builder time to
			// add sections ahead and return those behind to Section_Pool switched off.
			car.transform.position += new Vector3(0f, 0f, 400f);
			EngineLoop.RunFrames(30);

			Assert.True(world.GetLastSection().GetEndPoint().position.z - target.position.z >= world.minDistanceFromEnd);
			Assert.True(target.position.z - world.GetFirstSection().GetEndPoint().position.z <= world.minDistanceFromStart);
			Assert.False(first.gameObject.activeSelf);
			Assert.Equal("Section_Pool", first.transform.parent.name);
			// Every link in the chain must join end to start within 0.01 m.
			for (WorldSection s = world.GetFirstSection(); s.next != null; s = s.next)
				Assert.True(Vector3.Distance(s.GetEndPoint().position, s.next.GetStartPoint().position) < 0.01f);
			Assert.Empty(EngineLoop.Errors);
		}

		[Fact]
		public void ShieldTakesTheHitAndKeepsTheArmor()
		{
			BuildRun();
			car.abilityManager.ActivateAbility(Vehicle.Ability.Armor);
			// With both armor and shield on, the shield absorbs the ground hit: no crash, and the
			// armor point is still 1.
			car.abilityManager.ActivateAbility(Vehicle.Ability.Shield);

			HitGround(car);

			Assert.False(car.crashed);
			Assert.Equal(1, car.abilityManager.GetCurrentArmorPoints());
		}

		[Fact]
		public void GhostCrashesIntoTrafficWithoutTouchingThePlayer()
		{
			BuildRun(withGhost: true);
			car.abilityManager.ActivateAbility(Vehicle.Ability.Armor);
			// A traffic car crossing the track, its end point well off to the side.
			GameObject traffic = new GameObject("Traffic", typeof(Rigidbody), typeof(VehicleTraffic));
			// The traffic car's end point is 100 m to the side.
			traffic.GetComponent<VehicleTraffic>().endPoint = new Vector3(100f, 0f, 0f);
			bool raised = false;
			Action crashed = () => raised = true;
			Vehicle.onVehicleCrashed += crashed;
			try
			{
				// Only the ghost hits the traffic. Both crash, yet the static crash event is not
				// raised, the player stays on the Game screen and keeps its armor point.
				Impact(ghost, traffic);
			}
			finally
			{
				Vehicle.onVehicleCrashed -= crashed;
			}

			Assert.True(ghost.crashed);
			Assert.True(traffic.GetComponent<VehicleTraffic>().crashed);
			Assert.False(raised);
			Assert.Equal(HUDManager.Screen.Game, hud.GetCurrentScreen());
			Assert.Equal(1, car.abilityManager.GetCurrentArmorPoints());
		}

		[Theory]
		[InlineData("Body")]
		[InlineData("Body/DriverPosition/Rider/Chest")]
		public void GhostsCollectNoCoins(string part)
		{
			BuildRun(withGhost: true);
			int coins = GameData.coinsCollected;
			GameObject coin = Spawn(PickupType.CoinPickup);
			// A ghost's Body or its rider's chest switches the coin off but adds nothing to the
			// run's coins.
			Touch(coin, ghost, part);

			Assert.Equal(coins, GameData.coinsCollected);
			Assert.False(coin.activeSelf);
		}

		[Theory]
		[InlineData("", PickupType.ShieldPickup, PickupType.ShieldPickup)]
		[InlineData("one collected", PickupType.ShieldPickup, PickupType.CoinPickup)]
		[InlineData("armor full", PickupType.ArmorPickup, PickupType.CoinPickup)]
		[InlineData("stored", PickupType.HourglassPickup, PickupType.CoinPickup)]
		public void PowerUpsAreOfferedOnlyWhenTheyCanBeUsed(string before, PickupType offered, PickupType expected)
		{
			// Power-ups weigh far more than coins here, so an eligible one is all but sure to be picked.
			string settings = Path.Combine(Application.persistentDataPath, "remote-settings.json");
			// With power-ups weighted this heavily against coins and Random seeded to 1 before the
			// build, the choice between the offered power-up and a coin depends only on whether
			// the power-up is eligible.
			File.WriteAllText(settings, "{ \"powerups-chance-scaler\": 100000 }");
			RemoteSettings.ForceUpdate();
			try
			{
				UnityEngine.Random.InitState(1);
				BuildRun();
				// The four cases: nothing before (the shield is offered); after one armor pickup
				// was collected (the shield is no longer offered); armor at three points (armor is
				// not offered); an hourglass stored through an ad duration (the hourglass is not
				// offered). In each blocked case a coin comes back.
				if (before == "one collected")
					Touch(Spawn(PickupType.ArmorPickup), car);
				else if (before == "armor full")
					car.abilityManager.ActivateAbility(Vehicle.Ability.Armor, 3);
				else if (before == "stored")
				{
					car.abilityManager.SetAdDuration(Vehicle.Ability.Hourglass, 6f);
					car.abilityManager.SetupAbilities();
				}

				Assert.Equal(expected, Spawn(offered | PickupType.CoinPickup).GetComponent<Pickup>().type);
			}
			finally
			{
				// The settings file is removed and reread even when an assertion fails, so later
				// tests run without the scaler.
				File.Delete(settings);
				RemoteSettings.ForceUpdate();
			}
		}
		static void Click(HUDManager hud, string path)
		{
			// Clicks the Button at the path under the HUD with no pointer data.
			hud.transform.Find(path).GetComponent<Button>().OnPointerClick(null);
		}

		static void PressKey(KeyCode key)
		{
			// The key is held for one frame and released on the next, so the press and the release
			// each fall in their own frame.
			Input.SetKey(key, true);
			EngineLoop.Frame();
			Input.SetKey(key, false);
			EngineLoop.Frame();
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void PauseFreezesTheRunAndResumeCarriesOn(bool byBackKey)
		{
			BuildRun();
			car.abilityManager.ActivateAbility(Vehicle.Ability.Shield);
			EngineLoop.RunFrames(10);
			// The shield's remaining time after ten frames. While paused it may not drop by more
			// than 0.05 s, since the time scale is 0.
			float left = car.abilityManager.GetAbilityCurrentDuration(Vehicle.Ability.Shield);

			if (byBackKey)
				PressKey(KeyCode.Escape);
			else
				Click(hud, "GameScreen/Pause");
			EngineLoop.RunFrames(30);

			Assert.True(GameManager.instance.paused);
			Assert.Equal(HUDManager.Screen.Pause, hud.GetCurrentScreen());
			Assert.Equal(0f, Time.timeScale);
			Assert.True(car.abilityManager.GetAbilityCurrentDuration(Vehicle.Ability.Shield) >= left - 0.05f);

			if (byBackKey)
				PressKey(KeyCode.Escape);
			else
				Click(hud, "PauseScreen/Resume");

			// Resume is checked with no extra frame after the click. The back key route has
			// already run two frames inside PressKey.
			Assert.False(GameManager.instance.paused);
			Assert.Equal(HUDManager.Screen.Game, hud.GetCurrentScreen());
			Assert.Equal(1f, Time.timeScale);
			Assert.Empty(EngineLoop.Errors);
		}

		[Fact]
		public void RestartFromPauseCountsTheRunAndReloadsTheScene()
		{
			BuildRun();
			int runs = GameManager.totalRuns;
			Click(hud, "GameScreen/Pause");
			Click(hud, "PauseScreen/Restart");

			// Restart from pause counts the run at once, clears gameStarted and sets the
			// second-run flag, then loads build index 2 within 60 frames.
			Assert.Equal(runs + 1, GameManager.totalRuns);
			Assert.False(GameManager.gameStarted);
			Assert.True(GameData.GetFlag(GameData.GameFlag.SecondRunComplete));
			Assert.True(EngineLoop.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex == 2, 60));
			// The next scene's sky is loaded meanwhile.
			Assert.True(EngineLoop.RunUntil(() => !SkyboxRenderer.asyncLoadInProgress, 60));
			// Unity's == treats a destroyed object as null, so this checks that the scene reload
			// destroyed the car.
			Assert.True(car == null);
			Assert.False(GameManager.muted);
			Assert.Equal(1f, Time.timeScale);
			Assert.Empty(EngineLoop.Errors);
		}

		[Fact]
		public void HourglassSlowsTimeToHalfThenBringsItBack()
		{
			BuildRun();
			float start = Time.unscaledTime;
			Touch(Spawn(PickupType.HourglassPickup), car);

			// Time reaches half speed between 0.9 s and 1.2 s of unscaled time after the pickup.
			// The hourglass ends between 6 s and 6.2 s unscaled, and full speed is back one frame
			// later.
			Assert.True(EngineLoop.RunUntil(() => Time.timeScale == 0.5f, 120));
			Assert.InRange(Time.unscaledTime - start, 0.9f, 1.2f);
			Assert.True(EngineLoop.RunUntil(() => !car.abilityManager.IsAbilityActive(Vehicle.Ability.Hourglass), 1000));
			Assert.InRange(Time.unscaledTime - start, 6f, 6.2f);
			EngineLoop.Frame();
			Assert.Equal(1f, Time.timeScale);
			Assert.Empty(EngineLoop.Errors);
		}

		[Fact]
		public void HoldingTheSlowButtonSlowsTimeUntilReleased()
		{
			BuildRun();
			// The button is made outside roots on an object that starts on, so it works without
			// the scene switch-on.
			TimeControlButton slow = new GameObject("Slow").AddComponent<TimeControlButton>();
			slow.direction = TimeControlButton.Direction.Slow;

			slow.OnPointerDown(null);
			EngineLoop.RunFrames(60);
			// Held for 60 frames, the scale settles between 0.2 and 0.25. Releasing it restores 1
			// on the next frame.
			Assert.InRange(Time.timeScale, 0.2f, 0.25f);

			slow.OnPointerUp(null);
			EngineLoop.Frame();
			Assert.Equal(1f, Time.timeScale);
			Assert.Empty(EngineLoop.Errors);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void ScreenshotModeFreezesTimeThenReturnsToItsScreen(bool afterCrash)
		{
			BuildRun();
			if (afterCrash)
				HitGround(car);
			// The screen is read rather than assumed: Game, or the screen after an unarmored
			// ground hit. A second ScreenshotMode call must return to it.
			HUDManager.Screen before = hud.GetCurrentScreen();

			GameManager.instance.ScreenshotMode();
			EngineLoop.Frame();
			Assert.Equal(HUDManager.Screen.Screenshot, hud.GetCurrentScreen());
			Assert.Equal(0f, Time.timeScale);

			GameManager.instance.ScreenshotMode();
			EngineLoop.Frame();
			Assert.Equal(before, hud.GetCurrentScreen());
			Assert.Equal(1f, Time.timeScale);
			Assert.Empty(EngineLoop.Errors);
		}

		[Theory]
		[InlineData("Body", true)]
		[InlineData("Body/DriverPosition/Rider/Chest", false)]
		public void FallingOffACliffEndsTheDriveOnlyForTheCar(string part, bool carCliffed)
		{
			BuildRun();
			// The hourglass pickup turns slow-time mode on first, so the test can see whether the
			// cliff zone ends it.
			Touch(Spawn(PickupType.HourglassPickup), car);
			GameObject zone = new GameObject("CliffZone", typeof(BoxCollider), typeof(CliffCamZone));
			// The car's Body in the zone marks the car cliffed, opens Crashed and ends slow time.
			// The rider's chest marks only the driver, leaving the Game screen and slow time as
			// they were.
			zone.SendMessage("OnTriggerEnter", car.transform.Find(part).GetComponent<Collider>());

			Assert.Equal(carCliffed, car.cliffed);
			Assert.Equal(!carCliffed, car.myDriver.cliffed);
			Assert.Equal(carCliffed ? HUDManager.Screen.Crashed : HUDManager.Screen.Game, hud.GetCurrentScreen());
			Assert.Equal(!carCliffed, TimeScaleController.instance.slowTimeMode);
			Assert.Empty(EngineLoop.Errors);
		}

		[Fact]
		public void AStoredPowerUpBoughtInTheShopIsFiredFromItsButtonAndSpent()
		{
			BuildRun();
			// One purchased LMG, its shop duration and SetupAbilities make the LMG button show on
			// the next frame. Clicking fires it for 10 s and spends the stored one, taking the
			// count to 0.
			GameData.AddLMGsFromPurchases(1);
			car.abilityManager.SetIAPItemDuration(Vehicle.Ability.LMG);
			car.abilityManager.SetupAbilities();
			EngineLoop.Frame();
			Assert.True(hud.transform.Find("GameScreen/Root/LMG").gameObject.activeSelf);
			Assert.False(car.abilityManager.IsAbilityActive(Vehicle.Ability.LMG));

			Click(hud, "GameScreen/Root/LMG");

			Assert.True(car.abilityManager.IsAbilityActive(Vehicle.Ability.LMG));
			Assert.Equal(10f, car.abilityManager.GetAbilityDuration(Vehicle.Ability.LMG));
			Assert.Equal(0, GameData.GetTotalLMGCount());
			Assert.False(car.abilityManager.HasStoredAbility((int)Vehicle.Ability.LMG));
			Assert.Empty(EngineLoop.Errors);
		}

		[Fact]
		public void TrackRulesPickByWeightAndByState()
		{
			GenerationRules rules = new GenerationRules();
			// The text declares a Level rule for mode "snowy", with an Ice:2 production that
			// applies under the "snow" state and a plain Road:1-3 -Turn production, plus a Road
			// rule with weights 3 and 1 for Flat and Bump.
			rules.Parse("# test\nLevel [snowy]\n\t(snow) Ice:2\n\tRoad:1-3 -Turn\n\nRoad\n\t%3 Flat\n\t%1 Bump\n", "test");

			Assert.True(rules.TryGetRule("Level", out ProductionRule level));
			Assert.Equal(rules.GetModeFlags(new[] { "snowy" }).requirements, level.mode);
			SymbolRange ice = level.GetProduction(0f, rules.GetLogicState(new[] { "snow" }))[0];
			// A single count gives min = max, so Ice:2 reads as (Ice, 2, 2); Road:1-3 reads as
			// (Road, 1, 3).
			Assert.Equal(("Ice", 2, 2), (ice.symbol, ice.min, ice.max));
			SymbolRange[] plain = level.GetProduction(0f, 0);
			Assert.Equal(("Road", 1, 3), (plain[0].symbol, plain[0].min, plain[0].max));
			Assert.Equal("-Turn", plain[1].symbol);

			Assert.True(rules.TryGetRule("Road", out ProductionRule road));
			// The test's 0.7 and 0.8 fall on either side of 3 / (3 + 1) = 0.75, where the weighted
			// pick changes from Flat to Bump.
			Assert.Equal("Flat", road.GetProduction(0.7f, 0)[0].symbol);
			Assert.Equal("Bump", road.GetProduction(0.8f, 0)[0].symbol);
			// Level and Road have rules of their own, so only the four symbols with none are
			// terminal, "-Turn" keeping its dash.
			Assert.Equal(new HashSet<string> { "Ice", "-Turn", "Flat", "Bump" }, rules.GetTerminalSymbolsSet());
		}

		[Fact]
		public void AReplaysRulesHashesRoundTripAndOnlyKnownRulesVerify()
		{
			string path = Global.ResourceRoot + "/rules";
			GenerationRules rules = GenerationRules.FromResource(path);
			WorldBuilderRecordingInfo info = new WorldBuilderRecordingInfo
				{ seed = 42, rulesHash = rules.hash, propRulesHash = GenerationRules.FromResource(Global.ResourceRoot + "/prop_rules").hash };
			MemoryStream stream = new MemoryStream();
			info.Write(new BinaryWriter(stream));
			// The stream is rewound, or the reader would start at the end of what was just
			// written.
			stream.Position = 0;
			WorldBuilderRecordingInfo read = new WorldBuilderRecordingInfo();
			read.Read(new BinaryReader(stream));

			Assert.Equal((42, info.rulesHash, info.propRulesHash), (read.seed, read.rulesHash, read.propRulesHash));
			Assert.True(read.VerifyRulesCanLoad());
			read.rulesHash = new string('0', 32);
			Assert.False(read.VerifyRulesCanLoad());
			Assert.Equal(rules.hash, GenerationRules.FromResource(path, read.rulesHash).hash);
		}

		[Fact]
		public void ALaunchVelocityLandsOnItsTarget()
		{
			Vector3 v = Parabola.FindLaunchVelocity(Vector3.zero, new Vector3(10f, 0f, 0f), 45f);
			// Time in the air is 2·vy / g. For example, with g = 9.81 a 45° shot 10 m away needs
			// vx = vy ≈ 7.0 m/s and flies ≈ 1.43 s, carrying 7.0 × 1.43 ≈ 10 m.
			float flight = 2f * v.y / -Physics.gravity.y;

			Assert.Equal(v.x, v.y, 3);
			Assert.Equal(10f, v.x * flight, 2);
			Assert.Equal(0f, v.z, 3);
		}

		[Theory]
		[InlineData(25f, 270f)]
		[InlineData(80f, 180f)]
		public void TheSpeedoNeedleFollowsTheCarsSpeed(float speed, float angle)
		{
			BuildRun();
			SpeedoNeedle needle = new GameObject("Needle", typeof(RectTransform)).AddComponent<SpeedoNeedle>();
			// With a peak of 50 and a maximum angle of -180, a speed of 25 is half the peak,
			// giving -90°, which localEulerAngles reports as 270. A speed of 80 is over the peak
			// and stops at -180, reported as 180.
			needle.peakVelocity = 50f;
			needle.needleMax = -180f;
			car.rBody.isKinematic = true;
			car.rBody.velocity = new Vector3(0f, 0f, speed);

			EngineLoop.Frame();

			Assert.Equal(angle, needle.transform.localEulerAngles.z, 1);
		}
		// The run's start as the map's Go button makes it: the cameras come from their prefab.
		void StartRun()
		{
			// The camera rig is made under the switched-off prefabs holder, as a prefab
			// GameManager copies when the run starts. The crash and cockpit cameras are assigned
			// by hand, and the cockpit starts off.
			GameObject rig = Node(prefabs, "CameraRig");
			Node(rig.transform, "Camera", typeof(Camera), typeof(CameraNoise));
			Node(rig.transform, "CrashCam", typeof(Camera), typeof(CrashCam));
			Node(rig.transform, "Cockpit", typeof(Camera), typeof(Lookat), typeof(DynamicFOV));
			CameraManager cameras = rig.AddComponent<CameraManager>();
			cameras.crashCam = rig.transform.Find("CrashCam").gameObject;
			cameras.cockpitCam = rig.transform.Find("Cockpit").gameObject;
			cameras.cockpitCam.SetActive(false);
			cameras.stateSettings = new[] { new CameraManager.CameraSettings() };
			GameManager.instance.cameraManagerPrefab = rig;
			GameManager.instance.worldBuilder = world.gameObject;
			// Coming back from the reload a changed selection makes, which skips the intro cutscene.
			StartScreen.quickStart = true;
			try
			{
				GameManager.TriggerGameStart();
			}
			finally
			{
				StartScreen.quickStart = false;
			}
		}

		[Fact]
		public void GoStartsTheRunWithTheCarMovingAndTheCamerasFollowing()
		{
			BuildRun();
			StartRun();
			EngineLoop.RunFrames(2);

			Assert.True(GameManager.gameStarted);
			Assert.False(GameManager.introMode);
			Assert.Equal(HUDManager.Screen.Game, hud.GetCurrentScreen());
			Assert.Same(car, CameraManager.instance.myVehicle);
			Assert.NotNull(world.GetLastSection());
			// Two frames after the start the car is already moving at 20 to 28 m/s, and the camera
			// manager follows it.
			Assert.InRange(car.rBody.velocity.magnitude, 20f, 28f);
			Assert.Empty(EngineLoop.Errors);
		}
		[Fact]
		public void TheCameraButtonSwitchesToTheCockpitAndBackAndKeepsTheChoice()
		{
			BuildRun();
			StartRun();
			EngineLoop.Frame();
			int changes = 0;
			Action count = () => changes++;
			CameraManager.onCameraChanged += count;
			try
			{
				Click(hud, "GameScreen/Pause");
				EngineLoop.Frame();
				// The camera button is on the pause screen, so the game is paused first. Each
				// press flips the view, stores it in CockpitView (1 for cockpit, 0 for back) and
				// hides or shows the rider's head; two presses raise two change events.
				Click(hud, "PauseScreen/Camera");
				EngineLoop.RunFrames(2);
				Assert.True(CameraManager.instance.cockpit);
				Assert.Equal(1, PlayerPrefs.GetInt("CockpitView"));
				Assert.False(car.myDriver.head.gameObject.activeSelf);
				Assert.Same(CameraManager.instance.cockpitCam.transform, CameraManager.instance.activeCameraTransform);

				Click(hud, "PauseScreen/Camera");
				Assert.False(CameraManager.instance.cockpit);
				Assert.Equal(0, PlayerPrefs.GetInt("CockpitView"));
				Assert.True(car.myDriver.head.gameObject.activeSelf);
				Assert.Equal(2, changes);
			}
			finally
			{
				CameraManager.onCameraChanged -= count;
			}
			Assert.Empty(EngineLoop.Errors);
		}

		[Fact]
		public void GoAfterChangingTheThemeReloadsTheSceneFirst()
		{
			BuildRun();
			ThemeInfo.SetTheme(1);
			try
			{
				// With the theme changed, Go only sets quickStart and reloads the scene (build
				// index 2 on the next frame) instead of starting. The theme and quickStart are put
				// back in finally.
				GameManager.TriggerGameStart();
				Assert.True(StartScreen.quickStart);
				Assert.False(GameManager.gameStarted);
				EngineLoop.Frame();
				Assert.Equal(2, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
				Assert.True(EngineLoop.RunUntil(() => !SkyboxRenderer.asyncLoadInProgress, 60));
			}
			finally
			{
				StartScreen.quickStart = false;
				ThemeInfo.SetTheme(0);
			}
			Assert.Empty(EngineLoop.Errors);
		}
		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void ATreeBreaksOnlyWhenTheCarCanTakeTheHit(bool armored)
		{
			BuildRun();
			if (armored)
				car.abilityManager.ActivateAbility(Vehicle.Ability.Armor);
			GameObject tree = new GameObject("Tree");
			GameObject trunk = new GameObject("Trunk", typeof(BoxCollider));
			trunk.transform.SetParent(tree.transform, false);
			DestructibleProp prop = trunk.AddComponent<DestructibleProp>();
			prop.isTree = prop.canStopCar = true;
			prop.effects = new EffectsSet[0];

			// The car's Body enters the trunk's trigger. With an armor point the tree breaks (its
			// object switches off) and the point is spent (1 → 0); without one the tree stays.
			// Neither case crashes the car.
			trunk.SendMessage("OnTriggerEnter", car.transform.Find("Body").GetComponent<Collider>());

			Assert.Equal(!armored, tree.activeSelf);
			Assert.Equal(0, car.abilityManager.GetCurrentArmorPoints());
			Assert.False(car.crashed);
			Assert.Empty(EngineLoop.Errors);
		}
	}
}
