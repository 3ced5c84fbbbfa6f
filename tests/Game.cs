using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts a new player in a freshly built Main scene.</summary>
public abstract class Game
{
	protected Game()
	{
		Scenes.Register();
		PlayerPrefs.DeleteAll();
		Loop.QuitRequested = false;
		Loop.Errors.Clear();
		Loop.LoadScene("Main");
		Loop.Frame();
	}

	protected static T Get<T>(int n = 1) where T : Component
	{
		return Loop.Roots().SelectMany(r => r.GetComponentsInChildren<T>(true)).Skip(n - 1).First();
	}
}
