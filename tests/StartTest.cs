using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartTest : Game
{
	/// <summary>The splash loads Main, whose menu shows the version and Sungo and counts the day's login.</summary>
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
