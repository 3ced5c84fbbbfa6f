using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Helpers the rule tests share: private fields, cell states, clearing a board.</summary>
public abstract class RuleGame : Game
{
	protected static void SetField(object target, string name, object value)
	{
		target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
	}

	protected static void SetCell(int c, int r, string status)
	{
		object cell = ((Array)Field(Get<BoardController>(), "animalInfo")).GetValue(c, r);
		FieldInfo f = cell.GetType().GetField("_status");
		f.SetValue(cell, Enum.Parse(f.FieldType, status));
	}

	/// <summary>Lets a reshuffle end.</summary>
	protected static void WaitPlay()
	{
		while (Field(Get<BoardController>(), "gameState").ToString() == "Idle") Loop.Frame();
	}

	/// <summary>Clears the board pair by pair; before the last pair, after pending scores, sets a board field.</summary>
	protected static void ClearBoard(string field, float value)
	{
		var board = Get<BoardController>();
		int stage = (int)Field(board, "stageCount");
		while ((int)Field(board, "stageCount") == stage) {
			WaitPlay();
			if (Tiles().Length == 2) {
				Loop.Run(1.5f);
				SetField(board, field, value);
			}
			board.ClearStage();
			Loop.Run(0.25f);
		}
	}

	/// <summary>Saves a change to the player and builds Main again from it.</summary>
	protected static void Rebuild(Action<PlayerData> change)
	{
		change(Get<PlayerData>());
		Get<PlayerData>().Save();
		Loop.LoadScene("Main");
		Loop.Frame();
	}
}

public class PathRuleTest : RuleGame
{
	static bool Joins(int ac, int ar, int bc, int br, params int[] open)
	{
		for (int c = 0; c < 8; c++) {
			for (int r = 0; r < 8; r++) SetCell(c, r, "Fixed");
		}
		for (int i = 0; i < open.Length; i += 2) SetCell(open[i], open[i + 1], "Empty");
		SetCell(ac, ar, "Animal");
		SetCell(bc, br, "Animal");
		return (bool)typeof(BoardController).GetMethod("pathCheck", BindingFlags.Instance | BindingFlags.NonPublic)
			.Invoke(Get<BoardController>(), new object[] { ac, ar, bc, br });
	}

	/// <summary>Adjacent, straight (open and blocked), one and two turns and around the edge join; three turns do not; a straight line has no corners, whichever end is first.</summary>
	[Fact]
	public void PathsOfAtMostTwoTurns()
	{
		StartPlay();
		Assert.True(Joins(3, 3, 3, 4));
		Assert.True(Joins(1, 3, 5, 3, 2, 3, 3, 3, 4, 3));
		Assert.False(Joins(1, 3, 5, 3, 2, 3, 4, 3));
		Assert.True(Joins(1, 1, 4, 4, 2, 1, 3, 1, 4, 1, 4, 2, 4, 3));
		Assert.True(Joins(1, 1, 5, 3, 2, 1, 3, 1, 3, 2, 3, 3, 4, 3));
		Assert.True(Joins(3, 0, 6, 0));
		Assert.True(Joins(0, 2, 0, 6));
		Assert.False(Joins(1, 1, 5, 5, 2, 1, 3, 1, 3, 2, 3, 3, 4, 3, 5, 3, 5, 4));
		IList line = (IList)Field(Get<BoardController>(), "lineArray");
		Assert.True(Joins(3, 2, 3, 5, 3, 3, 3, 4));
		Assert.Equal(2, line.Count);
		Assert.True(Joins(1, 3, 5, 3, 1, 2, 2, 2, 3, 2, 4, 2, 5, 2, 2, 3, 3, 3, 4, 3));
		Assert.Equal(2, line.Count);
		Assert.Empty(Loop.Errors);
	}
}

public class ScoringRuleTest : RuleGame
{
	/// <summary>MakePair multiplies base, combo, fever, level and stage; fever starts at a full bar and ends; combos need 3.5 s, also after a first pair.</summary>
	[Fact]
	public void ProductFeverAndComboWindow()
	{
		Get<PlayerData>().Level = 5;
		StartPlay();
		var score = Get<Score>();
		score.AddStage(50f);
		score.AddStage(50f);
		Assert.Equal(0f, score.MakePair(3));
		Assert.Equal("127", score._scoreText.text);
		for (int i = 0; i < 6; i++) Assert.Equal(0f, score.MakePair(0));
		Assert.Equal(2.5f, score.MakePair(0));
		Assert.Equal("806", score._scoreText.text);
		score.MakePair(3);
		Assert.Equal("1059", score._scoreText.text);
		Loop.Run(4.9f);
		Assert.True(score._feverFlower.activeSelf);
		Loop.Run(0.4f);
		Assert.False(score._feverFlower.activeSelf);
		var board = Get<BoardController>();
		MatchPair();
		WaitPlay();
		MatchPair();
		Assert.Equal(1, (int)Field(board, "combo"));
		Assert.Equal("1", board._comboText.text);
		Loop.Run(3.6f);
		Assert.Equal(0, (int)Field(board, "combo"));
		Assert.False(board._combo.activeSelf);
		MatchPair();
		Loop.Run(3.6f);
		WaitPlay();
		MatchPair();
		Assert.Equal(0, (int)Field(board, "combo"));
		Assert.Empty(Loop.Errors);
	}
}

