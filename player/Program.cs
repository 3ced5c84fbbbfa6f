// The start: loads the Splash scene, then plays the game from commands typed one a line.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
	public static void Main()
	{
		// Gives the loop a builder for each scene name before the first LoadScene names one.
		Scenes.Register();
		Loop.LoadScene("Splash");
		// Runs the Splash scene for 2.1 seconds, as a wait command would, before any command is
		// read.
		Loop.Run(2.1f);
		string line;
		// Reading stops at the end of input or once the loop reports a quit request; blank lines
		// are skipped.
		while (!Loop.QuitRequested && (line = Console.ReadLine()) != null) {
			if (line.Trim().Length == 0) continue;
			try {
				// Empty entries are dropped, so "tap  3   2" still gives the words tap, 3 and 2.
				Run(line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries));
			} catch (Exception e) {
				// A failing command prints one line starting with "!" and reading goes on; this
				// includes a command with too few words or a number that does not parse. Errors
				// thrown inside a method run through reflection arrive wrapped, so the inner
				// message is shown.
				Console.WriteLine("! " + (e is TargetInvocationException ? e.InnerException : e).Message);
			}
		}
	}

	static void Run(string[] words)
	{
		switch (words[0]) {
		case "call":
			// The optional third word is the single argument; one frame runs after the call.
			Call(words[1], words.Length > 2 ? words[2] : null);
			Loop.Frame();
			break;
		case "click":
			// Find prefers an active object of that name; a button that is not interactable is
			// reported and not invoked, and a frame runs either way.
			Button button = Find(words[1]).GetComponent<Button>();
			if (button.interactable) button.onClick.Invoke();
			else Console.WriteLine("! " + words[1] + " is not interactable");
			Loop.Frame();
			break;
		case "tap":
			// The tile is found by column and row and tapped at its screen point, and then 0.25
			// seconds run.
			Loop.Tap(TilePoint(int.Parse(words[1]), int.Parse(words[2])));
			Loop.Run(0.25f);
			break;
		case "key":
			// The key name must match a KeyCode member exactly, e.g. Escape; no frame runs after
			// it here.
			Loop.Key((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
			break;
		case "pause":
		case "resume":
			// Both words share one call, whose flag is true only for pause.
			Loop.Pause(words[0] == "pause");
			Loop.Frame();
			break;
		case "wait":
			// Parsed with the invariant culture, so "0.5" reads the same under any system locale.
			Loop.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
			break;
		case "show":
			Show(words.Length > 1 ? words[1] : null);
			break;
		default:
			Console.WriteLine("! commands: call Target.Method [argument], click Name, tap column row, key Escape, pause, resume, wait seconds, show [Name]");
			break;
		}
	}

	/// <summary>What a scene's button, toggle or animation event does: Target is a component type
	/// (Type#n for the n-th) or a GameObject's name.</summary>
	public static object Call(string target, string argument)
	{
		// Splits at the last dot, so "Score#2.Show" gives name "Score#2", method "Show", type
		// "Score" and n = 2; a target with no dot throws.
		int dot = target.LastIndexOf('.');
		string name = target.Substring(0, dot), method = target.Substring(dot + 1);
		string[] parts = name.Split('#');
		int n = parts.Length > 1 ? int.Parse(parts[1]) : 1;
		// Takes the components attached to each object itself, inactive ones too, whose type name
		// matches exactly, and keeps the n-th. When there is none, the whole name, #n included, is
		// looked up as a GameObject, which throws if absent.
		object obj = Objects().SelectMany(g => g.GetComponentsInChildren<Component>(true).Where(c => c.gameObject == g))
			.Where(c => c.GetType().Name == parts[0]).Skip(n - 1).FirstOrDefault() ?? (object)Find(name);
		// Picks the first public method of that name that can take the given words. With an
		// argument, it needs a first parameter and only optional ones after it; without one, all
		// its parameters must be optional. No match throws.
		MethodInfo m = obj.GetType().GetMethods().First(x => x.Name == method && x.GetParameters().Length >= (argument == null ? 0 : 1)
			&& x.GetParameters().Skip(argument == null ? 0 : 1).All(p => p.IsOptional));
		// The first parameter gets the converted argument, every other parameter its default.
		object[] args = m.GetParameters().Select((p, i) => i == 0 && argument != null ? Convert(argument, p.ParameterType) : p.DefaultValue).ToArray();
		object result = m.Invoke(obj, args);
		// A non-void result is printed, e.g. "-> 3"; null prints as "-> ".
		if (m.ReturnType != typeof(void)) Console.WriteLine("-> " + result);
		return result;
	}

	static object Convert(string text, Type type)
	{
		// Enums parse ignoring case and booleans by name; anything else, such as a float, goes
		// through ChangeType with the invariant culture.
		if (type.IsEnum) return Enum.Parse(type, text, true);
		if (type == typeof(bool)) return bool.Parse(text);
		return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
	}

	static System.Collections.Generic.IEnumerable<GameObject> Objects()
	{
		// Every GameObject under the loop's roots, inactive ones included.
		return Loop.Roots().SelectMany(r => r.GetComponentsInChildren<Transform>(true)).Select(t => t.gameObject);
	}

	static GameObject Find(string name)
	{
		// Among objects sharing a name, active ones come first; OrderBy is stable, so ties keep
		// the enumeration order.
		return Objects().Where(g => g.name == name).OrderBy(g => g.activeInHierarchy ? 0 : 1).FirstOrDefault()
			?? throw new ArgumentException("no object " + name);
	}

	static AnimalController Tile(int column, int row)
	{
		var board = UnityEngine.Object.FindObjectOfType<BoardController>();
		// Only active tiles under the board's center count; the result is null when no tile sits
		// at that column and row.
		return board._center.gameObject.GetComponentsInChildren<AnimalController>(false).FirstOrDefault(a => a.Column == column && a.Row == row);
	}

	/// <summary>The screen point of the tile's collider, through the camera.</summary>
	public static Vector2 TilePoint(int column, int row)
	{
		AnimalController tile = Tile(column, row) ?? throw new ArgumentException("no tile at " + column + " " + row);
		// Aims at the Face child that carries the collider, projected through Camera.main.
		return Camera.main.WorldToScreenPoint(tile._animal.transform.position);
	}

	static void Show(string name)
	{
		var board = UnityEngine.Object.FindObjectOfType<BoardController>();
		var tiles = board._center.gameObject.GetComponentsInChildren<AnimalController>(false);
		// With no name, the board prints first as a grid, and only when it has tiles.
		if (name == null && tiles.Length > 0) {
			// The board size comes from BoardController's non-public BoardRow and BoardCol fields.
			int rows = Size(board, "BoardRow"), columns = Size(board, "BoardCol");
			// The top row prints first, so row 0 is the last line; an empty cell prints as "..".
			for (int row = rows - 1; row >= 0; row--) {
				Console.WriteLine(string.Join(" ", Enumerable.Range(0, columns)
					.Select(c => Mark(tiles.FirstOrDefault(t => t.Column == c && t.Row == row)))));
			}
		}
		// A named object that is inactive gets one line marked inactive, since the listing below
		// takes only active objects.
		if (name != null && !Find(name).activeInHierarchy) Console.WriteLine(Describe(Find(name).transform) + " (inactive)");
		foreach (GameObject g in name == null ? Loop.Roots() : new[] { Find(name) }) {
			foreach (Transform t in g.GetComponentsInChildren<Transform>(false)) {
				// Tiles and their children are left out, because the grid already shows them.
				if (!tiles.Any(tile => t.IsChildOf(tile.transform))) Console.WriteLine(Describe(t));
			}
		}
	}

	/// <summary>A tile's name, then * where its hint is on and + where it is selected.</summary>
	static string Mark(AnimalController tile)
	{
		if (tile == null) return "..";
		return tile.name + (tile._hint.activeSelf ? "*" : "") + (tile._select.activeSelf ? "+" : "");
	}

	static bool IsChildOf(this Transform t, Transform parent)
	{
		// Counts the transform as its own child and walks up through every parent; a null start
		// gives false.
		for (; t != null; t = t.parent) if (t == parent) return true;
		return false;
	}

	static int Size(BoardController board, string field)
	{
		// Throws if the field is missing, since GetField then gives null.
		return (int)typeof(BoardController).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(board);
	}

	static string Describe(Transform t)
	{
		string path = t.name;
		// Builds the full path from the root, e.g. Main/UI/SungoText.
		for (Transform p = t.parent; p != null; p = p.parent) path = p.name + "/" + path;
		var text = t.GetComponent<Text>();
		var image = t.GetComponent<Image>();
		var toggle = t.GetComponent<Toggle>();
		// Newlines become \n, so each object stays on one output line.
		if (text != null) path += ": \"" + text.text.Replace(Environment.NewLine, "\\n") + "\"";
		// A missing sprite shows as "-"; a fill other than 1 is added with two decimals, e.g. 0.5
		// as "fill 0.50".
		if (image != null) path += ": " + (image.sprite ? image.sprite.name : "-") + (image.fillAmount != 1f ? " fill " + image.fillAmount.ToString("F2") : "");
		if (toggle != null) path += toggle.isOn ? ": on" : ": off";
		return path;
	}
}
