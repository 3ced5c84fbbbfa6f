/*
 * Gameplay tests that start a round with Game's StartPlay, then tap tiles or call board, score and
 * reward controllers and advance game time with Loop.Run. They check the board, clock, score
 * texts, PlayerData and PlayerPrefs. Matches come from ConnectablePair, which searches for two
 * equal tiles joined by a path of at most two turns.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuChoicesTest : Game
{
	/// <summary>Classic mode and the pad board are saved and a new scene starts with them.</summary>
	[Fact]
	public void ClassicAndPadSizeCarryIntoANewScene()
	{
		Get<GameController>().SelectClassic();
		// Classic is stored as Type 1; SetAnimalSize(true) picks the pad board, saved as
		// PhoneBoard 0.
		Assert.Equal(1, Get<PlayerData>().Type);
		Assert.Equal(1, PlayerPrefs.GetInt("Type"));
		Get<GameController>().SetAnimalSize(true);
		Assert.False(Get<PlayerData>().PhoneBoard);
		Assert.Equal(0, PlayerPrefs.GetInt("PhoneBoard"));
		Loop.LoadScene("Main");
		Loop.Frame();
		var game = Get<GameController>();
		// After the rebuild the classic highlight is opaque, the other transparent and the pad
		// button hidden, so both choices were read back; the pad board then reaches column 8, row
		// 9, with 200 seconds.
		Assert.Equal(1f, game._gameType[1].color.a);
		Assert.Equal(0f, game._gameType[0].color.a);
		Assert.False(game._toPadBoard.activeSelf);
		StartPlay();
		Assert.Equal(8, Tiles().Max(t => t.Column));
		Assert.Equal(9, Tiles().Max(t => t.Row));
		Assert.Equal("200", Get<BoardController>()._timeText.text);
		Assert.Empty(Loop.Errors);
	}
}

public class TimeGameJobTest : Game
{
	/// <summary>A pair clears with its line and scores, a wrong pair stays, and time-up shows the results.</summary>
	[Fact]
	public void PairsClearWrongPairsStayAndTimeUpShowsResults()
	{
		StartPlay();
		var score = Get<Score>();
		int before = Tiles().Length;
		AnimalController[] pair = ConnectablePair();
		Tap(pair[0]);
		Tap(pair[1]);
		// Checked between the second tap and the 0.3 s clearing, while corners are still set and
		// the line is being drawn.
		Assert.True(Get<LineDrawer>().corners.Length >= 2);
		Assert.NotEmpty(GL.drawn);
		Assert.Equal(0, GL.drawn.Count % 4);
		Loop.Run(0.3f);
		Assert.Equal(before - 2, Tiles().Length);
		Assert.DoesNotContain(pair[0], Tiles());
		Assert.DoesNotContain(pair[1], Tiles());
		Assert.Null(Get<LineDrawer>().corners);
		Loop.Run(1f);
		Assert.True(int.Parse(score._scoreText.text) > 0);
		AnimalController a = Tiles()[0], b = Tiles().First(t => t.name != a.name);
		Tap(a);
		Tap(b);
		Loop.Run(0.3f);
		Assert.Equal(before - 2, Tiles().Length);
		// A hundred seconds outlast the time-mode clock: the final panel shows title 1 (0 is the
		// classic clear), the clock reads 0, and the score fills both result lines and, for a new
		// player, the high score.
		Loop.Run(100f);
		var anime = Get<AnimeController>();
		Assert.True(anime._final.activeSelf);
		Assert.True(anime._finalTitle[1].activeSelf);
		Assert.False(anime._finalTitle[0].activeSelf);
		Assert.Equal("0", Get<BoardController>()._timeText.text);
		Assert.Equal(score._scoreText.text, score._lineText2.text);
		Assert.Equal(score._scoreText.text, score._lineText3.text);
		Assert.Equal(score._scoreText.text, Get<PlayerData>().HighTimeScore.ToString());
		Assert.Equal(score._scoreText.text, PlayerPrefs.GetInt("HighTimeScore").ToString());
		Assert.Empty(Loop.Errors);
	}
}

public class ClassicGameTest : Game
{
	/// <summary>Three boards cleared one after another end in GameClear with the time bonus.</summary>
	[Fact]
	public void ThreeBoardsEndInGameClearWithTimeBonus()
	{
		Get<GameController>().SelectClassic();
		StartPlay();
		var board = Get<BoardController>();
		var score = Get<Score>();
		var anime = Get<AnimeController>();
		// ClearStage removes one pair per call, as RuleGame.ClearBoard relies on; ConnectablePair
		// is null between boards or during a reshuffle, so then only time passes. 400 steps of 0.3
		// s cap the loop at 120 game seconds.
		for (int i = 0; i < 400 && !anime._final.activeSelf; i++) {
			if (ConnectablePair() != null) board.ClearStage();
			Loop.Run(0.3f);
		}
		Loop.Run(1f);
		Assert.Empty(Tiles());
		Assert.Equal("3", score._stageText.text);
		Assert.True(anime._finalTitle[0].activeSelf);
		Assert.False(anime._finalTitle[1].activeSelf);
		Assert.Equal("Bonus score", score._lineTitle1.GetComponent<Text>().text);
		int bonus = int.Parse(score._lineText1.text);
		Assert.True(bonus > 0);
		// The second result line is score plus time bonus, and that sum is saved as the classic
		// high score.
		Assert.Equal((int.Parse(score._scoreText.text) + bonus).ToString(), score._lineText2.text);
		Assert.Equal(score._lineText2.text, PlayerPrefs.GetInt("HighClassicScore").ToString());
		Assert.Empty(Loop.Errors);
	}
}

public class ToolsTest : Game
{
	/// <summary>Each tool takes one from stock and acts; with none left the popup buys with Sungo or opens the store.</summary>
	[Fact]
	public void ToolsActAndAreBoughtWithSungoOrInTheStore()
	{
		StartPlay();
		var board = Get<BoardController>();
		var data = Get<PlayerData>();
		// Shuffle must be a permutation: the same occupied cells, the same multiset of names, and
		// at least one cell changed.
		var before = Tiles().ToDictionary(t => (t.Column, t.Row), t => t.name);
		board.UseTool("shuffle");
		Loop.Run(0.5f);
		var after = Tiles().ToDictionary(t => (t.Column, t.Row), t => t.name);
		Assert.Equal(before.Keys.OrderBy(k => k), after.Keys.OrderBy(k => k));
		Assert.Equal(before.Values.OrderBy(n => n), after.Values.OrderBy(n => n));
		Assert.Contains(before, p => after[p.Key] != p.Value);
		board.UseTool("showpair");
		AnimalController[] hint = Tiles().Where(t => t._hint.activeSelf).ToArray();
		Assert.Equal(2, hint.Length);
		Assert.Equal(hint[0].name, hint[1].name);
		int clock = int.Parse(board._timeText.text);
		board.UseTool("addtime");
		Loop.Run(0.3f);
		// AddTime is worth ten seconds; 9 allows for one tick during the 0.3 s wait.
		Assert.InRange(int.Parse(board._timeText.text) - clock, 9, 10);
		Assert.Equal(new[] { 2, 2, 2 }, new[] { data.ToolShuffle, data.ToolFind, data.ToolAddTime });
		Assert.Equal(new[] { "2", "2", "2" }, board._toolCount.Select(t => t.text));
		Assert.Equal(2, PlayerPrefs.GetInt("ToolFind"));

		data.ToolShuffle = 0;
		board.UseTool("shuffle");
		// With none in stock the purchase popup opens and the clock stops, as the unchanged time
		// after 2 s shows.
		Assert.True(board._popup[2].activeSelf);
		Assert.True(board._popup[3].activeSelf);
		clock = int.Parse(board._timeText.text);
		Loop.Run(2f);
		Assert.Equal(clock, int.Parse(board._timeText.text));
		// A shuffle refill costs 2 Sungo (10 to 8) and gives 10; the popup closes and the clock
		// runs again.
		board.UseStone();
		Assert.Equal(8, data.Sungo);
		Assert.Equal(10, data.ToolShuffle);
		Assert.False(board._popup[2].activeSelf);
		Loop.Run(2f);
		Assert.True(int.Parse(board._timeText.text) < clock);

		data.ToolFind = 0;
		board.UseTool("showpair");
		Assert.True(board._popup[4].activeSelf);
		// ShowPair costs more than the 8 Sungo left, so UseStone opens the store and nothing is
		// spent.
		board.UseStone();
		Assert.True(((GameObject)Field(Get<StoreCtrl>(), "storeUI")).activeSelf);
		Assert.Equal(8, data.Sungo);
		Assert.Equal(0, data.ToolFind);
		Assert.Empty(Loop.Errors);
	}
}

public class PauseTest : Game
{
	/// <summary>Pause, Escape and the system pause stop the clock; restart deals anew; exit returns to the menu.</summary>
	[Fact]
	public void PauseEscapeRestartAndExit()
	{
		StartPlay();
		var board = Get<BoardController>();
		// PausePlay(true) toggles, so the second call resumes; Escape does the same.
		board.PausePlay(true);
		AssertClock(board, false);
		board.PausePlay(true);
		AssertClock(board, true);
		Loop.Key(KeyCode.Escape);
		AssertClock(board, false);
		Loop.Key(KeyCode.Escape);
		AssertClock(board, true);
		Loop.Pause(true);
		AssertClock(board, false);
		// After a system pause the clock stays stopped until ResumePlay.
		Loop.Pause(false);
		board.ResumePlay();
		AssertClock(board, true);

		AnimalController[] old = Tiles();
		board.PausePlay(true);
		board.RestartPlay();
		Assert.False(board._popup[1].activeSelf);
		// One second after RestartPlay the intro still runs, so the new board shows the full 100;
		// by 2.5 s, StartPlay's wait, the clock runs.
		Loop.Run(1f);
		Assert.Equal("100", board._timeText.text);
		Assert.NotEmpty(Tiles());
		Assert.DoesNotContain(Tiles(), t => old.Contains(t));
		Loop.Run(1.5f);
		AssertClock(board, true);

		board.ExitPlay();
		var game = Get<GameController>();
		Assert.True(game._menuPanel.activeSelf);
		Loop.Run(0.6f);
		Assert.False(game._gameUI.activeSelf);
		Assert.Empty(Tiles());
		Assert.Empty(Loop.Errors);
	}

	/// <summary>
	/// Popup 1 must be visible exactly when stopped, and the time text must change over 2 s exactly
	/// when running.
	/// </summary>
	static void AssertClock(BoardController board, bool running)
	{
		Assert.Equal(!running, board._popup[1].activeSelf);
		string clock = board._timeText.text;
		Loop.Run(2f);
		Assert.Equal(running, clock != board._timeText.text);
	}
}

public class QuestTest : Game
{
	/// <summary>Matches count for matchall; its reward is claimed once and a new quest follows.</summary>
	[Fact]
	public void MatchesFinishTheQuestWhoseRewardIsClaimedOnce()
	{
		StartPlay();
		var reward = Get<RewardController>();
		var data = Get<PlayerData>();
		Assert.Equal("0/20", reward._progress[0].text);
		MatchPair();
		Assert.Equal("1/20", reward._progress[0].text);
		// A wrong pair followed by a repeated tap on b must leave the count at 1.
		AnimalController a = Tiles()[0], b = Tiles().First(t => t.name != a.name);
		Tap(a);
		Tap(b);
		Tap(b);
		Loop.Run(0.3f);
		Assert.Equal("1/20", reward._progress[0].text);
		// One match short of 20; the loop waits until a pair can be joined, as after a reshuffle.
		data.QuestValue = 19;
		while (ConnectablePair() == null) Loop.Run(0.1f);
		MatchPair();
		Assert.Equal(20, PlayerPrefs.GetInt("QuestValue"));
		Assert.Equal("", reward._progress[0].text);
		Assert.True(reward._questReward.GetComponent<Button>().interactable);
		// The claim gives two shuffles (3 to 5) and a 4 s animation, after which a new quest
		// starts at 0 and is saved.
		reward._questReward.GetComponent<Button>().onClick.Invoke();
		Assert.Equal(5, data.ToolShuffle);
		Assert.True(reward._rewardAnime.activeSelf);
		Assert.False(reward._questReward.activeSelf);
		Loop.Run(4.1f);
		Assert.False(reward._rewardAnime.activeSelf);
		Assert.True(reward._questReward.activeSelf);
		Assert.Equal(0, data.QuestValue);
		Assert.Equal(data.Quest, PlayerPrefs.GetString("Quest"));
		Assert.StartsWith("0/", reward._progress[0].text);
		Assert.False(reward._questReward.GetComponent<Button>().interactable);
		var stock = (data.ToolShuffle, data.ToolFind, data.ToolAddTime, data.Sungo, data.ClassicBoard, data.FeverBurnTime);
		reward.ClaimQuestReward();
		Assert.Equal(stock, (data.ToolShuffle, data.ToolFind, data.ToolAddTime, data.Sungo, data.ClassicBoard, data.FeverBurnTime));
		Assert.False(reward._rewardAnime.activeSelf);
		Assert.Empty(Loop.Errors);
	}
}

public class AchievementTest : Game
{
	/// <summary>Matches fill the "animal" tier; its claim adds animal 21 and a level; the next tier starts.</summary>
	[Fact]
	public void AnimalTierFillsClaimsAndMovesOn()
	{
		// Set before rebuilding Main so the row reads 48 of the first tier of 50.
		PlayerPrefs.SetInt("achiev_animal_value", 48);
		Loop.LoadScene("Main");
		Loop.Frame();
		var row = Loop.Roots().SelectMany(r => r.GetComponentsInChildren<AchievController>(true)).First(c => c.achievName.langKey == "aname_animal");
		Assert.Equal("48/50", row.achievValue.text);
		StartPlay();
		MatchPair();
		Assert.Equal("49/50", row.achievValue.text);
		Assert.False(row.achievButton.activeSelf);
		while (ConnectablePair() == null) Loop.Run(0.1f);
		MatchPair();
		Assert.Equal("50/50", row.achievValue.text);
		Assert.True(row.achievButton.activeSelf);
		row.ClaimReward();
		var reward = Get<RewardController>();
		Assert.True(reward._rewardPanel.activeSelf);
		Assert.Equal("21", reward._rewardPanelImg.sprite.name);
		// Claiming adds animal 21 and raises the level from 1 to 2; the row moves to index 1 with
		// a tier of 100. Pressing again must not add a level.
		reward._rewardPanelBtn.onClick.Invoke();
		var data = Get<PlayerData>();
		Assert.Contains("21", data.GetAnimalList());
		Assert.Equal(2, data.Level);
		Assert.Equal(2, PlayerPrefs.GetInt("Level"));
		Assert.Equal(1, PlayerPrefs.GetInt("achiev_animal_index"));
		Assert.Equal("0/100", row.achievValue.text);
		Assert.True(row.achievBar.activeSelf);
		Assert.False(row.achievButton.activeSelf);
		reward._rewardPanelBtn.onClick.Invoke();
		Assert.Equal(2, data.Level);
		Assert.Empty(Loop.Errors);
	}
}
