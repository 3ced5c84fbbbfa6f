using System;
using System.Linq;
using System.Reflection;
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

	protected static object Field(object target, string name)
	{
		return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
	}

	/// <summary>Starts a game from the menu and waits for the intro, until tiles can be tapped.</summary>
	protected static void StartPlay()
	{
		Get<GameController>().StartGame();
		Loop.Run(2.5f);
	}

	/// <summary>The tiles on the board, as a player sees them.</summary>
	protected static AnimalController[] Tiles()
	{
		return Get<BoardController>()._center.gameObject.GetComponentsInChildren<AnimalController>(false).Where(t => t.gameObject).ToArray();
	}

	protected static void Tap(AnimalController tile)
	{
		Loop.Tap(Program.TilePoint(tile.Column, tile.Row));
	}

	/// <summary>Whether a path of at most two turns over empty cells, or just outside the board, joins the two cells.</summary>
	protected static bool Connects(int ac, int ar, int bc, int br)
	{
		var info = (Array)Field(Get<BoardController>(), "animalInfo");
		int cols = info.GetLength(0), rows = info.GetLength(1);
		bool open(int c, int r) => c < 0 || r < 0 || c >= cols || r >= rows || Field(info.GetValue(c, r), "_status").ToString() == "Empty";
		bool go(int c, int r, int dc, int dr, int turns)
		{
			c += dc;
			r += dr;
			if (c < -1 || r < -1 || c > cols || r > rows) return false;
			if (c == bc && r == br) return true;
			return open(c, r) && (go(c, r, dc, dr, turns) || turns < 2 && (go(c, r, dr, dc, turns + 1) || go(c, r, -dr, -dc, turns + 1)));
		}
		return go(ac, ar, 1, 0, 0) || go(ac, ar, -1, 0, 0) || go(ac, ar, 0, 1, 0) || go(ac, ar, 0, -1, 0);
	}

	/// <summary>Two tiles of one animal that a path joins, or null.</summary>
	protected static AnimalController[] ConnectablePair()
	{
		AnimalController[] tiles = Tiles();
		foreach (AnimalController a in tiles) {
			foreach (AnimalController b in tiles) {
				if (a != b && a.name == b.name && Connects(a.Column, a.Row, b.Column, b.Row)) return new[] { a, b };
			}
		}
		return null;
	}

	/// <summary>Taps a connectable pair and lets the clearing finish.</summary>
	protected static void MatchPair()
	{
		AnimalController[] pair = ConnectablePair();
		Tap(pair[0]);
		Tap(pair[1]);
		Loop.Run(0.3f);
	}
}
