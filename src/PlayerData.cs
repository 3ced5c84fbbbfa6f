/*
 * Holds the player's progress and settings in public fields, filled from PlayerPrefs (or defaults)
 * on Awake; changes persist only when Save writes every field back. Owned animals live in a
 * private list that GetAnimalList returns by reference. Achievements merge the definitions from
 * the Data/achiev resource with stored tier and progress. Quest and achievement definitions are
 * read as JSON text resources through MiniJSON.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The player's saved state, loaded from PlayerPrefs in Awake (before the controllers read it) and
/// written back by Save. Keys are the member names, plus "Animal" (owned animals, comma-joined) and
/// "achiev_KEY_index" / "achiev_KEY_value".
/// </summary>
public class PlayerData : MonoBehaviour {
	public int Sungo;
	public int ToolShuffle;
	public int ToolFind;
	public int ToolAddTime;
	public int Level;
	public int Type;
	public int HighTimeScore;
	public int HighClassicScore;
	public int ClassicBoard;
	public int MusicOption;
	public int QuestValue;
	public int VideoRewardIndex;
	public float FeverBurnTime;
	public float FeverRate;
	public bool PhoneBoard;
	public bool NewPlayer;
	public SystemLanguage Lang;
	public string Quest;
	public DateTime VideoTime;
	public DateTime LoginTime;
	// The animal AddAnimal last unlocked; createBoard always puts it on the board.
	public string NewAnimal;
	// key -> {"index": tier reached 0..5 (long), "value": progress (long), "unlock": the achievement
	// this one reveals when maxed, or ""}.
	public Dictionary<string, Dictionary<string, object>> Achiev;
	/// <summary>
	/// Owned animal names in unlock order; because they are saved comma-joined and split on load, a
	/// name must not contain a comma.
	/// </summary>
	List<string> animals;

	void Awake () {
		Sungo = PlayerPrefs.GetInt("Sungo", 10);
		ToolShuffle = PlayerPrefs.GetInt("ToolShuffle", 3);
		ToolFind = PlayerPrefs.GetInt("ToolFind", 3);
		ToolAddTime = PlayerPrefs.GetInt("ToolAddTime", 3);
		Level = PlayerPrefs.GetInt("Level", 1);
		Type = PlayerPrefs.GetInt("Type", 0);
		HighTimeScore = PlayerPrefs.GetInt("HighTimeScore", 0);
		HighClassicScore = PlayerPrefs.GetInt("HighClassicScore", 0);
		ClassicBoard = PlayerPrefs.GetInt("ClassicBoard", 3);
		MusicOption = PlayerPrefs.GetInt("MusicOption", 1);
		QuestValue = PlayerPrefs.GetInt("QuestValue", 0);
		VideoRewardIndex = PlayerPrefs.GetInt("VideoRewardIndex", 0);
		FeverBurnTime = PlayerPrefs.GetFloat("FeverBurnTime", 5f);
		FeverRate = PlayerPrefs.GetFloat("FeverRate", 2f);
		// Without a saved value, the default is true when Common.CheckDeviceIsTablet returns
		// false.
		PhoneBoard = PlayerPrefs.GetInt("PhoneBoard", Common.CheckDeviceIsTablet() ? 0 : 1) == 1;
		NewPlayer = PlayerPrefs.GetInt("NewPlayer", 1) == 1;
		// With nothing stored this parses Unknown; stored text that is not a SystemLanguage name
		// makes Enum.Parse throw.
		Lang = (SystemLanguage) Enum.Parse(typeof(SystemLanguage), PlayerPrefs.GetString("Lang", SystemLanguage.Unknown.ToString()));
		// HasKey is checked instead of passing a default, so firstQuest loads the quest file only
		// when no quest was ever saved.
		Quest = PlayerPrefs.HasKey("Quest") ? PlayerPrefs.GetString("Quest") : firstQuest();
		VideoTime = Common.FromTimestampUTC(PlayerPrefs.GetString("VideoTime", "0"));
		LoginTime = Common.FromTimestampUTC(PlayerPrefs.GetString("LoginTime", "0"));
		NewAnimal = PlayerPrefs.GetString("NewAnimal", "");
		// A first run owns the twenty animals "01" to "20".
		animals = new List<string>(PlayerPrefs.GetString("Animal", "01,02,03,04,05,06,07,08,09,10,11,12,13,14,15,16,17,18,19,20").Split(','));

		// Only keys present in the definitions get an entry, so stored values for a key with no
		// definition are not loaded; numbers are boxed as long, which is why Save unboxes with
		// (long).
		var info = GetAchievInfo();
		Achiev = new Dictionary<string, Dictionary<string, object>>();
		foreach (string key in info.Keys) {
			var item = new Dictionary<string, object>();
			item["index"] = (long) PlayerPrefs.GetInt("achiev_" + key + "_index", 0);
			item["value"] = (long) PlayerPrefs.GetInt("achiev_" + key + "_value", 0);
			item["unlock"] = "";
			Achiev[key] = item;
		}
		// An achievement reveals the one whose first tier names it in "unlock".
		foreach (string key in info.Keys) {
			// This runs after the first loop so every target entry exists; a name missing from the
			// definitions makes Achiev[unlock] throw KeyNotFoundException. Example: if
			// stagecount2's first tier has unlock "stagecount", Achiev["stagecount"]["unlock"]
			// becomes "stagecount2".
			string unlock = (info[key][0] as Dictionary<string, object>)["unlock"].ToString();
			if (unlock != "") {
				Achiev[unlock]["unlock"] = key;
			}
		}
	}

	// The first quest that is not a matchtype one (those need an animal suffix).
	string firstQuest () {
		TextAsset text = Resources.Load("Data/quest") as TextAsset;
		var quests = MiniJSON.Json.Deserialize(text.ToString()) as Dictionary<string, object>;
		foreach (string key in quests.Keys) {
			// Keys come in the order the parsed dictionary yields them, so the earliest
			// non-matchtype quest wins.
			if ((quests[key] as Dictionary<string, object>)["type"].ToString() != "matchtype") {
				return key;
			}
		}
		// Reached only when every quest is of type matchtype.
		return "";
	}

	public void Save () {
		PlayerPrefs.SetInt("Sungo", Sungo);
		PlayerPrefs.SetInt("ToolShuffle", ToolShuffle);
		PlayerPrefs.SetInt("ToolFind", ToolFind);
		PlayerPrefs.SetInt("ToolAddTime", ToolAddTime);
		PlayerPrefs.SetInt("Level", Level);
		PlayerPrefs.SetInt("Type", Type);
		PlayerPrefs.SetInt("HighTimeScore", HighTimeScore);
		PlayerPrefs.SetInt("HighClassicScore", HighClassicScore);
		PlayerPrefs.SetInt("ClassicBoard", ClassicBoard);
		PlayerPrefs.SetInt("MusicOption", MusicOption);
		PlayerPrefs.SetInt("QuestValue", QuestValue);
		PlayerPrefs.SetInt("VideoRewardIndex", VideoRewardIndex);
		PlayerPrefs.SetFloat("FeverBurnTime", FeverBurnTime);
		PlayerPrefs.SetFloat("FeverRate", FeverRate);
		PlayerPrefs.SetInt("PhoneBoard", PhoneBoard ? 1 : 0);
		PlayerPrefs.SetInt("NewPlayer", NewPlayer ? 1 : 0);
		PlayerPrefs.SetString("Lang", Lang.ToString());
		PlayerPrefs.SetString("Quest", Quest);
		PlayerPrefs.SetString("VideoTime", Common.ToUTCTimestamp(VideoTime));
		PlayerPrefs.SetString("LoginTime", Common.ToUTCTimestamp(LoginTime));
		PlayerPrefs.SetString("NewAnimal", NewAnimal);
		PlayerPrefs.SetString("Animal", string.Join(",", animals.ToArray()));
		foreach (string key in Achiev.Keys) {
			// The value must be unboxed as long before narrowing; a direct (int) cast of a boxed
			// long throws InvalidCastException.
			PlayerPrefs.SetInt("achiev_" + key + "_index", (int) (long) Achiev[key]["index"]);
			PlayerPrefs.SetInt("achiev_" + key + "_value", (int) (long) Achiev[key]["value"]);
		}
		// Writes to disk now instead of waiting for the application to quit.
		PlayerPrefs.Save();
	}

	/// <summary>
	/// The next daily login counts from the coming UTC midnight.
	/// </summary>
	public void Login () {
		// Example: at 22:30 UTC, LoginTime becomes 00:00 UTC of the following day; Save persists
		// it at once.
		LoginTime = DateTime.UtcNow.Date.AddDays(1);
		Save();
	}

	public void AddAnimal (string name) {
		// Adding an animal already owned changes nothing, and NewAnimal is left as it was.
		if (!animals.Contains(name)) {
			animals.Add(name);
			NewAnimal = name;
		}
	}

	public List<string> GetAnimalList () {
		// The live list, so a caller's changes reach the next Save.
		return animals;
	}

	public int GetAllAnimalCount () {
		// Counts every sprite under Resources/Animal, owned or not.
		return Resources.LoadAll<Sprite>("Animal").Length;
	}

	public Sprite GetAnimalSprite (string name) {
		return Resources.Load("Animal/" + name) as Sprite;
	}

	public List<Sprite> GetAnimalSprites () {
		List<Sprite> sprites = new List<Sprite>();
		foreach (string name in animals) {
			// A missing sprite adds null, which keeps this list index-aligned with GetAnimalList.
			sprites.Add(GetAnimalSprite(name));
		}
		return sprites;
	}

	/// <summary>
	/// The achievement definitions: key -> five tiers of {"unlock", "value", "reward_type",
	/// "reward_value"}.
	/// </summary>
	public Dictionary<string, List<object>> GetAchievInfo () {
		TextAsset text = Resources.Load("Data/achiev") as TextAsset;
		var data = MiniJSON.Json.Deserialize(text.ToString()) as Dictionary<string, object>;
		var info = new Dictionary<string, List<object>>();
		foreach (string key in data.Keys) {
			// A definition that is not a JSON array becomes null here.
			info[key] = data[key] as List<object>;
		}
		return info;
	}
}
