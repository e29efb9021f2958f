/*
 * Exercises the game's tween, pool, input, layout, mesh-filter, grammar, bake and sky tools by
 * building GameObjects and components in code, stepping the engine with EngineLoop and asserting
 * what ends up on screen or in meshes. Several tests set fields while a GameObject is inactive and
 * activate it afterwards, so enable-time setup sees the configured values. Screen resolution and
 * the working directory are process-wide, so tests that change them restore them in finally
 * blocks. Several tests also require EngineLoop.Errors to stay empty after the frames they run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The game's tools: tweens, the prefab pool, list and plinth input, orientation switches, canvas
	/// placement, the vertex colour filters, the prop bake and its cache, and the theme's sky.
	/// </summary>
	public class ToolTests : EngineTest
	{
		// A flat square at height y whose normals point along ny, in one colour.
		static Mesh Quad(string name, float y, float ny, Color color)
		{
			// Builds two triangles (0,1,2 and 0,2,3) over four corners at height y, so a caller
			// can tell faces apart by height, normal direction and colour.
			Mesh mesh = new Mesh();
			mesh.name = name;
			mesh.vertices = new[] { new Vector3(0, y, 0), new Vector3(1, y, 0), new Vector3(1, y, 1), new Vector3(0, y, 1) };
			mesh.normals = new[] { new Vector3(0, ny, 0), new Vector3(0, ny, 0), new Vector3(0, ny, 0), new Vector3(0, ny, 0) };
			mesh.colors = new[] { color, color, color, color };
			mesh.SetIndices(new[] { 0, 1, 2, 0, 2, 3 }, MeshTopology.Triangles, 0);
			return mesh;
		}

		[Theory]
		[InlineData(TweenMode.Once, 1f, false)]
		[InlineData(TweenMode.Loop, 0.25f, true)]
		[InlineData(TweenMode.PingPong, 0.75f, true)]
		public void AColourTweenRunsOnceLoopsOrPingPongs(TweenMode mode, float progress, bool playing)
		{
			// The object stays inactive until to and mode are set, so the tween's setup on
			// activation reads the configured values rather than the defaults.
			GameObject go = new GameObject("Panel");
			go.SetActive(false);
			Image image = go.AddComponent<Image>();
			TweenColor tween = go.AddComponent<TweenColor>();
			tween.to = Color.red;
			tween.mode = mode;
			int ends = 0;
			tween.onEnd.AddListener(() => ends++);
			go.SetActive(true);

			// Each mode gets the same 75 frames, and each must report exactly one end: Once stops,
			// while Loop and PingPong keep playing from a different point.
			EngineLoop.RunFrames(75);

			Assert.NotNull(GameObject.Find("TweenManager"));
			Assert.Equal(1, ends);
			Assert.Equal(playing, tween.isPlaying);
			// Image starts white and tweens to red, so red stays at 1 and green falls from 1 to 0;
			// progress 0.25 for Loop means green reads 0.75, and Once at its end reads 0.
			Assert.Equal(1f - progress, image.color.g, 2);
			Assert.Equal(1f, image.color.r, 2);
		}

		[Fact]
		public void AFinishedTweenPlaysBackToItsStartAndResetsWhenDisabled()
		{
			// Scale tweens from zero to the object's starting scale of one; 70 frames lets the
			// forward run finish before reversing.
			GameObject go = new GameObject("Popup");
			TweenScale tween = go.AddComponent<TweenScale>();
			tween.from = Vector3.zero;
			tween.Reset();
			tween.Play();
			EngineLoop.RunFrames(70);
			// The listener is added after the forward run, so begins counts only the reversed
			// run's start.
			int begins = 0;
			tween.onBegin.AddListener(() => begins++);

			tween.ReverseAndPlay();
			EngineLoop.RunFrames(30);
			// Thirty frames into the reverse the scale is about halfway, 0.5; forty more bring it
			// back to zero.
			Assert.Equal(0.5f, go.transform.localScale.x, 1);
			EngineLoop.RunFrames(40);
			Assert.Equal(1, begins);
			Assert.Equal(Vector3.zero, go.transform.localScale);

			// Disabling mid-run must stop the tween and put the scale back to its start value of
			// zero.
			tween.Play();
			EngineLoop.RunFrames(30);
			go.SetActive(false);
			Assert.False(tween.isPlaying);
			Assert.Equal(Vector3.zero, go.transform.localScale);
		}

		[Fact]
		public void ThePoolHandsOutInactiveCopiesTakesThemBackAndGrowsWhenEmpty()
		{
			GameObject coin = new GameObject("Coin");
			ObjectPool pool = new GameObject("Pickups").AddComponent<ObjectPool>();
			// The source object is registered, not handed out: the first copy is not the same
			// object as coin.
			pool.Init(new[] { coin }, true);
			Assert.False(pool.HasCheckouts());

			GameObject first = pool.GetObject("Coin");
			GameObject second = pool.GetObject(0);
			Assert.NotSame(first, second);
			Assert.NotSame(coin, first);
			Assert.Equal("Coin", second.name);
			Assert.False(second.activeSelf);
			Assert.True(pool.HasCheckouts());

			second.SetActive(true);
			// A released copy is deactivated, reparented under the pool and handed out again on
			// the next request for the same name.
			pool.ReleaseObject(second);
			Assert.False(second.activeSelf);
			Assert.Same(pool.transform, second.transform.parent);
			Assert.Same(second, pool.GetObject("Coin"));
			// An unknown name yields null on checkout, but releasing an object the pool never knew
			// throws.
			Assert.Null(pool.GetObject("Crow"));
			Assert.Throws<KeyNotFoundException>(() => pool.ReleaseObject(new GameObject("Crow")));
		}

		[Theory]
		[InlineData(true, -0.25f)]
		[InlineData(false, 0.5f)]
		public void DraggingAListPastItsRadiusAsksForTheNextItem(bool accepted, float progression)
		{
			GameObject go = new GameObject("Carousel", typeof(RectTransform));
			SnapListController list = go.AddComponent<SnapListController>();
			List<int> asked = new List<int>();
			list.onDirectionIncrement = dir => { asked.Add(dir); return accepted; };
			// One frame lets the controller start before the drag events arrive.
			EngineLoop.Frame();

			list.OnBeginDrag(new PointerEventData(null));
			// A 300-unit leftward drag is past the radius the test title refers to, so the
			// controller asks for direction 1 once; the progression it keeps is -0.25 when the
			// increment is accepted and 0.5 when it is refused.
			list.OnDrag(new PointerEventData(null) { delta = new Vector2(-300, 40) });
			EngineLoop.Frame();

			Assert.Equal(new[] { 1 }, asked);
			Assert.Equal(progression, list.progression, 3);
		}

		[Fact]
		public void PortraitAndLandscapeObjectsFollowTheScreenShape()
		{
			GameObject tall = new GameObject("Tall"), wide = new GameObject("Wide");
			GameObject tallLogo = new GameObject("TallLogo"), wideLogo = new GameObject("WideLogo");
			GameObject host = new GameObject("Layout");
			// Inactive so both components see their object lists when the host is enabled.
			host.SetActive(false);
			EnableObjectOnOrientation lists = host.AddComponent<EnableObjectOnOrientation>();
			lists.portraitObjects = new[] { tall };
			lists.landscapeObjects = new[] { wide };
			AspectObjectHandler handler = host.AddComponent<AspectObjectHandler>();
			handler.manageOwnOrientationCheck = true;
			handler.portraitObject = tallLogo;
			handler.ladscapeObject = wideLogo;
			host.SetActive(true);
			try
			{
				// 1080x1920 is taller than wide, so the portrait objects must be on and the
				// landscape ones off after one frame.
				Screen.SetResolution(1080, 1920, true);
				EngineLoop.Frame();
				Assert.Equal(new[] { true, false, true, false }, new[] { tall.activeSelf, wide.activeSelf, tallLogo.activeSelf, wideLogo.activeSelf });

				Screen.SetResolution(1920, 1080, true);
				EngineLoop.Frame();
				Assert.Equal(new[] { false, true, false, true }, new[] { tall.activeSelf, wide.activeSelf, tallLogo.activeSelf, wideLogo.activeSelf });
			}
			finally
			{
				// Resolution is shared by every test, so it goes back to 1280x720 whatever
				// happened.
				Screen.SetResolution(1280, 720, true);
			}
		}

		[Theory]
		[InlineData(1920, 1080, 1.5f)]
		[InlineData(800, 480, 0.625f)]
		public void TheCanvasScalesByScreenAreaInSteps(int width, int height, float scale)
		{
			GameObject go = new GameObject("Canvas");
			Canvas canvas = go.AddComponent<Canvas>();
			go.AddComponent<DraranorCanvasScaler>();
			try
			{
				Screen.SetResolution(width, height, true);
				EngineLoop.Frame();
				// 1920x1080 must give a scale factor of 1.5 and 800x480 one of 0.625.
				Assert.Equal(scale, canvas.scaleFactor);
			}
			finally
			{
				Screen.SetResolution(1280, 720, true);
			}
		}

		[Fact]
		public void AWorldPointIsPlacedOnTheCanvasAroundItsCentre()
		{
			Camera cam = new GameObject("Camera").AddComponent<Camera>();
			RectTransform canvas = new GameObject("Canvas", typeof(RectTransform)).GetComponent<RectTransform>();
			canvas.sizeDelta = new Vector2(1080, 1920);
			canvas.pivot = new Vector2(0.5f, 0.5f);

			// A point ten units in front of the camera at the viewport centre must map to the
			// canvas origin, since the pivot is the centre.
			Vector3 centre = canvas.WorldToCanvasPosition(cam, cam.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 10)));
			Vector3 corner = canvas.WorldToCanvasPosition(cam, cam.ViewportToWorldPoint(new Vector3(1f, 0f, 10)));

			Assert.True(Vector3.Distance(Vector3.zero, centre) < 0.01f, centre.ToString());
			// The viewport's bottom-right corner maps to half the width right and half the height
			// down: 1080/2 = 540 and -1920/2 = -960.
			Assert.True(Vector3.Distance(new Vector3(540, -960, 0), corner) < 0.1f, corner.ToString());
		}

		[Fact]
		public void ThePlinthTurnsTheShortWayToItsRestAngle()
		{
			Pivot plinth = new GameObject("Plinth").AddComponent<Pivot>();
			plinth.transform.rotation = Quaternion.Euler(0, 350, 0);
			plinth.restAngle = new Vector2(0, 20);

			plinth.Rest();
			EngineLoop.RunFrames(3);
			float early = plinth.transform.eulerAngles.y;
			EngineLoop.RunFrames(120);

			// From 350 to 20 the short way crosses 0 (30 degrees) instead of going back 330, so
			// three frames in the angle must be above 350 or below 20.
			Assert.True(early > 350f || early < 20f, early.ToString());
			Assert.Equal(20f, plinth.transform.eulerAngles.y, 1);
		}

		[Fact]
		public void ContentFillsAndHidesUiElementsAndOnlyOneChildStaysOn()
		{
			GameObject row = new GameObject("Row");
			Text label = new GameObject("Label").AddComponent<Text>();
			label.transform.SetParent(row.transform, false);
			Image icon = new GameObject("Icon").AddComponent<Image>();
			icon.transform.SetParent(row.transform, false);
			Sprite sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);

			// Get<Text> looks the child up by name from the row; the label's text and the icon's
			// sprite must be set.
			row.Get<Text>("Label").SetActiveContent("Go");
			icon.SetActiveContent(sprite);
			Assert.Equal("Go", label.text);
			Assert.Same(sprite, icon.sprite);

			// Null content hides the element, and GetChildren then returns only the still-active
			// icon.
			label.SetActiveContent(null);
			Assert.False(label.gameObject.activeSelf);
			Assert.Equal(new[] { icon.gameObject }, row.GetChildren());

			// Turns on the named child and turns off every other child of the row.
			row.transform.EnableOnlyChild("Label");
			Assert.Equal(new[] { true, false }, new[] { label.gameObject.activeSelf, icon.gameObject.activeSelf });
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void SnowWhitensOnlyUpwardFaces(bool snow)
		{
			// With the snow flag the filter changes colours; with no flags it must leave them as
			// they are.
			int flags = VertexFilter.GetFlags(snow ? new[] { "snow" } : new string[0]);
			Mesh mesh = Quad("Slope" + snow, 0, 1, new Color(0.5f, 0.5f, 0.5f));
			// The first two vertices face up and the last two face sideways, so only vertices 0
			// and 1 may change.
			mesh.normals = new[] { Vector3.up, Vector3.up, Vector3.right, Vector3.right };
			MeshFilter filter = new GameObject("Meshes").AddComponent<MeshFilter>();
			filter.sharedMesh = mesh;

			VertexFilter.RebakeMesh(filter, flags);

			Color[] colors = filter.sharedMesh.colors;
			// The filter gets a new mesh named with a _rebake suffix; under snow the grey 0.5
			// upward vertex reads 0.75 red and 0.8 blue, and the sideways one stays 0.5.
			Assert.Equal(mesh.name + "_rebake", filter.sharedMesh.name);
			Assert.Equal(snow ? 0.75f : 0.5f, colors[0].r, 2);
			Assert.Equal(snow ? 0.8f : 0.5f, colors[0].b, 2);
			Assert.Equal(0.5f, colors[2].r, 2);
		}

		[Fact]
		public void GrammarRulesFollowTheThemeStateAndRepeatCounts()
		{
			GenerationRules rules = new GenerationRules();
			// Root offers Snowman under the snow condition and otherwise A twice then B, as the
			// assertions below expect.
			rules.Parse("Root\n\t(snow) Snowman\n\tA:2 B\n", "test");
			int snow = rules.GetLogicState(new[] { "snow" });

			SequenceProducer plain = new SequenceProducer(rules, "Root", new System.Random(1), 0);
			SequenceProducer snowy = new SequenceProducer(rules, "Root", new System.Random(1), snow);

			// Both producers use seed 1; with logic state 0 the snow branch is skipped, and null
			// marks the end of the sequence.
			Assert.Equal(new[] { "A", "A", "B", null }, new[] { plain.GetNextSymbol(), plain.GetNextSymbol(), plain.GetNextSymbol(), plain.GetNextSymbol() });
			Assert.Equal(new[] { "Snowman", null }, new[] { snowy.GetNextSymbol(), snowy.GetNextSymbol() });
		}

		// A prop with an upward and a downward face in one bake material, lit from above.
		GameObject Prop(VertexBakeConfig config, Material stone, bool both)
		{
			GameObject prop = new GameObject("Rock");
			// Kept inactive until bakeConfig is set, so BakedPropMesh finds its config when the
			// caller activates the prop.
			prop.SetActive(false);
			foreach (string face in both ? new[] { "Top", "Bottom" } : new[] { "Top" })
			{
				GameObject part = new GameObject(face);
				part.transform.SetParent(prop.transform, false);
				// Top sits at height 1 facing up, Bottom at height 0 facing down, both white so
				// only lighting changes their colour.
				part.AddComponent<MeshFilter>().sharedMesh = Quad(face, face == "Top" ? 1 : 0, face == "Top" ? 1 : -1, Color.white);
				part.AddComponent<MeshRenderer>().sharedMaterial = stone;
			}
			prop.AddComponent<BakedPropMesh>().bakeConfig = config;
			return prop;
		}

		[Fact]
		public void APropBakesItsLitMeshesIntoOneAndTheCacheServesItAfterARestart()
		{
			string cwd = Environment.CurrentDirectory;
			// The working directory moves into dataDir for this test and is restored in finally,
			// so later tests see the original.
			Directory.CreateDirectory(dataDir);
			Environment.CurrentDirectory = dataDir;
			try
			{
				ThemeInfo.SetTheme(0);
				// Black ambient leaves the sun as the only light, so a face's colour depends only
				// on whether it faces the sun.
				RenderSettings.ambientSkyColor = RenderSettings.ambientEquatorColor = RenderSettings.ambientGroundColor = Color.black;
				Light sun = new GameObject("Sun").AddComponent<Light>();
				sun.type = LightType.Directional;
				sun.color = new Color(0.5f, 0.5f, 0.5f);
				// Rotating 90 degrees about X points the directional light straight down, lighting
				// Top fully and Bottom not at all.
				sun.transform.rotation = Quaternion.Euler(90, 0, 0);
				Material stone = new Material((Shader)null) { name = "Stone" };
				Material baked = new Material((Shader)null) { name = "Baked" };
				VertexBakeConfig asset = new VertexBakeConfig { name = "PropBake", cacheVersion = "1" };
				asset.bakeGroups = new[] { new VertexBakeConfig.BakeGroup {
					sources = new[] { new VertexBakeConfig.BakeSource { material = stone, light = true } },
					target = new VertexBakeConfig.BakeTarget { material = baked, outputColors = true } } };

				// Each prop gets its own copy of the config asset; the first bake is saved and
				// then unloaded, which stands for quitting the game.
				GameObject prop = Prop(UnityEngine.Object.Instantiate(asset), stone, true);
				prop.SetActive(true);
				VertexBakeConfig.SaveAllBakes();
				VertexBakeConfig.UnloadAllBakes();

				// The restart: a new config reads the cache, so the prop's own (different) parts are not baked.
				GameObject again = Prop(UnityEngine.Object.Instantiate(asset), stone, false);
				again.SetActive(true);

				foreach (GameObject p in new[] { prop, again })
				{
					Assert.Equal(1, p.transform.childCount);
					// Both props end with a single child holding the baked mesh, which replaces
					// their own parts.
					Mesh mesh = p.transform.Find("Baked_LOD0").GetComponent<MeshFilter>().sharedMesh;
					Color32[] colors = mesh.colors32;
					Assert.Equal(8, mesh.vertexCount);
					// Eight vertices are the two four-vertex quads merged; a white top lit at 0.5
					// gives 0.5 x 255 = 127.5, hence 126 to 128, and the unlit bottom gives 0. The
					// second prop only has Top, so eight vertices show it got the cached mesh.
					Assert.InRange(colors[0].r, (byte)126, (byte)128);
					Assert.Equal(0, colors[4].r);
				}
				Assert.Empty(EngineLoop.Errors);
			}
			finally
			{
				Environment.CurrentDirectory = cwd;
			}
		}

		[Fact]
		public void TheThemesSkyIsLoadedFromItsSixFacesAndApplied()
		{
			new GameObject("Global").AddComponent<Global>();
			ThemeInfo.SetTheme(1);
			SkyboxRenderer.Unload(99);

			SkyboxRenderer.ApplySkybox();

			Assert.False(SkyboxRenderer.asyncLoadInProgress);
			Assert.Empty(EngineLoop.Errors);
			Assert.Equal("NewSky", RenderSettings.skybox.name);
			Cubemap sky = (Cubemap)SkyboxRenderer.skyMaterial.GetTexture("_Tex");
			Assert.Same(SkyboxRenderer.currentTex, sky);
			// The sky's face size is 512 on devices with at most 768 MB of memory and 1024
			// otherwise.
			Assert.Equal(SystemInfo.systemMemorySize <= 768 ? 512 : 1024, sky.width);
		}
	}
}