public class ClassicRuleTest : RuleGame
{
	/// <summary>Classic boards last 200, 200, 150 s with animals six, then four times; each stage's seconds left earn 100, 200, 250.</summary>
	[Fact]
	public void StageTimesPairsAndTimeBonus()
	{
		Get<GameController>().SelectClassic();
		StartPlay();
		var board = Get<BoardController>();
		string[] times = { "200", "200", "150" };
		int[] left = { 12, 5, 3 };
		for (int stage = 0; stage < 3; stage++) {
			Assert.Equal(times[stage], board._timeText.text);
			Assert.All(Tiles().GroupBy(t => t.name), g => Assert.Equal(stage == 0 ? 6 : 4, g.Count()));
			ClearBoard("timeLeft", left[stage] + 0.5f);
		}
		var score = Get<Score>();
		Assert.True(Get<AnimeController>()._finalTitle[0].activeSelf);
		int fever = Mathf.RoundToInt(10f * (float)Field(score, "fever"));
		Assert.Equal((12 * 100 + 5 * 200 + 3 * 250 + fever).ToString(), score._lineText1.text);
		Assert.Empty(Loop.Errors);
	}
}

public class TimeModeRuleTest : RuleGame
{
	/// <summary>A clear within the band keeps it, a fast one moves the next board a band up, a slow one down.</summary>
	[Fact]
	public void NextBandFromClearTime()
	{
		StartPlay();
		var board = Get<BoardController>();
		Assert.InRange((int)Field(board, "nowBoard"), 1, 10);
		ClearBoard("boardTime", 19f);
		Assert.InRange((int)Field(board, "nowBoard"), 1, 10);
		ClearBoard("boardTime", 10f);
		Assert.InRange((int)Field(board, "nowBoard"), 11, 20);
		ClearBoard("boardTime", 47f);
		Assert.InRange((int)Field(board, "nowBoard"), 1, 10);
		Assert.Empty(Loop.Errors);
	}
}

public class StuckBoardRuleTest : RuleGame
{
	/// <summary>After a clear leaves no joinable pair, the board is reshuffled until the only adjacent cells hold a pair.</summary>
	[Fact]
	public void ReshuffledUntilAPairJoins()
	{
		Get<GameController>().SelectClassic();
		StartPlay();
		var board = Get<BoardController>();
		AnimalController[] tiles = Tiles();
		Sprite[] s = tiles.Select(t => t.GetSprite()).Distinct().Take(4).ToArray();
		var plan = new Dictionary<(int, int), Sprite> {
			[(2, 5)] = s[0], [(3, 5)] = s[0], [(2, 3)] = s[1], [(2, 2)] = s[2],
			[(5, 5)] = s[1], [(4, 4)] = s[2], [(5, 3)] = s[3], [(4, 2)] = s[3],
		};
		var map = (Dictionary<string, List<Location>>)Field(board, "animalMap");
		map.Clear();
		foreach (AnimalController t in tiles) {
			if (!plan.TryGetValue((t.Column, t.Row), out Sprite sprite)) {
				UnityEngine.Object.Destroy(t.gameObject);
				continue;
			}
			t.SetSprite(sprite);
			t.name = sprite.name;
			if (!map.ContainsKey(t.name)) map[t.name] = new List<Location>();
			map[t.name].Add(new Location(t.Column, t.Row));
		}
		for (int c = 0; c < 8; c++) {
			for (int r = 0; r < 8; r++) SetCell(c, r, plan.ContainsKey((c, r)) ? "Animal" : "Fixed");
		}
		Loop.Frame();
		board.ClearStage();
		Loop.Run(0.25f);
		Assert.True(board._shuffleAnimation.activeSelf);
		Loop.Run(0.5f);
		Assert.False(board._shuffleAnimation.activeSelf);
		tiles = Tiles();
		Assert.Equal(6, tiles.Length);
		Assert.Equal(tiles.Single(t => t.Column == 2 && t.Row == 3).name, tiles.Single(t => t.Column == 2 && t.Row == 2).name);
		Assert.Equal("Play", Field(board, "gameState").ToString());
		Assert.Empty(Loop.Errors);
	}
}

