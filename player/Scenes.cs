// The host's part that Unity's scene files would play: builds the Splash and Main scenes in code
// and registers them with the stand-in engine's loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Main scene is wired in three passes. First the singletons are made and recorded. Then the
/// fields the code needs in a set shape are assigned by hand. Last, Fill gives every still-empty
/// serialized field either a recorded singleton or a new child object.
/// </summary>
public static class Scenes
{
	// Array sizes, by field name, where the code indexes them.
	static readonly Dictionary<string, int> sizes = new Dictionary<string, int> {
		{ "_popup", 6 }, { "_gameType", 2 }, { "_background", 2 }, { "_uibackground", 2 }, { "_skybackground", 2 },
		{ "_toolPlus", 3 }, { "_toolCount", 3 }, { "_newHint", 2 }, { "_settingButton", 2 },
		{ "achievLv", 5 },
	};

	public static void Register()
	{
		// Builders are kept by name; nothing is built until the loop loads that scene.
		Loop.RegisterScene("Splash", BuildSplash);
		Loop.RegisterScene("Main", BuildMain);
	}

	static void BuildSplash()
	{
		GameObject cam = Make("Main Camera", null, typeof(Camera));
		// The tag is what Camera.main looks for.
		cam.tag = "MainCamera";
		Make("Splash", null, typeof(CustomSplash));
		Console.WriteLine("Scene: Splash");
	}

