/*
 * Menu-side tests, each on a fresh player built by Game's constructor. They call store, video,
 * gallery, language, sound, rule-page and debug controllers directly or through Loop input. Then
 * they check private UI fields read by reflection, PlayerData and PlayerPrefs, and end by
 * asserting Loop.Errors stayed empty. VersionCheckTest also serves one HTTP reply on the loopback
 * address and rebuilds Main so the scene's version request reaches it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StoreTest : Game
{
	/// <summary>Tools cost 2, 5 and 10 Sungo; the packs are listed; unpaid and paid purchases; the video pays 3.</summary>
	[Fact]
	public void ToolsPacksPurchasesAndVideo()
	{
		var store = Get<StoreCtrl>();
		var data = Get<PlayerData>();
		// A new player holds 10 Sungo (DebugSungoTest reaches 20 after adding ten) and 3 of each
		// tool. Shuffle at 2 and AddTime at 5 leave 3, so ShowPair at 10 is refused; that is why
		// ToolFind stays 3 while the other two reach 13.
		store.BuyTool("Shuffle");
		store.BuyTool("AddTime");
		store.BuyTool("ShowPair");
		Assert.Equal(new[] { 3, 13, 3, 13 }, new[] { data.Sungo, data.ToolShuffle, data.ToolFind, data.ToolAddTime });
		store.ShopWindow(true);
		var packs = store.gameObject.GetComponentsInChildren<IABItemUICtrl>(true);
		Assert.Equal(new[] { "10 US 0.99", "60 US 4.99", "130 US 9.99" },
			packs.Select(p => ((Text)Field(p, "numberText")).text + " " + ((Text)Field(p, "priceText")).text));
		// TestPaid is still false, so this purchase does not complete: the waiting overlay must be
		// closed and the balance stays 3.
		packs[0].OnBuyClick();
		Assert.False(((GameObject)Field(store, "waitingUI")).activeSelf);
		Assert.Equal(3, data.Sungo);
		// From here purchases succeed: the 60 pack lifts 3 to 63, and ShowPair becomes affordable,
		// 63 - 10 = 53 with ToolFind 3 + 10 = 13.
		Soomla.Store.SoomlaStore.TestPaid = true;
		packs[1].OnBuyClick();
		Assert.Equal(63, data.Sungo);
		store.BuyTool("ShowPair");
		Assert.Equal(new[] { 53, 13 }, new[] { data.Sungo, data.ToolFind });
		Get<AdMgr>().ShowVideo("Chartboost");
		// The 3 is only announced until the panel button is pressed; then 53 + 3 = 56 shows in the
		// menu counter and is saved.
		Assert.Equal("x3", ((Text)Field(store, "rewardPanelCount")).text);
		((Button)Field(store, "rewardPanelBtn")).onClick.Invoke();
		Assert.Equal("56", Get<GameController>()._sungoText.text);
		Assert.Equal(56, PlayerPrefs.GetInt("Sungo"));
		Assert.Empty(Loop.Errors);
	}
}

public class VideoGiftTest : Game
{
	/// <summary>The watched video shows the reward in turn, grants it, moves the index and waits nextRewardHour.</summary>
	[Fact]
	public void RewardInTurnThenWait()
	{
		var game = Get<GameController>();
		var video = Get<VideoPanelUICtrl>();
		Assert.True(game._videoBtn.activeSelf);
		video.gameObject.SetActive(true);
		// The panel is opened first because the finished video is expected to swap its watch
		// button for the reward row, with the first reward marked.
		Get<AdMgr>().ShowVideo("AdColony");
		Assert.True(((GameObject)Field(video, "rewards")).activeSelf);
		Assert.False(((GameObject)Field(video, "watchBtn")).activeSelf);
		Assert.True(video.videoReward[0].rewardIconObj.activeSelf);
		// The first reward in turn is one shuffle (3 to 4) and index 1 is saved; 17.9 to 18.1
		// hours leaves slack for the test's own run time.
		game.GetVideoReward();
		var data = Get<PlayerData>();
		Assert.Equal(4, data.ToolShuffle);
		Assert.Equal(1, PlayerPrefs.GetInt("VideoRewardIndex"));
		Assert.InRange((data.VideoTime - DateTime.UtcNow).TotalHours, 17.9, 18.1);
		Assert.False(game._videoBtn.activeSelf);
		Assert.False(video.HasVideo());
		Assert.Empty(Loop.Errors);
	}
}

public class GalleryTest : Game
{
	/// <summary>Owned animals show their sprite and name; the others stay blank; reopening adds no items, even with no animals.</summary>
	[Fact]
	public void OwnedAnimalsShowSpriteAndName()
	{
		var gallery = Get<GalleryUICtrl>();
		gallery.gameObject.SetActive(true);
		var items = gallery.gameObject.GetComponentsInChildren<GalleryItemUICtrl>(true);
		// Twenty-five slots, of which a new player owns the first twenty: slot 0 shows sprite 01
		// named Cat, slot 19 shows 20, slot 20 has no sprite.
		Assert.Equal(25, items.Length);
		Assert.Equal("01", items[0].img.sprite.name);
		Assert.Equal("Cat", items[0].langCtrl.GetComponent<Text>().text);
		Assert.Equal("20", items[19].img.sprite.name);
		Assert.Null(items[20].img.sprite);
		// With nothing owned, two reopenings must reuse the 25 items rather than add more.
		Get<PlayerData>().GetAnimalList().Clear();
		for (int i = 0; i < 2; i++) {
			gallery.gameObject.SetActive(false);
			gallery.gameObject.SetActive(true);
		}
		Assert.Equal(25, gallery.gameObject.GetComponentsInChildren<GalleryItemUICtrl>(true).Length);
		Assert.Empty(Loop.Errors);
	}
}

public class LanguageTest : Game
{
	/// <summary>ChineseTraditional changes texts and sprites and is kept; a missing language falls back to English.</summary>
	[Fact]
	public void SwitchKeepAndFallBack()
	{
		Text quest() => Get<RewardController>()._questName.GetComponent<Text>();
		Image title() => Get<LangImageCtrl>().GetComponent<Image>();
		Assert.Equal("Matcher", quest().text);
		Assert.Equal("title_eng", title().sprite.name);
		Get<LangMgr>().LoadLangAssetAndUpdate("ChineseTraditional");
		Assert.Equal("配對高手", quest().text);
		Assert.Equal("title_cht", title().sprite.name);
		// The rebuilt scene shows the Chinese quest name without being told again, so the choice
		// was stored.
		Loop.LoadScene("Main");
		Loop.Frame();
		Assert.Equal("配對高手", quest().text);
		// Japanese has no texts, so English texts and the English title come back, yet the
		// requested name is what gets saved under Lang.
		Get<LangMgr>().LoadLangAssetAndUpdate("Japanese");
		Assert.Equal("Matcher", quest().text);
		Assert.Equal("title_eng", title().sprite.name);
		Assert.Equal("Japanese", PlayerPrefs.GetString("Lang"));
		Assert.Empty(Loop.Errors);
	}
}

public class SettingsTest : Game
{
	/// <summary>SetMusic mutes and saves, then unmutes; Escape toggles the quit prompt; QuitGame(true) quits.</summary>
	[Fact]
	public void MusicQuitPromptAndQuit()
	{
		var sound = Get<SoundController>();
		var sources = sound.gameObject.GetComponentsInChildren<AudioSource>(true);
		// Each call flips the state: the first mutes every AudioSource under the controller and
		// saves 0, the second unmutes and saves 1.
		sound.SetMusic();
		Assert.All(sources, s => Assert.True(s.mute));
		Assert.Equal(0, PlayerPrefs.GetInt("MusicOption"));
		sound.SetMusic();
		Assert.All(sources, s => Assert.False(s.mute));
		Assert.Equal(1, PlayerPrefs.GetInt("MusicOption"));
		var game = Get<GameController>();
		Loop.Key(KeyCode.Escape);
		Assert.True(game._quitUI.activeSelf);
		Loop.Key(KeyCode.Escape);
		Assert.False(game._quitUI.activeSelf);
		game.QuitGame(true);
		Assert.True(Loop.QuitRequested);
		Assert.Empty(Loop.Errors);
	}
}

public class RulePagesTest : Game
{
	/// <summary>A new player sees the rules; dragging hides the close button, a snap moves a page, reports it and moves the page dot; a snap during a snap replaces it.</summary>
	[Fact]
	public void SnapMovesPageAndReportsIt()
	{
		var game = Get<GameController>();
		Assert.True(game._ruleUI.activeSelf);
		var snap = game._ruleScrollSnap;
		TextWriter console = Console.Out;
		var output = new StringWriter();
		// Page changes are reported on standard output, so it is captured; finally restores the
		// console even when an assert inside fails.
		Console.SetOut(output);
		try {
			snap.OnBeginDrag(null);
			Assert.False(game._ruleCloseBtn.activeSelf);
			snap.SnapByDiff(1);
			Loop.Run(1.1f);
		} finally {
			Console.SetOut(console);
		}
		// Four pages sit at 0, 1/3, 2/3 and 1, so one step from page 0 lands on 1/3 (checked to
		// three decimals) and the second of four dots is on.
		Assert.Equal(1 / 3f, snap.GetComponent<ScrollRect>().horizontalNormalizedPosition, 3);
		Assert.True(game._ruleCloseBtn.activeSelf);
		Assert.Contains("State:Main:RulePage1", output.ToString());
		Assert.Equal(new[] { false, true, false, false }, game._ruleUI.GetComponentsInChildren<Toggle>(true).Select(t => t.isOn));
		output = new StringWriter();
		Console.SetOut(output);
		try {
			// The second SnapByDiff arrives 0.6 s into the first, before it settles; the result
			// must be page 3 at position 1, with the interrupted page 2 never reported.
			snap.SnapByDiff(1);
			Loop.Run(0.6f);
			snap.SnapByDiff(1);
			Loop.Run(1.1f);
		} finally {
			Console.SetOut(console);
		}
		Assert.Equal(1f, snap.GetComponent<ScrollRect>().horizontalNormalizedPosition, 3);
		Assert.DoesNotContain("State:Main:RulePage2", output.ToString());
		Assert.Contains("State:Main:RulePage3", output.ToString());
		Assert.Empty(Loop.Errors);
	}
}

public class VersionCheckTest : Game
{
	/// <summary>A newer version served on this machine shows the new-version panel; the same one does not.</summary>
	[Fact]
	public void NewerVersionShowsPanel()
	{
		Assert.True(Check("1.2.0"));
		Assert.False(Check("1.1.2"));
		Assert.Empty(Loop.Errors);
	}

	static bool Check(string version)
	{
		// Port 0 lets the system choose a free port; the listener is stopped at once and only its
		// number is reused.
		var tcp = new TcpListener(IPAddress.Loopback, 0);
		tcp.Start();
		int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
		tcp.Stop();
		using var http = new HttpListener();
		http.Prefixes.Add("http://127.0.0.1:" + port + "/");
		http.Start();
		var served = Stopwatch.StartNew();
		bool done = false;
		Task.Run(() => {
			HttpListenerContext context = http.GetContext();
			context.Response.OutputStream.Write(Encoding.UTF8.GetBytes("{\"version\":\"" + version + "\"}"));
			context.Response.Close();
			served.Restart();
			done = true;
		});
		string old = Environment.GetEnvironmentVariable("UNITY_WWW_BASE");
		// The scene's request is expected to take its base address from UNITY_WWW_BASE, so setting
		// it before LoadScene steers the check here; the old value returns in finally.
		Environment.SetEnvironmentVariable("UNITY_WWW_BASE", "http://127.0.0.1:" + port);
		try {
			Loop.LoadScene("Main");
			Loop.Frame();
			GameObject panel = Get<GameController>()._newVersionUI;
			var clock = Stopwatch.StartNew();
			// Frames are pumped until the panel opens, five seconds pass, or half a second has
			// gone by since the reply, giving the game time to react.
			while (!panel.activeSelf && clock.ElapsedMilliseconds < 5000 && !(done && served.ElapsedMilliseconds > 500)) {
				Loop.Frame();
				System.Threading.Thread.Sleep(5);
			}
			// A hidden panel only means no newer version if the reply was actually served.
			Assert.True(done);
			return panel.activeSelf;
		} finally {
			Environment.SetEnvironmentVariable("UNITY_WWW_BASE", old);
		}
	}
}

public class DebugSungoTest : Game
{
	/// <summary>AddSungo adds ten, shows and saves it.</summary>
	[Fact]
	public void AddsTen()
	{
		Get<DebugController>().AddSungo();
		Assert.Equal("20", Get<GameController>()._sungoText.text);
		Assert.Equal(20, PlayerPrefs.GetInt("Sungo"));
		Assert.Empty(Loop.Errors);
	}
}