public class QuestCountRuleTest : RuleGame
{
	/// <summary>Matches count for matchall, and for matchtype only with its animal; playtime and playclassic add the stage count.</summary>
	[Fact]
	public void MatchesAndStageCounts()
	{
		StartPlay();
		MatchPair();
		Assert.Equal(1, Get<PlayerData>().QuestValue);
		Rebuild(d => { d.Quest = "matchtype-05"; d.QuestValue = 0; });
		Get<RewardController>().updateQuest("match", "03");
		Assert.Equal(0, Get<PlayerData>().QuestValue);
		Get<RewardController>().updateQuest("match", "05");
		Assert.Equal(1, Get<PlayerData>().QuestValue);
		Rebuild(d => { d.Quest = "playtime"; d.QuestValue = 0; });
		StartPlay();
		ClearBoard("boardTime", 30f);
		ClearBoard("boardTime", 30f);
		Loop.Run(100f);
		Assert.Equal("2/3", Get<RewardController>()._progress[0].text);
		Rebuild(d => { d.Quest = "playclassic"; d.QuestValue = 0; d.Type = 1; });
		StartPlay();
		for (int i = 0; i < 3; i++) ClearBoard("boardTime", 30f);
		Assert.Equal(3, Get<PlayerData>().QuestValue);
		Assert.Empty(Loop.Errors);
	}
}

public class AchievementRuleTest : RuleGame
{
	/// <summary>Progress stops at the tier and counts once; maxing stagecount shows it cleared and opens stagecount2, which it then feeds.</summary>
	[Fact]
	public void CapChainAndCleared()
	{
		var reward = Get<RewardController>();
		var items = (IDictionary)Field(reward, "achievItem");
		var stage = (AchievController)items["stagecount"];
		var stage2 = (AchievController)items["stagecount2"];
		Assert.False(stage2.gameObject.activeSelf);
		((AchievController)items["login"]).ClaimReward();
		reward._rewardPanelBtn.onClick.Invoke();
		reward.updateAchiev("stagecount", 5);
		Assert.Equal("1/1", stage.achievValue.text);
		Assert.Equal(1L, Get<PlayerData>().Achiev["stagecount"]["value"]);
		for (int i = 0; i < 5; i++) {
			reward.updateAchiev("stagecount", 100);
			stage.ClaimReward();
			reward._rewardPanelBtn.onClick.Invoke();
		}
		Assert.True(stage.clearImage.activeSelf);
		Assert.Equal("", stage.achievValue.text);
		Assert.True(stage2.gameObject.activeSelf);
		reward.updateAchiev("stagecount", 7);
		Assert.Equal("7/30", stage2.achievValue.text);
		Assert.False(reward._newHint[1].activeSelf);
		Assert.Equal(5L, Get<PlayerData>().Achiev["stagecount"]["index"]);
		Assert.Empty(Loop.Errors);
	}
}

public class LangTextRuleTest : RuleGame
{
	/// <summary>Parameters fill {0} through UpdateSingle and UpdateParam and survive a language switch; an unknown key answers null; bad store numbers read as 0.</summary>
	[Fact]
	public void ParametersAndMissingKey()
	{
		var reward = Get<RewardController>();
		var login = (AchievController)((IDictionary)Field(reward, "achievItem"))["login"];
		Assert.Equal("Match 20 pairs", reward._questDesc[0].GetComponent<Text>().text);
		Assert.Equal("Log in on 1 days", login.achievDesc.GetComponent<Text>().text);
		login.ClaimReward();
		reward._rewardPanelBtn.onClick.Invoke();
		Assert.Equal("Log in on 3 days", login.achievDesc.GetComponent<Text>().text);
		Get<LangMgr>().LoadLangAssetAndUpdate("ChineseTraditional");
		Assert.Equal("配對 20 組", reward._questDesc[0].GetComponent<Text>().text);
		Assert.Equal("登入 3 天", login.achievDesc.GetComponent<Text>().text);
		TextWriter console = Console.Out;
		var output = new StringWriter();
		Console.SetOut(output);
		try {
			Assert.Null(Get<LangMgr>().GetText("no_such_key"));
		} finally {
			Console.SetOut(console);
		}
		Assert.Contains("Lang Key is Wrong! no_such_key", output.ToString());
		var asset = new IAPSungoAsset((TextAsset)Resources.Load("Test/badiap"));
		Soomla.Store.VirtualCurrencyPack pack = asset.GetCurrencyPacks()[0];
		Assert.Equal(new[] { 0, 0 }, new[] { asset.GetVersion(), pack.CurrencyAmount });
		Assert.Equal(0.0, ((Soomla.Store.PurchaseWithMarket)pack.PurchaseType).MarketItem.Price);
		Assert.Empty(Loop.Errors);
	}
}
