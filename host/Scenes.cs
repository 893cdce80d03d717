// The scenes, built in code as the engine would load them: the objects, their components and the
// references a scene file would hold. The game's own scripts do the rest once the scene is awake.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public partial class GameHost
{
	// The levels, in the database's order, as tile text. Three columns before the grid: carriage C,
	// locomotive L and the tunnel's locked mouth -; one column after: the outer exit door D.
	// On the grid: . free, # obstacle, - | locked straight, + crossing, < > ^ v an unlocked track end
	// pointing back along its line, A B a wormhole pair.
	static readonly string[][] layouts =
	{
		new[]
		{
			"   ..#.... ",
			"   ....A.. ",
			"CL-<..+..-D",
			"   ....... ",
			"   ..B.... ",
		},
		new[]
		{
			"   ..... ",
			"CL-<.#..D",
			"   ..+.. ",
			"   ..... ",
		},
		new[]
		{
			"   ..#.... ",
			"   ....A.. ",
			"CL-<..+..-D",
			"   ....... ",
			"   ..B...# ",
		},
		new[]
		{
			"   ..... ",
			"CL-<.#..D",
			"   ..+.. ",
			"   ....# ",
		},
		new[]
		{
			"   ..#.... ",
			"   ....A.. ",
			"CL-<..+..-D",
			"   ....... ",
			"   ..B..#. ",
		},
		new[]
		{
			"   ..... ",
			"CL-<.#..D",
			"   ..+.. ",
			"   ...#. ",
		},
		new[]
		{
			"   ..#.... ",
			"   ....A.. ",
			"CL-<..+..-D",
			"   ....... ",
			"   ..B.#.. ",
		},
	};

	// The level select map as a scene holds it: each icon's place on the map and its unlock gate.
	static readonly Vector2[] iconPositions = { new Vector2(0, 300), new Vector2(200, 400), new Vector2(200, 200), new Vector2(0, -100), new Vector2(200, -100), new Vector2(450, 200), new Vector2(650, 200) };
	/// <summary>
	/// iconPositions and iconGates are indexed by level number and connection ends, so both need
	/// one entry for every level in the database, as does layouts.
	/// </summary>
	static readonly LevelUnlockPrerequisiteLogicGate[] iconGates = { LevelUnlockPrerequisiteLogicGate.And, LevelUnlockPrerequisiteLogicGate.And, LevelUnlockPrerequisiteLogicGate.And, LevelUnlockPrerequisiteLogicGate.Or, LevelUnlockPrerequisiteLogicGate.And, LevelUnlockPrerequisiteLogicGate.Secondary, LevelUnlockPrerequisiteLogicGate.And };

	/// <summary>
	/// These are filled once by LoadAssets and shared by every scene build, so rebuilding a scene
	/// reuses the same asset objects.
	/// </summary>
	LevelDatabase levels;
	Achievements achievements;
	Strings strings;
	Sounds sounds;
	Material trackCurveMaterial, beamMaterial, indicatorMaterial;
	RuntimeAnimatorController yellowStar, whiteStar;
	/// <summary>
	/// Every canvas made by MakeCanvas is kept here and refitted each frame. Entries from unloaded
	/// scenes stay in the list; FitCanvas skips them because Unity compares destroyed objects equal
	/// to null.
	/// </summary>
	readonly List<RectTransform> canvases = new List<RectTransform>();

	/// <summary>
	/// Each JSON-backed asset is read from the Data folder beside the executable.
	/// </summary>
	void LoadAssets()
	{
		levels = Asset<LevelDatabase>("levels");
		achievements = Asset<Achievements>("achievements");
		strings = Asset<Strings>("strings");
		sounds = Asset<Sounds>("sounds");
		// Each public AudioClip field of Sounds is replaced by a one-second, mono, 44100 Hz clip
		// named after the field, so every sound reference is a live clip whatever the JSON held.
		foreach (var field in typeof(Sounds).GetFields().Where(f => f.FieldType == typeof(AudioClip)))
			field.SetValue(sounds, AudioClip.Create(field.Name, 44100, 1, 44100, false));
		// Materials are made from shaders looked up by name and given the same name, which is what
		// Inspect prints for them.
		trackCurveMaterial = new Material(Shader.Find("Track Curve")) { name = "Track Curve" };
		beamMaterial = new Material(Shader.Find("Beam")) { name = "Beam" };
		indicatorMaterial = new Material(Shader.Find("Active Tile Indicator")) { name = "Active Tile Indicator" };
		yellowStar = new RuntimeAnimatorController { name = "Yellow Star" };
		whiteStar = new RuntimeAnimatorController { name = "White Star" };
	}

	static T Asset<T>(string name) where T : ScriptableObject
	{
		// CreateInstance gives default field values, and FromJsonOverwrite then sets only the
		// fields present in the file. A missing file throws from ReadAllText.
		var asset = ScriptableObject.CreateInstance<T>();
		asset.name = name;
		JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", name + ".json")), asset);
		return asset;
	}

	void RegisterScenes()
	{
		Engine.RegisterScene("Main", BuildMain);
		Engine.RegisterScene("Level Select", BuildLevelSelect);
		Engine.RegisterScene("Credits", BuildCredits);
		// Each level scene is registered under its metadata filename and built from the layout
		// with the same index.
		for (int i = 0; i < levels.Metadata.Count; i++)
		{
			// Copying into a loop-local gives each registered builder its own layout instead of a
			// shared loop variable.
			var layout = layouts[i];
			Engine.RegisterScene(levels.Metadata[i].filename, () => BuildLevel(layout));
		}
		// The earlier input phase is wrapped rather than replaced. Canvases are resized to the
		// current screen first, then the queued input runs, so a screen change is applied before
		// pointer events land.
		var previous = Engine.InputPhase;
		Engine.InputPhase = () =>
		{
			foreach (var canvas in canvases) FitCanvas(canvas);
			previous();
		};
	}

	// Building blocks.

	static GameObject Make(string name, Transform parent, params Type[] components)
	{
		var go = new GameObject(name);
		// Parenting with worldPositionStays false keeps the fresh object at its local origin under
		// the parent.
		if (parent != null) go.transform.SetParent(parent, false);
		// Components are added in the order given, which sets their order on the object.
		foreach (var type in components) go.AddComponent(type);
		return go;
	}

	static RectTransform Ui(string name, Transform parent, float x, float y, float width, float height, params Type[] components)
	{
		var go = new GameObject(name, typeof(RectTransform));
		// Layer 5 is Unity's built-in UI layer.
		go.layer = 5;
		var rect = (RectTransform)go.transform;
		rect.SetParent(parent, false);
		// With the default centred anchors, the position is an offset from the parent's centre and
		// sizeDelta is the full size, e.g. a 160×60 button at (−540, 300).
		rect.anchoredPosition = new Vector2(x, y);
		rect.sizeDelta = new Vector2(width, height);
		foreach (var type in components) go.AddComponent(type);
		return rect;
	}

	/// <summary>A rect that fills its parent.</summary>
	static RectTransform Fill(string name, Transform parent, params Type[] components)
	{
		var rect = Ui(name, parent, 0, 0, 0, 0, components);
		// Anchors stretched to the parent's corners with a zero sizeDelta and position make the
		// rect exactly cover its parent.
		rect.anchorMin = Vector2.zero;
		rect.anchorMax = Vector2.one;
		return rect;
	}

	RectTransform MakeCanvas(string name)
	{
		var rect = Ui(name, null, 0, 0, 0, 0, typeof(Canvas));
		// The canvas is fitted at once so objects placed in it during the same build already see
		// its final size.
		FitCanvas(rect);
		canvases.Add(rect);
		return rect;
	}

	static void FitCanvas(RectTransform canvas)
	{
		if (canvas == null) return;
		// The rect is the screen's size with its centre at half that size, so for 1280×720 the
		// centre is (640, 360) and the lower-left corner sits at the world origin.
		canvas.sizeDelta = new Vector2(Screen.width, Screen.height);
		canvas.anchoredPosition = canvas.sizeDelta / 2;
	}

	static Button MakeButton(string name, Transform parent, float x, float y, UnityAction onClick = null, params Type[] more)
	{
		// Every button is 160×60 with an Image and a Button, followed by any extra component
		// types. The Image is the button's target graphic.
		var button = Ui(name, parent, x, y, 160, 60, new[] { typeof(Image), typeof(Button) }.Concat(more).ToArray()).GetComponent<Button>();
		button.targetGraphic = button.GetComponent<Image>();
		// A null onClick leaves the button without listeners; the game's scripts can attach their
		// own.
		if (onClick != null) button.onClick.AddListener(onClick);
		return button;
	}

	static T Option<T>(string name, Transform parent, float x, float y) where T : Component
	{
		// A menu option is a 160×60 rect carrying its control type and a LayoutMenuOption, which
		// the menu layouts collect through Rects.
		var rect = Ui(name, parent, x, y, 160, 60, typeof(Image), typeof(T), typeof(LayoutMenuOption));
		var hitbox = Ui(name + " Hitbox", rect, 0, 0, 0, 0, typeof(BoxCollider2D));
		hitbox.gameObject.layer = 11;
		// The hitbox child sits on layer 11 with a 220×100 collider, larger than the 160×60 option
		// it belongs to.
		hitbox.GetComponent<BoxCollider2D>().size = new Vector2(220, 100);
		return rect.GetComponent<T>();
	}

	static CanvasGroup Group(string name, Transform parent)
	{
		return Fill(name, parent, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
	}

	static Camera MakeCamera(string name, Transform parent)
	{
		var camera = Make(name, parent, typeof(Camera)).GetComponent<Camera>();
		// The MainCamera tag is what Camera.main looks for, and ScreenPoint relies on that for
		// objects outside a canvas.
		camera.tag = "MainCamera";
		return camera;
	}

	// The main scene: the controller, the music, the title screen and its save slots.

	void BuildMain()
	{
		// One controller object carries these components in this order. Progress and FatController
		// are then given the shared assets directly.
		var controllerObject = Make("Controller", null, typeof(Config), typeof(GooglePlayGameServices), typeof(Profiles), typeof(Progress), typeof(Logger));
		var progress = controllerObject.GetComponent<Progress>();
		progress.levels = levels;
		progress.achievements = achievements;
		var controller = controllerObject.AddComponent<FatController>();
		controller.levels = levels;
		controller.sounds = sounds;
		controller.strings = strings;
		controller.deltaTimeScale = 1;
		controller.queuedDeltaTimeScale = 2;
		controller.trackCurveMaterial = trackCurveMaterial;
		// A single beam material is wrapped in an array for the controller.
		controller.beamMaterials = new[] { beamMaterial };

		var music = Make("Music", null, typeof(Music)).GetComponent<Music>();
		// The menu and credits music each get their own child AudioSource under the Music object.
		music.menu.audio = Make("Menu Music", music.transform, typeof(AudioSource)).GetComponent<AudioSource>();
		music.credits.audio = Make("Credits Music", music.transform, typeof(AudioSource)).GetComponent<AudioSource>();

		controller.placeholderCamera = MakeCamera("Placeholder Camera", null).gameObject;
		// ExecuteEvents, RaycastAll in Scroll, and the Pointer event data all depend on an
		// EventSystem existing.
		Make("EventSystem", null, typeof(EventSystem));

		var canvas = MakeCanvas("Canvas");
		var title = Fill("Title Screen", canvas, typeof(TitleScreen), typeof(CanvasGroup)).GetComponent<TitleScreen>();
		title.group = title.GetComponent<CanvasGroup>();
		title.container = Fill("Title Container", title.transform);
		title.content = Fill("Title Content", title.container);
		var profiles = controllerObject.GetComponent<Profiles>();
		title.slots = new GameObject[3];
		// Three slots at x = −240, 0 and 240 open profile_1 to profile_3. The id is declared
		// inside the loop so each listener keeps its own id.
		for (int i = 0; i < 3; i++)
		{
			string id = "profile_" + (i + 1);
			title.slots[i] = MakeButton("Slot " + (i + 1), title.content, (i - 1) * 240, -100, () => { profiles.Open(id); controller.Continue(); }).gameObject;
		}
		var crossfader = Fill("Crossfader", canvas, typeof(Image), typeof(CanvasGroup)).GetComponent<CanvasGroup>();
		// The crossfader starts invisible and does not block raycasts, so it cannot swallow clicks
		// until the controller changes it.
		crossfader.alpha = 0;
		crossfader.blocksRaycasts = false;
		controller.crossfader = crossfader;

		if (demo)
		{
			var reset = Make("Auto Reset", null, typeof(AudioSource), typeof(AutoReset)).GetComponent<AutoReset>();
			reset.audio = reset.GetComponent<AudioSource>();
			reset.controller = controller;
			reset.progress = progress;
			reset.sounds = sounds;
			reset.background = Fill("Auto Reset Background", canvas, typeof(Image)).GetComponent<Image>();
			reset.text = Ui("Auto Reset Text", canvas, 0, 0, 600, 100, typeof(Text)).GetComponent<Text>();
			reset.totalTime = 10;
			reset.visibleTime = 3;
			reset.resetWarning = "Resetting in {0}";
		}
	}

	// The level select: the map of icons, lines and pack names, its buttons, the options menu and the
	// rate-the-game popup.

	void BuildLevelSelect()
	{
		MakeCamera("Level Select Camera", null);
		var canvas = MakeCanvas("Level Select Canvas");
		var levelSelect = Fill("Level Select", canvas, typeof(AudioSource), typeof(LevelSelect)).GetComponent<LevelSelect>();
		levelSelect.sounds = sounds;
		levelSelect.levels = levels;
		levelSelect.centerOnPackPadding = new Vector2(100, 100);

		// The hierarchy is Scroll View, then the masked Viewport, then Map, the scroll content
		// that holds the icons, lines and pack names.
		var scroll = Fill("Scroll View", levelSelect.transform, typeof(CanvasGroup), typeof(ScrollRectWithZoom)).GetComponent<ScrollRectWithZoom>();
		levelSelect.group = scroll.GetComponent<CanvasGroup>();
		levelSelect.scrollRect = scroll;
		scroll.viewport = Fill("Viewport", scroll.transform, typeof(Image), typeof(RectMask2D));
		levelSelect.mask = scroll.viewport.GetComponent<RectMask2D>();
		// The map starts at 1000×600, and AutoSizeRectTransform is given 100 px padding on each
		// axis.
		var map = Ui("Map", scroll.viewport, 0, 0, 1000, 600, typeof(AutoSizeRectTransform));
		map.GetComponent<AutoSizeRectTransform>().padding = new Vector2(100, 100);
		scroll.content = map;
		levelSelect.container = map;
		scroll.scrollSensitivity = 0.1f;

		var icons = new LevelIcon[levels.Metadata.Count];
		for (int i = 0; i < icons.Length; i++)
		{
			// Icons are named from 1 ("Level 1 Icon") while index stays 0-based. Each icon takes
			// its place and unlock gate from the arrays at the same index.
			var rect = Ui("Level " + (i + 1) + " Icon", map, iconPositions[i].x, iconPositions[i].y, 120, 120, typeof(Image), typeof(Button), typeof(Animator), typeof(LevelIcon));
			var icon = icons[i] = rect.GetComponent<LevelIcon>();
			icon.index = i;
			icon.prerequisites = iconGates[i];
			icon.button = rect.GetComponent<Button>();
			icon.button.targetGraphic = rect.GetComponent<Image>();
			icon.animator = rect.GetComponent<Animator>();
			string prefix = "Level " + (i + 1) + " ";
			// The state overlays share the icon's centre; the two text parts sit 70 px below it.
			icon.completed = Ui(prefix + "Completed", rect, 0, 0, 100, 100, typeof(Image)).gameObject;
			icon.completedText = Ui(prefix + "Completed Text", rect, 0, -70, 120, 30, typeof(Text)).gameObject;
			icon.locked = Ui(prefix + "Locked", rect, 0, 0, 60, 60, typeof(Image)).gameObject;
			icon.unlockedText = Ui(prefix + "Unlocked Text", rect, 0, -70, 120, 30, typeof(Text)).gameObject;
			icon.unlockedBackground = Ui(prefix + "Unlocked Background", rect, 0, 0, 110, 110, typeof(Image)).gameObject;
			icon.completedFirstBorder = Ui(prefix + "First Border", rect, 0, 0, 130, 130, typeof(Image)).gameObject;
			icon.completedSecondBorder = Ui(prefix + "Second Border", rect, 0, 0, 140, 140, typeof(Image)).gameObject;
			icon.yellowStarAnimatorController = yellowStar;
			icon.whiteStarAnimatorController = whiteStar;
		}
		foreach (var connection in levels.Connections)
		{
			var from = iconPositions[connection.from];
			var to = iconPositions[connection.to];
			string name = "Line " + (connection.from + 1) + "-" + (connection.to + 1);
			// Each line is centred between its two icons, as long as their distance, and turned by
			// the angle between them. From (0, 300) to (200, 400), this gives a centre of (100,
			// 350), a length of about 223.6 and an angle of about 26.6°.
			var rect = Ui(name, map, (from.x + to.x) / 2, (from.y + to.y) / 2, Vector2.Distance(from, to), 10, typeof(LevelConnectionLine));
			rect.localRotation = Quaternion.Euler(0, 0, Mathf.Atan2(to.y - from.y, to.x - from.x) * Mathf.Rad2Deg);
			var line = rect.GetComponent<LevelConnectionLine>();
			line.from = icons[connection.from];
			line.to = icons[connection.to];
			line.solid = Fill(name + " Solid", rect, typeof(Image)).GetComponent<Image>();
			line.dashed = Fill(name + " Dashed", rect, typeof(Image)).GetComponent<Image>();
			line.fadeLeft = Fill(name + " Fade Left", rect, typeof(Image)).GetComponent<Image>();
			line.fadeRight = Fill(name + " Fade Right", rect, typeof(Image)).GetComponent<Image>();
			// Both fade images start hidden; only the solid and dashed parts are active at first.
			line.fadeLeft.gameObject.SetActive(false);
			line.fadeRight.gameObject.SetActive(false);
		}
		for (int pack = 0; pack < levels.Packs.Count; pack++)
		{
			// FindIndex gives −1 for a pack with no level, which would index outside
			// iconPositions, so every pack needs at least one level. The name sits 120 above that
			// pack's first icon.
			int first = levels.Metadata.FindIndex(m => m.pack == pack);
			var packName = Ui("Pack " + (pack + 1) + " Name", map, iconPositions[first].x, iconPositions[first].y + 120, 200, 40, typeof(Text), typeof(PackName));
			packName.GetComponent<PackName>().index = pack;
			packName.GetComponent<Text>().text = "Pack " + (pack + 1);
		}

		// The controller is looked up among loaded objects, so this build expects the Main scene's
		// FatController to be present.
		var controller = Object.FindObjectOfType<FatController>();
		var ui = Fill("Level Select Buttons", canvas, typeof(LevelSelectButtons)).GetComponent<LevelSelectButtons>();
		levelSelect.ui = ui;
		ui.buttons = Group("Buttons", ui.transform);
		// Buttons sit at (±540, 300) and (−540, 220). The rate-the-game button and the whole
		// menu-button group start hidden.
		ui.openMenu = MakeButton("Menu Button", ui.buttons.transform, -540, 300);
		levelSelect.clearProgressButton = MakeButton("Clear Progress Button", ui.buttons.transform, -540, 220);
		levelSelect.rateTheGameButton = MakeButton("Rate The Game Button", ui.buttons.transform, 540, 300, null, typeof(Animator));
		levelSelect.rateTheGameButton.gameObject.SetActive(false);
		ui.menuButtons = Group("Menu Buttons", ui.transform);
		ui.menuButtons.gameObject.SetActive(false);
		ui.closeMenu = MakeButton("Close Menu Button", ui.menuButtons.transform, -540, 300);
		var options = BuildOptionsMenu(ui, levelSelect);
		// The options menu and the level-select buttons share the same two groups: the menu's
		// CanvasGroup and the menu-button group.
		ui.menu = options.GetComponent<CanvasGroup>();
		options.menu = ui.menu;
		options.buttons = ui.menuButtons;
		options.gameObject.SetActive(false);
		// The scene holds the top level laid out (LayoutMenu runs in edit mode) as this platform shows it, after the menu's Awake hides what it lacks.
		Engine.Post(() => { options.gameObject.SetActive(true); options.container.GetComponent<LayoutMenu>().AutoLayout(); options.gameObject.SetActive(false); });

		// The popup is 600×400 and starts hidden. Its three answer buttons sit 200 apart along its
		// lower part.
		var popup = Ui("Rate The Game Popup", canvas, 0, 0, 600, 400, typeof(Image), typeof(CanvasGroup), typeof(RateTheGamePopup)).GetComponent<RateTheGamePopup>();
		popup.group = popup.GetComponent<CanvasGroup>();
		popup.yes = MakeButton("Rate Yes", popup.transform, -200, -120);
		popup.maybeLater = MakeButton("Rate Maybe Later", popup.transform, 0, -120);
		popup.no = MakeButton("Rate No", popup.transform, 200, -120);
		// The chained assignment gives both fades 0.5 seconds.
		popup.fadeInDuration = popup.fadeOutDuration = 0.5f;
		popup.googlePlayId = "com.example.game";
		popup.iTunesId = "100000000";
		popup.gameObject.SetActive(false);
		levelSelect.rateTheGamePopup = popup;
	}

	OptionsMenu BuildOptionsMenu(LevelSelectButtons ui, LevelSelect levelSelect)
	{
		// The menu fills the level-select buttons' rect and carries its own Image, CanvasGroup and
		// AudioSource beside OptionsMenu.
		var rect = Fill("Options Menu", ui.transform, typeof(Image), typeof(CanvasGroup), typeof(AudioSource), typeof(OptionsMenu));
		// The scene holds the outer hitbox handler after the menu, so OnPointerClick sees a press it took (HasStolenFocus).
		Object.DestroyImmediate(rect.GetComponent<HandleSelectableOuterHitbox>());
		// DestroyImmediate removes the old handler at once rather than at the end of the frame, so
		// only the re-added handler remains.
		rect.gameObject.AddComponent<HandleSelectableOuterHitbox>();
		var menu = rect.GetComponent<OptionsMenu>();
		menu.sounds = sounds;
		menu.achievements = achievements;
		menu.levelSelect = levelSelect;
		menu.googlePlayId = "com.example.game";
		menu.iTunesId = "100000000";
		var container = menu.container = Fill("Options Container", rect);

		// The top level: five headers on an arc around the centre, each with its submenu.
		var center = Ui("Options Center", container, 0, 0, 10, 10);
		// The top level is laid out on a 300×200 ellipse starting at 90° and stepping 40° per
		// option, with autoLayout turned on.
		var top = container.gameObject.AddComponent<LayoutMenu>();
		top.center = center;
		top.radius = new Vector2(300, 200);
		top.rotationAtCenter = 90;
		top.rotationStep = 40;
		top.autoLayout = true;

		menu.achievementsHeader = Group("Achievements Header", container);
		menu.openAchievements = Option<Button>("Open Achievements", menu.achievementsHeader.transform, 0, 0);
		menu.openAchievementsLoading = Ui("Achievements Loading", menu.openAchievements.transform, 0, 0, 40, 40, typeof(Image)).gameObject;
		menu.settingsHeader = Group("Settings Header", container);
		menu.openSettings = Option<Button>("Open Settings", menu.settingsHeader.transform, 0, 0);
		menu.aboutHeader = Group("About Header", container);
		menu.openAbout = Option<Button>("Open About", menu.aboutHeader.transform, 0, 0);
		menu.progressHeader = Group("Progress Header", container);
		menu.openProgress = Option<Button>("Open Progress", menu.progressHeader.transform, 0, 0);
		menu.saveAndQuitHeader = Group("Save And Quit Header", container);
		menu.saveAndQuit = Option<Button>("Save And Quit", menu.saveAndQuitHeader.transform, 0, 0);
		// The order here (achievements, settings, about, progress, save and quit) is the order of
		// both topLevelMenu and the layout's options.
		menu.topLevelMenu = new[] { menu.openAchievements, menu.openSettings, menu.openAbout, menu.openProgress, menu.saveAndQuit }.Select(b => (RectTransform)b.transform).ToArray();
		top.options = menu.topLevelMenu.Select(r => r.GetComponent<LayoutMenuOption>()).ToArray();

		menu.settings = Group("Settings", container);
		// Each submenu group is centred on the header that opens it and linked back to it as that
		// header's submenu.
		menu.settingsLayout = Submenu(menu.settings, menu.openSettings);
		menu.launchConfigurationTool = Option<Button>("Launch Configuration Tool", menu.settings.transform, 0, 0);
		menu.reduceMotion = Option<Toggle>("Reduce Motion", menu.settings.transform, 0, 0);
		menu.toggleFullScreen = Option<Toggle>("Full Screen", menu.settings.transform, 0, 0);
		menu.allowPortrait = Option<Toggle>("Allow Portrait", menu.settings.transform, 0, 0);
		menu.musicVolume = Option<Slider>("Music Volume", menu.settings.transform, 0, 0);
		menu.soundsVolume = Option<Slider>("Sounds Volume", menu.settings.transform, 0, 0);
		// The same options, in the same order, become both the layout's entries and the menu's
		// list of rects.
		menu.settingsMenu = Rects(menu.settingsLayout, menu.launchConfigurationTool, menu.reduceMotion, menu.toggleFullScreen, menu.allowPortrait, menu.musicVolume, menu.soundsVolume);

		menu.progressOptions = Group("Progress Options", container);
		menu.progressLayout = Submenu(menu.progressOptions, menu.openProgress);
		menu.openClearProgress = Option<Button>("Open Clear Progress", menu.progressOptions.transform, 0, 0);
		// Cloud save, unlock all and switch profile sit in a nested group inside the progress
		// options, yet all three remain entries of the progress layout.
		menu.otherProgressOptions = Group("Other Progress Options", menu.progressOptions.transform);
		menu.cloudSave = Option<Toggle>("Cloud Save", menu.otherProgressOptions.transform, 0, 0);
		menu.cloudSaveBox = Ui("Cloud Save Box", menu.cloudSave.transform, 0, 0, 40, 40, typeof(Image)).gameObject;
		menu.cloudSaveLoading = Ui("Cloud Save Loading", menu.cloudSave.transform, 0, 0, 40, 40, typeof(Image)).gameObject;
		menu.unlockAllLevels = Option<Toggle>("Unlock All Levels", menu.otherProgressOptions.transform, 0, 0);
		menu.switchProfile = Option<Button>("Switch Profile", menu.otherProgressOptions.transform, 0, 0);
		menu.progressMenu = Rects(menu.progressLayout, menu.openClearProgress, menu.cloudSave, menu.unlockAllLevels, menu.switchProfile);
		menu.clearProgress = Group("Clear Progress", container);
		// Clear progress is a submenu of an option inside the progress submenu, centred on the
		// button that opens it.
		var clearLayout = Submenu(menu.clearProgress, menu.openClearProgress);
		menu.yesClearProgress = Option<Button>("Yes Clear Progress", menu.clearProgress.transform, 0, 0);
		menu.noClearProgress = Option<Button>("No Clear Progress", menu.clearProgress.transform, 0, 0);
		menu.clearProgressMenu = Rects(clearLayout, menu.yesClearProgress, menu.noClearProgress);
		menu.openClearProgress.GetComponent<LayoutMenuOption>().submenu = clearLayout;

		menu.about = Group("About", container);
		menu.aboutLayout = Submenu(menu.about, menu.openAbout);
		menu.moreGames = Option<Button>("More Games", menu.about.transform, 0, 0);
		menu.rateTheGame = Option<Button>("Rate The Game", menu.about.transform, 0, 0);
		menu.credits = Option<Button>("Credits Button", menu.about.transform, 0, 0);
		menu.aboutMenu = Rects(menu.aboutLayout, menu.moreGames, menu.rateTheGame, menu.credits);

		// Two connector lines join the About header to the Settings and Progress headers,
		// following the given start and end rects.
		menu.aboutToSettings = Line("About To Settings", container, menu.openAbout, menu.openSettings);
		menu.aboutToProgress = Line("About To Progress", container, menu.openAbout, menu.openProgress);
		return menu;
	}

	/// <summary>
	/// Submenus use a smaller 250×180 ellipse with 30° steps. Unlike the top level, they set no
	/// start angle and no autoLayout.
	/// </summary>
	static LayoutMenu Submenu(CanvasGroup group, Component header)
	{
		var layout = group.gameObject.AddComponent<LayoutMenu>();
		layout.center = (RectTransform)header.transform;
		layout.radius = new Vector2(250, 180);
		layout.rotationStep = 30;
		header.GetComponent<LayoutMenuOption>().submenu = layout;
		return layout;
	}

	static RectTransform[] Rects(LayoutMenu layout, params Component[] options)
	{
		// Fills the layout's options from each component's LayoutMenuOption and returns the rects
		// in the same order.
		layout.options = options.Select(o => o.GetComponent<LayoutMenuOption>()).ToArray();
		return options.Select(o => (RectTransform)o.transform).ToArray();
	}

	static ConnectionLine Line(string name, Transform parent, Component start, Component end)
	{
		var line = Ui(name, parent, 0, 0, 10, 6, typeof(Image), typeof(ConnectionLine)).GetComponent<ConnectionLine>();
		line.start = (RectTransform)start.transform;
		line.end = (RectTransform)end.transform;
		return line;
	}

	// A level: its camera, its buttons, the grid's pieces from the tile text, the train in its tunnel.

	void BuildLevel(string[] layout)
	{
		// Each row has three columns before the grid and one after, so "CL-<..+..-D", 11
		// characters long, gives a width of 7. The height is the number of rows.
		int width = layout[0].Length - 4, height = layout.Length;

		var root = Make("Level", null, typeof(AudioSource), typeof(Level), typeof(Game), typeof(Build), typeof(Simulator), typeof(Squasher));
		var level = root.GetComponent<Level>();
		level.width = width;
		level.height = height;
		level.container = Make("Level Container", root.transform).transform;
		// The container is shifted so the grid's columns centre on x = 0. With width 7 and height
		// 5, it sits at (−3, 0, 2).
		level.container.localPosition = new Vector3(-(width - 1) / 2f, 0, (height - 1) / 2f);
		var game = root.GetComponent<Game>();
		// A (90, 0, 0) rotation looks straight down; the level camera below reuses this value.
		game.editCameraRotation = new Vector3(90, 0, 0);
		var build = root.GetComponent<Build>();
		build.activeTileIndicator = Make("Active Tile Indicator", root.transform, typeof(MeshRenderer));
		build.activeTileIndicatorMaterial = indicatorMaterial;
		build.activeTileIndicatorHoverAlpha = 0.5f;
		build.activeTileIndicatorDownAlpha = 1;
		build.activeTileIndicatorFadeDuration = 0.25f;
		build.pushUndoGroupIfIdleDelay = 1;
		build.saveProgressIfIdleDelay = 3;
		root.GetComponent<Squasher>().sounds = sounds;

		for (int y = 0; y < height; y++)
			for (int x = -3; x < width + 1; x++)
				MakePiece(layout[y][x + 3], new Vector2i(x, y), level.container);

		var camera = MakeCamera("Level Camera", null);
		camera.gameObject.AddComponent<AudioListener>();
		camera.transform.rotation = Quaternion.Euler(game.editCameraRotation);
		var autoSize = camera.gameObject.AddComponent<AutoSizeCamera>();
		// The corner points bound the grid centred on the origin, e.g. (±3, ±2) for a 7×5 grid.
		float halfWidth = (width - 1) / 2f, halfHeight = (height - 1) / 2f;
		autoSize.points = new List<Vector2> { new Vector2(-halfWidth, halfHeight), new Vector2(halfWidth, halfHeight), new Vector2(halfWidth, -halfHeight), new Vector2(-halfWidth, -halfHeight) };
		autoSize.zoom = 1;
		autoSize.distance = 20;
		autoSize.mouseMaximumTileWidthInches = 1;
		autoSize.mouseMaximumZoomedMultiplier = 4;
		autoSize.touchMaximumTileWidthInches = 0.4f;
		autoSize.touchMaximumZoomedTileWidthInches = 1;
		autoSize.scrollDuration = 0.5f;
		autoSize.scrollSensitivity = 0.1f;

		var island = Make("island", null, typeof(MeshRenderer));
		island.transform.localPosition = new Vector3(0, -0.5f, 0);
		// The island is one unit wider and deeper than the grid and sits half a unit below it.
		island.transform.localScale = new Vector3(width + 1, 1, height + 1);

		var canvas = MakeCanvas("Level Canvas");
		var levelUI = Fill("Level UI", canvas, typeof(LevelUI)).GetComponent<LevelUI>();
		levelUI.buttons = Group("Level Buttons", levelUI.transform);
		// The controller is looked up when the button is clicked, not when the level is built.
		MakeButton("Back Button", levelUI.buttons.transform, -540, 300, () => Object.FindObjectOfType<FatController>().ShowLevelSelect());
		MakeButton("Speed Button", levelUI.buttons.transform, 540, -300, null, typeof(HoldButton));
	}

	void MakePiece(char tile, Vector2i position, Transform container)
	{
		Piece piece;
		switch (tile)
		{
			case '-': case '|': case '+': case '<': case '>': case '^': case 'v':
				var track = Make("Track " + position.x + "," + position.y, container, typeof(Track)).GetComponent<Track>();
				// '+' is a crossing, '-' and '|' are straight, and the arrows are partial ends.
				// Only '-', '|' and '+' are locked.
				track.type = tile == '+' ? TrackType.Crossing : tile == '-' || tile == '|' ? TrackType.Straight : TrackType.Partial;
				track.locked = tile == '-' || tile == '|' || tile == '+';
				// '|', '^' and '+' point up, 'v' points down and '<' left. Every other track
				// character, '-' and '>', points right.
				track.direction = tile == '|' || tile == '^' || tile == '+' ? Vector2i.up : tile == 'v' ? Vector2i.down : tile == '<' ? Vector2i.left : Vector2i.right;
				// Track left of the grid, the tunnel mouth, also gets a straight tunnel curve from
				// z = −0.5 to 0.5 pointing right, plus a Tunnel child on the track.
				if (position.x < 0)
				{
					var curve = Make("Tunnel Curve", container, typeof(TrackCurve)).GetComponent<TrackCurve>();
					curve.spline = curve.GetComponent<BezierSpline>();
					curve.spline.points = new[] { new Vector3(0, 0, -0.5f), new Vector3(0, 0, -0.17f), new Vector3(0, 0, 0.17f), new Vector3(0, 0, 0.5f) };
					curve.position = position;
					curve.direction = Vector2i.right;
					Make("Tunnel", track.transform, typeof(Tunnel));
				}
				piece = track;
				break;
			case '#':
				// A rock is a plain Piece that plays the shared squash sounds.
				piece = Make("Rock " + position.x + "," + position.y, container, typeof(Piece), typeof(PlaySquashedSounds)).GetComponent<Piece>();
				piece.GetComponent<PlaySquashedSounds>().sounds = sounds;
				break;
			case 'A': case 'B':
				// Wormholes are named by their letter only; nothing here links A to B.
				piece = Make("Wormhole " + tile, container, typeof(Wormhole)).GetComponent<Wormhole>();
				break;
			case 'L':
				// The locomotive gets two empty "sticker" children beside its audio and animation
				// components.
				var locomotive = Make("Locomotive", container, typeof(Locomotive), typeof(AudioSource), typeof(Animator), typeof(RandomIdle), typeof(RandomSticker)).GetComponent<Locomotive>();
				locomotive.audio = locomotive.GetComponent<AudioSource>();
				Make("sticker", locomotive.transform);
				Make("sticker2", locomotive.transform);
				piece = locomotive;
				break;
			case 'C':
				piece = Make("Carriage", container, typeof(Carriage), typeof(Animator), typeof(RandomIdle)).GetComponent<Carriage>();
				break;
			case 'D':
				var door = Make("Exit Door", container, typeof(Door)).GetComponent<Door>();
				door.type = DoorType.OuterExit;
				// The exit door's beam has a mesh child with the shared beam material. Its initial
				// scale has zero height.
				door.beam = Make("Exit Beam", door.transform, typeof(Beam)).GetComponent<Beam>();
				var beam = Make("Exit Beam Mesh", door.beam.transform, typeof(MeshRenderer));
				door.beam.beam = beam.transform;
				door.beam.beamRenderer = beam.GetComponent<MeshRenderer>();
				door.beam.beamRenderer.sharedMaterial = beamMaterial;
				door.beam.duration = 0.5f;
				door.beam.initialScale = new Vector3(1, 0, 1);
				piece = door;
				break;
			default:
				// Spaces and '.' make no piece, so free cells and the padding around the tunnel
				// stay empty.
				return;
		}
		piece.position = position;
		// A piece whose direction is still zero faces right. Tracks always set a direction above,
		// so this applies only to the other pieces.
		if (piece.direction == Vector2i.zero) piece.direction = Vector2i.right;
	}

	// The credits: a train on a curve and the camera rig that follows it.

	void BuildCredits()
	{
		var credits = Make("Credits", null, typeof(Credits)).GetComponent<Credits>();
		var curve = Make("Credits Curve", credits.transform, typeof(BezierSpline));
		// A four-point spline runs 30 units along x and rises 10 along z.
		curve.GetComponent<BezierSpline>().points = new[] { new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(20, 0, 10), new Vector3(30, 0, 10) };
		// Eight empty segment renderers hang under the curve for the credits scripts.
		for (int i = 0; i < 8; i++) Make("Curve Segment " + (i + 1), curve.transform, typeof(MeshRenderer));
		var train = Make("Credits Train", credits.transform, typeof(MoveTrainAlongSpline)).GetComponent<MoveTrainAlongSpline>();
		train.spline = curve.GetComponent<BezierSpline>();
		train.speed = 2;
		train.spacing = 1;
		train.locomotive = Make("Credits Locomotive", train.transform, typeof(Locomotive), typeof(AudioSource)).GetComponent<Locomotive>();
		train.locomotive.audio = train.locomotive.GetComponent<AudioSource>();
		// The train has a locomotive and three carriages spaced 1 apart, moving at speed 2.
		train.carriages = new Carriage[3];
		for (int i = 0; i < train.carriages.Length; i++) train.carriages[i] = Make("Credits Carriage " + (i + 1), train.transform, typeof(Carriage)).GetComponent<Carriage>();
		train.cameraTargetOffset = new Vector3(0, 8, 0);
		var rig = Make("Credits Camera Rig", null);
		// The camera rig is pitched 40° and the camera sits 10 units behind it on the offset
		// child.
		rig.transform.rotation = Quaternion.Euler(40, 0, 0);
		train.cameraRig = rig.transform;
		var offset = Make("Credits Camera Offset", rig.transform);
		offset.transform.localPosition = new Vector3(0, 0, -10);
		var camera = MakeCamera("Credits Camera", offset.transform);
		camera.gameObject.AddComponent<BlendCamera>();
		credits.locomotive = train.locomotive;
		// Clone gives Credits its own array holding the same three carriages, so replacing entries
		// in one array does not change the other.
		credits.carriages = (Carriage[])train.carriages.Clone();

		var canvas = MakeCanvas("Credits Canvas");
		credits.buttons = Group("Credits Buttons", canvas);
		MakeButton("Credits Back Button", credits.buttons.transform, -540, 300, () => Object.FindObjectOfType<FatController>().ShowLevelSelect());
		// The credits text is an 800×500 rect whose CanvasGroup is what Credits holds.
		credits.text = Ui("Credits Text", canvas, 0, 0, 800, 500, typeof(Text), typeof(CanvasGroup)).GetComponent<CanvasGroup>();
		credits.text.GetComponent<Text>().text = "Credits";
	}
}
