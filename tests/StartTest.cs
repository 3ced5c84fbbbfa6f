using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartTest : Game
{
	[Fact]
	public void SplashLoadsMainWithVersionSungoAndLogin()
	{
		Loop.LoadScene("Splash");
		Loop.Run(2.1f);
		var game = Get<GameController>();
		Assert.Equal("1.1.2(39)", game._versionText.text);
		Assert.Equal("10", game._sungoText.text);
		Assert.Equal(1L, (long)Get<PlayerData>().Achiev["login"]["value"]);
		Assert.True(Get<PlayerData>().LoginTime > System.DateTime.UtcNow);
		Assert.Empty(Loop.Errors);
	}
}

public class TimeGameTest : Game
{
	[Fact]
	public void PairsClearAndScoreUntilTimeRunsOut()
	{
		StartPlay();
		int before = Tiles().Length;
		MatchPair();
		Assert.Equal(before - 2, Tiles().Length);
		Loop.Run(1f);
		Assert.NotEqual("0", Get<Score>()._scoreText.text);
	}
}