	static void BuildMain()
	{
		GameObject root = new GameObject("Main");
		// The root stays inactive while everything is made and wired and is switched on only as
		// the last step, so no component under it wakes with its fields unset.
		root.SetActive(false);
		// Maps each singleton's exact type to its instance; Fill hands that instance to any empty
		// field of exactly that type.
		var one = new Dictionary<Type, Component>();
		T Single<T>(string name, Transform parent, bool active = true) where T : Component {
			GameObject g = Make(name, parent, typeof(T));
			g.SetActive(active);
			// Records the component and returns it; a second Single of one type would replace the
			// first in the map.
			return (T)(one[typeof(T)] = g.GetComponent<T>());
		}

		var playerData = Single<PlayerData>("PlayerData", root.transform);
		Single<AdMgr>("AdMgr", root.transform);
		// LineDrawer shares the camera's object, so it is recorded by hand below rather than
		// through Single. At z = -10 the camera sits behind the board's plane at z = 0.
		GameObject cam = Make("Main Camera", root.transform, typeof(Camera), typeof(CameraFixedWidth), typeof(LineDrawer));
		cam.tag = "MainCamera";
		cam.transform.position = new Vector3(0, 0, -10);
		LineDrawer line = (LineDrawer)(one[typeof(LineDrawer)] = cam.GetComponent<LineDrawer>());
		// Fresh materials, so neither of the drawer's material fields is null.
		line.lineMaterial = new Material();
		line.cornerMaterial = new Material();
		var board = Single<BoardController>("Board", root.transform);
		// Tiles go under this Center child, which is where Program looks for them.
		board._center = Make("Center", board.transform).transform;
		board._center.position = new Vector3(0, -0.6f, 0);

		GameObject ui = Make("UI", root.transform);
		// LangMgr starts first, so the texts are loaded before the others ask for them.
		var lang = Single<LangMgr>("LangMgr", ui.transform);
		var game = Single<GameController>("GameController", ui.transform);
		var reward = Single<RewardController>("RewardController", ui.transform);
		var store = Single<StoreCtrl>("StoreCtrl", ui.transform);
		var sound = Single<SoundController>("SoundController", ui.transform);
		var debug = Single<DebugController>("DebugController", ui.transform);
		// The video panel and the gallery start inactive.
		var video = Single<VideoPanelUICtrl>("VideoPanel", ui.transform, false);
		var gallery = Single<GalleryUICtrl>("Gallery", ui.transform, false);
		// GameUI carries the Animator that AnimeController drives, and Score and AnimeController
		// live under it.
		GameObject gameUI = game._gameUI = Make("GameUI", ui.transform, typeof(Animator));
		var anime = Single<AnimeController>("AnimeController", gameUI.transform);
		var score = Single<Score>("Score", gameUI.transform);

		// What several controllers share: the Sungo count, the reward panel, the results panel.
		Text sungo = Make("SungoText", ui.transform, typeof(Text)).GetComponent<Text>();
		// One Text serves as the Sungo count for the game, the reward controller, the debug
		// controller and, further down, the store.
		game._sungoText = reward._sungoText = sungo;
		debug._sungoText = new[] { sungo };
		GameObject panel = Make("RewardPanel", ui.transform);
		panel.SetActive(false);
		// The same hidden panel and its parts are shared by reward, board and store; the store's
		// fields are reached by name through Set.
		reward._rewardPanel = board._rewardPanel = panel;
		reward._rewardPanelBtn = Make("RewardPanelButton", panel.transform, typeof(Button)).GetComponent<Button>();
		reward._rewardPanelImg = Make("RewardPanelImage", panel.transform, typeof(Image)).GetComponent<Image>();
		reward._rewardPanelTitle = Make("RewardPanelTitle", panel.transform, typeof(LangTextCtrl)).GetComponent<LangTextCtrl>();
		reward._rewardPanelText = Make("RewardPanelText", panel.transform, typeof(LangTextCtrl)).GetComponent<LangTextCtrl>();
		reward._rewardPanelCount = Make("RewardPanelCount", panel.transform, typeof(Text)).GetComponent<Text>();
		Set(store, "rewardPanel", panel);
		Set(store, "rewardPanelBtn", reward._rewardPanelBtn);
		Set(store, "rewardPanelImg", reward._rewardPanelImg);
		Set(store, "rewardPanelTitle", reward._rewardPanelTitle);
		Set(store, "rewardPanelText", reward._rewardPanelText);
		Set(store, "rewardPanelCount", reward._rewardPanelCount);
		anime._gameAnimator = gameUI.GetComponent<Animator>();
		anime._final = Make("Final", gameUI.transform);
		anime._final.SetActive(false);
		// Order matters: index 0 is GameClear and 1 is TimeUp, because ShowFinal compares each
		// index with the FinalType value.
		anime._finalTitle = new[] { Make("GameClear", anime._final.transform), Make("TimeUp", anime._final.transform) };
		reward._finalControlPanel = Make("FinalControlPanel", anime._final.transform);
		score._lineText1 = Make("_lineText1", anime._final.transform, typeof(Text)).GetComponent<Text>();
		score._lineText2 = Make("_lineText2", anime._final.transform, typeof(Text)).GetComponent<Text>();
		score._lineText3 = Make("_lineText3", anime._final.transform, typeof(Text)).GetComponent<Text>();
		score._lineTitle1 = Make("_lineTitle1", anime._final.transform, typeof(LangTextCtrl)).GetComponent<LangTextCtrl>();
		score._newRecord = Make("_newRecord", anime._final.transform);

		// Objects whose components or children the code looks up.
		board._addTime = Make("_addTime", gameUI.transform, typeof(Text));
		board._addTime.SetActive(false);
		board._shuffleAnimation = Make("_shuffleAnimation", gameUI.transform);
		board._shuffleAnimation.SetActive(false);
		board._go = Make("_go", gameUI.transform);
		board._go.SetActive(false);
		game._play = Make("_play", ui.transform, typeof(Animator));
		game._flower = Make("_flower", ui.transform, typeof(Animator));
		game._pauseAnimator.Add(game._play.GetComponent<Animator>());
		game._pauseAnimator.Add(game._flower.GetComponent<Animator>());
		game._quitUI = Make("_quitUI", ui.transform);
		game._quitUI.SetActive(false);
		reward._questReward = Make("_questReward", reward.transform, typeof(Image), typeof(Animator), typeof(Button));
		// A click on this button calls ClaimQuestReward, so "click _questReward" reaches it.
		reward._questReward.GetComponent<Button>().onClick.AddListener(reward.ClaimQuestReward);
		// A one-entry array; Fill leaves arrays that already have entries alone.
		reward._animal = new[] { Make("_animal0", reward.transform, typeof(Image)) };
		reward._rewardAnime = Make("_rewardAnime", reward.transform, typeof(Animator));
		reward._rewardAnime.SetActive(false);
		// The children of _rewardAnime are looked up by name, so box, tool and tool's count must
		// keep these names.
		Make("box", reward._rewardAnime.transform, typeof(Image));
		GameObject tool = Make("tool", reward._rewardAnime.transform, typeof(Image));
		Make("count", tool.transform, typeof(Text));
		sound._soundBtn = Make("_soundBtn", ui.transform);
		Make("MusicOff", sound._soundBtn.transform);
		// Loads every clip under Sound/Music in Resources.
		sound._musics = Resources.LoadAll<AudioClip>("Sound/Music");

		// Objects that a scene keeps off until the code turns them on.
		reward._buttonBlock = Make("_buttonBlock", reward.transform);
		reward._buttonBlock.SetActive(false);
		GameObject waiting = Make("waitingUI", store.transform);
		waiting.SetActive(false);
		// Set also reaches non-public fields, which is how the store's fields are filled here.
		Set(store, "waitingUI", waiting);

		// The store.
		GameObject storeUI = Make("StoreUI", store.transform);
		storeUI.SetActive(false);
		Set(store, "storeUI", storeUI);
		Set(store, "sungoUI", Make("SungoUI", store.transform));
		Set(store, "iapItemContenter", Make("IAPItems", storeUI.transform));
		// The store updates two Sungo texts: the shared one and its own.
		Set(store, "sungoText", new[] { sungo, Make("StoreSungoText", storeUI.transform, typeof(Text)).GetComponent<Text>() });
		Sprite[] rewards = Resources.LoadAll<Sprite>("UI/atlas/reward");
		// First throws if the reward atlas has no sprite named sungo.
		Sprite sungoSprite = rewards.First(s => s.name == "sungo");
		// Three entries, all the same sprite.
		Set(store, "sungoPic", new List<Sprite> { sungoSprite, sungoSprite, sungoSprite });
		Set(store, "rewardSprite", sungoSprite);
		// Each tool text is a new Text named after the field it fills.
		foreach (string name in new[] { "toolShuffleText", "toolShowpairText", "toolAddTimeText" }) {
			Set(store, name, Make(name, storeUI.transform, typeof(Text)).GetComponent<Text>());
		}
		// Three texts, named toolItemText0 to toolItemText2.
		Set(store, "toolItemText", Enumerable.Range(0, 3).Select(i => Make("toolItemText" + i, storeUI.transform, typeof(Text)).GetComponent<Text>()).ToList());

		// The video gift panel.
		foreach (string gift in new[] { "shuffle", "showpair", "addtime", "sungo" }) {
			GameObject icon = Make("Reward_" + gift, video.transform, typeof(Image));
			// The icon's sprite carries the gift's name, except showpair, which uses the sprite
			// findpair.
			icon.GetComponent<Image>().sprite = rewards.First(s => s.name == (gift == "showpair" ? "findpair" : gift));
			// Each gift gives 1 and has its own Check animator.
			video.videoReward.Add(new VideoReward {
				reward = gift, number = 1, rewardIconObj = icon,
				checkuiAni = Make("Check_" + gift, video.transform, typeof(Animator)).GetComponent<Animator>(),
			});
		}

		// Languages: the asset, the UI root, and one language-dependent sprite.
		Set(lang, "langAsset", Resources.Load("Data/lang"));
		Set(lang, "targetRoots", new List<GameObject> { ui });
		// One entry, for the key title, with eng and cht sprites.
		Set(lang, "langSprite", new List<LangSpriteData> { new LangSpriteData {
			key = "title", eng = (Sprite)Resources.Load("UI/lang/title_eng"), cht = (Sprite)Resources.Load("UI/lang/title_cht") } });
		// The Title image asks for the same key, title.
		Make("Title", ui.transform, typeof(LangImageCtrl)).GetComponent<LangImageCtrl>().langKey = "title";

		// The rule pages.
		GameObject rules = game._ruleUI = Make("Rules", ui.transform);
		rules.SetActive(false);
		GameObject scroll = Make("RuleScroll", rules.transform, typeof(RectTransform), typeof(ScrollSnap));
		((RectTransform)scroll.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
		var snap = game._ruleScrollSnap = scroll.GetComponent<ScrollSnap>();
		// Dragging calls OnRuleBeginDrag. When a snap ends, OnChangeRulePage runs first and then
		// the dots' SetToggleOn, which is added later.
		snap.onBeginDrag.AddListener(game.OnRuleBeginDrag);
		snap.onEndSnap.AddListener(game.OnChangeRulePage);
		var layout = Make("Content", scroll.transform, typeof(RectTransform), typeof(ScrollSnapLayout)).GetComponent<ScrollSnapLayout>();
		layout.dimension = new Vector2(1, 1);
		layout.scrollSnap = (RectTransform)scroll.transform;
		// Four pages, one for each of the four dots below.
		for (int i = 0; i < 4; i++) Make("Page" + i, layout.transform, typeof(RectTransform));
		GameObject dots = Make("PageDots", rules.transform, typeof(ToggleGroup), typeof(ToggleItemList));
		var toggles = new List<Toggle>();
		for (int i = 0; i < 4; i++) {
			Toggle dot = Make("Dot" + i, dots.transform, typeof(Toggle)).GetComponent<Toggle>();
			dot.group = dots.GetComponent<ToggleGroup>();
			// Only the first dot starts on, and all the dots share one ToggleGroup.
			dot.isOn = i == 0;
			toggles.Add(dot);
		}
		Set(dots.GetComponent<ToggleItemList>(), "toggleItemList", toggles);
		snap.onEndSnap.AddListener(dots.GetComponent<ToggleItemList>().SetToggleOn);
		game._ruleCloseBtn = Make("_ruleCloseBtn", rules.transform);

		// Prefabs, assets outside the scene.
		GameObject tile = Prefab("Animal", typeof(AnimalController), typeof(Animator));
		tile.tag = "Respawn";
		var animal = tile.GetComponent<AnimalController>();
		// The Face child holds the 0.64 by 0.64 collider and the SpriteRenderer that
		// AnimalController._animal sets and TilePoint aims at.
		GameObject face = Make("Face", tile.transform, typeof(BoxCollider2D), typeof(SpriteRenderer));
		face.GetComponent<BoxCollider2D>().size = new Vector2(0.64f, 0.64f);
		animal._animal = face.GetComponent<SpriteRenderer>();
		animal._cover = Make("Cover", tile.transform);
		animal._select = Make("Select", tile.transform);
		animal._hint = Make("Hint", tile.transform);
		board._animalPrefab = tile;
		board._energyPrefab = Prefab("Energy", typeof(Animator));
		GameObject row = Prefab("AchievItem", typeof(AchievController));
		// Fill runs first, so achievButton exists as a child before a Button is added to it.
		Fill(row.GetComponent<AchievController>(), row.transform, one);
		row.GetComponent<AchievController>().achievButton.AddComponent<Button>();
		reward._achievPrefab = row;
		GameObject item = Prefab("GalleryItem", typeof(GalleryItemUICtrl));
		// Prefab fields are filled from the same map, so a prefab field of a singleton's type gets
		// the scene's instance.
		Fill(item.GetComponent<GalleryItemUICtrl>(), item.transform, one);
		Set(gallery, "galleryItemPrefab", item);
		GameObject iap = Prefab("IABItem", typeof(IABItemUICtrl));
		Fill(iap.GetComponent<IABItemUICtrl>(), iap.transform, one);
		Set(store, "iapItemPrefab", iap);

		// Every other field: the one instance of a game class, or a new child with the field's component.
		foreach (Component c in new Component[] { playerData, board, game, reward, store, sound, lang, debug, video, gallery, anime, score }) {
			// Fill runs after the hand wiring, so it fills only what is still null or empty. New
			// parts for Board, Score and AnimeController go under GameUI; the others go under the
			// controller's own object.
			Fill(c, c is BoardController || c is Score || c is AnimeController ? gameUI.transform : c.transform, one);
		}
		// Clip events: the start clip calls CheckAd at time 1 and the leave clip calls HomeStart
		// at 0.5, matching the triggers AnimeController sets.
		gameUI.GetComponent<Animator>().AddEvent("start", 1f, game.CheckAd);
		gameUI.GetComponent<Animator>().AddEvent("leave", 0.5f, game.HomeStart);
		root.SetActive(true);
		Console.WriteLine("Scene: Main");
	}

	/// <summary>A new object under parent, then its components, so that nothing wakes before it is placed.</summary>
	static GameObject Make(string name, Transform parent, params Type[] types)
	{
		// A RectTransform must be given when the object is created, since it takes the place of
		// the Transform; every other type is added once the object is placed.
		var go = new GameObject(name, types.Where(t => t == typeof(RectTransform)).ToArray());
		// Passing false for worldPositionStays keeps the new object's local values as they were
		// made.
		if (parent != null) go.transform.SetParent(parent, false);
		foreach (Type t in types.Where(t => t != typeof(RectTransform))) go.AddComponent(t);
		return go;
	}

	static GameObject Prefab(string name, params Type[] types)
	{
		GameObject go = Make(name, null);
		// A prefab has no parent and is handed to the loop as an asset before its components are
		// added.
		Loop.Asset(go);
		foreach (Type t in types) go.AddComponent(t);
		return go;
	}

	static void Set(object target, string field, object value)
	{
		// Finds public and non-public instance fields of the target's runtime type; a name that
		// matches no field throws, since GetField then gives null.
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
	}

	static void Fill(Component c, Transform parent, Dictionary<Type, Component> one)
	{
		foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
			// Only public fields and fields marked SerializeField are filled.
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
			Type t = f.FieldType;
			object value = f.GetValue(c);
			if (one.TryGetValue(t, out Component single)) {
				// A field of a singleton's type gets that singleton only while it is still null.
				if (value == null) f.SetValue(c, single);
			} else if (t.IsArray && (value == null || ((Array)value).Length == 0) && Part(t.GetElementType())) {
				// The count comes from sizes, else 1; e.g. _toolPlus gets 3 new children,
				// _toolPlus0 to _toolPlus2, under parent.
				int n = sizes.TryGetValue(f.Name, out int size) ? size : 1;
				Array parts = Array.CreateInstance(t.GetElementType(), n);
				for (int i = 0; i < n; i++) parts.SetValue(NewPart(f.Name + i, t.GetElementType(), parent), i);
				f.SetValue(c, parts);
			} else if (Part(t) && value == null) {
				// A null part field gets one new child named after the field.
				f.SetValue(c, NewPart(f.Name, t, parent));
			}
		}
	}

	/// <summary>A field that a new child object can fill: a GameObject, or an engine or label component.</summary>
	static bool Part(Type t)
	{
		// Other game scripts are not made this way, so a field of such a type is left as it is
		// unless a singleton of that type was recorded.
		return t == typeof(GameObject) || (typeof(Component).IsAssignableFrom(t) && (t.Assembly == typeof(Text).Assembly || t == typeof(LangTextCtrl)));
	}

	static object NewPart(string name, Type t, Transform parent)
	{
		if (t == typeof(GameObject)) return Make(name, parent);
		// A Transform field gets a plain child, since every GameObject already has a Transform.
		GameObject go = Make(name, parent, t == typeof(Transform) ? new Type[0] : new[] { t });
		return go.GetComponent(t);
	}
}
