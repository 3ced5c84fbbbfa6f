/*
 * Runs the quest and achievement rewards: it loads the quest table from a JSON resource, shows the
 * current quest and its progress, and builds one list item for each achievement. The player's
 * current quest is kept in PlayerData as a name, with an animal suffix for animal-match quests,
 * and as a progress counter. Gameplay code reports events through updateQuest and updateAchiev.
 * The claim methods pay rewards through saveReward, and a finished quest is replaced by a random
 * new one in generateQuest. The achievFinish counter and questFinish drive the NEW hints on the
 * settings buttons.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using MiniJSON;
using UnityEngine.UI;

public class RewardController : MonoBehaviour {
    /// <summary>
    /// Gives localized strings by key; quest and achievement labels are looked up as "qname_",
    /// "qdesc_" and "aname_" plus the quest or achievement name.
    /// </summary>
    public LangMgr _langMgr;
    public LangTextCtrl _questName;             // 副本名稱
    public LangTextCtrl _progressText;          // 副本進度文字
    public LangTextCtrl[] _questDesc;           // 副本描述
    public LangTextCtrl _rewardPanelText;       // 獎勵說明文字
    public LangTextCtrl _rewardPanelTitle;      // 獎勵說明標題
    public Text[] _progress;                    // 副本進度文字
    public Text _sungoText;                     // 宗果文字
    public Text _rewardPanelCount;                     // 獎勵數量文字
    public Button _rewardPanelBtn;              // 獎勵說明按鈕
    public Image _rewardPanelImg;               // 獎勵說明圖
    public GameObject _buttonBlock;             // 按鈕阻隔
    public GameObject _questReward;             // 副本獎勵動畫
    public GameObject _rewardAnime;             // 獎勵收集動畫
    public GameObject _rewardPanel;             // 獎勵說明框
    public GameObject _achievPrefab;            // 成就預設
    public GameObject _rewardText;              // 獎勵提示文字
    public GameObject _scrollBoard;             // 成就捲動面板
    public GameObject _finalControlPanel;       // 顯示獎勵文字板
    public GameObject[] _animal;                // 獎勵動物圖
    public GameObject[] _newHint;               // NEW提示文字板
    public GameObject[] _settingButton;         // 設定面版按鈕
    /// <summary>
    /// Holds saved progress: the Quest string, QuestValue, the per-achievement Achiev entries with
    /// "index", "value" and "unlock", and the tool and currency counters.
    /// </summary>
    public PlayerData _playerData;
    public SoundController _soundController;
    /// <summary>
    /// Each achievement has this many levels; an index equal to it means every level has been
    /// claimed.
    /// </summary>
    private const int AchievMaxLv = 5;
    private bool questFinish;                   // 完成標記
    /// <summary>
    /// Number of achievements whose current level has reached its target but has not been claimed;
    /// it rises in setAchievData and updateAchiev and falls in ClaimAchievReward.
    /// </summary>
    private int achievFinish;                   // 完成數量
    private int questValue;                     // 目前限定次數
    /// <summary>
    /// Type of the current quest, read from its "type" field; updateQuest compares incoming events
    /// against it.
    /// </summary>
    private string questType;
    /// <summary>
    /// Reward icons keyed by sprite name, so quest "gift" values and reward type strings must match
    /// sprite names in the atlas.
    /// </summary>
    private Dictionary<string, Sprite> rewardSprites;
    /// <summary>
    /// Table entry for the current quest, with "type", "value" (the target count), "gift" and a
    /// "reward" object holding "type" and "value".
    /// </summary>
    private Dictionary<string, object> info;
    /// <summary>
    /// Keyed by achievement, each list holds one entry per level with "value", "reward_type",
    /// "reward_value", and in the first entry "unlock".
    /// </summary>
    private Dictionary<string, List<object>> achievInfo;
    private Dictionary<string, AchievController> achievItem;
    private Dictionary<string, object> questInfo;


    void Awake() {
        TextAsset bindata = Resources.Load("Data/quest") as TextAsset;
        // MiniJSON returns whole numbers as long, which is why numeric fields are read later with
        // (int)(long) casts.
        questInfo = MiniJSON.Json.Deserialize(bindata.ToString()) as Dictionary<string, object>;
        achievInfo = _playerData.GetAchievInfo();
        achievItem = new Dictionary<string, AchievController>();
        rewardSprites = new Dictionary<string, Sprite>();
        Sprite[] icons = Resources.LoadAll<Sprite>("UI/atlas/reward");
        foreach (Sprite icon in icons) {
            // Dictionary.Add throws if two sprites in the atlas share a name.
            rewardSprites.Add(icon.name, icon);
        }
    }

    void Start() {
        // Start runs after every Awake, so questInfo is loaded here; info has to be set before any
        // other public method uses it.
        info = questInfo[getQuestname()] as Dictionary<string, object>;
        questType = info["type"] as string;
        setQuestData();
        setAchievData();
        loginCheck();
        _langMgr.UpdateLangText();
    }

    /// <summary>
    /// A false argument does nothing; a true one re-reads the stored progress and refreshes the
    /// quest display.
    /// </summary>
    public void EnableQuest(bool val) {
        if (val) {
            int value = (int) (long) info["value"];
            questFinish = (_playerData.QuestValue >= value) ? true : false;
            enableQuestAnime(questFinish);
        }
    }

    /// <summary>
    /// Stops counting once the quest is finished, so progress never grows past its target. A
    /// "match" event counts 1 for a "matchall" quest. For a matchtype quest it counts only when
    /// data equals the animal after the dash in the Quest string. Any other event counts only when
    /// it equals the quest type. For "playclassic" and "playtime" it adds int.Parse(data), which
    /// throws on null or non-numeric data; otherwise it adds 1.
    /// </summary>
    public void updateQuest(string type, string data = null) {
        if (questFinish) { return; }
        if (type == "match") {
            if (questType == "matchall") { addQuestValue(); }
            else if (questType.Contains("matchtype")) {
                string[] questData = _playerData.Quest.Split('-');
                if (questData[1] == data) { addQuestValue(); }
            }
        } else if (type == questType) {
            // 特別任務
            if (type == "playclassic" || type == "playtime") {
                addQuestValue(int.Parse(data));
            } 
            // 一般
            else {
                addQuestValue();
            }
        }
    }

    /// <summary>
    /// Removes the animal suffix: a Quest string "name-animal" gives "name", and a string with no
    /// dash is returned unchanged.
    /// </summary>
    string getQuestname() {
        string questname = _playerData.Quest;
        if (questname.Contains("-")) {
            string[] questData = _playerData.Quest.Split('-');
            questname = questData[0];
        }
        return questname;
    }

    /// <summary>
    /// The two setting buttons take turns: the second one shows while a quest or any achievement is
    /// ready to claim, and the first one shows otherwise.
    /// </summary>
    void updateSettingButton() {
        bool icon = (achievFinish > 0 || questFinish) ? true : false;
        _newHint[0].SetActive(questFinish);
        _newHint[1].SetActive(achievFinish > 0);
        _settingButton[0].SetActive(!icon);
        _settingButton[1].SetActive(icon);
    }

    /// <summary>
    /// Rebuilds the quest panel from info and _playerData.Quest. It is called from Start and again
    /// after every new quest.
    /// </summary>
    void setQuestData() {
        _questReward.SetActive(true);
        var gift = _questReward.GetComponent<Image>();
        gift.sprite = rewardSprites[info["gift"].ToString()];
		
        string text = _playerData.Quest;
        List<string> desc = new List<string>();
        // These become format arguments for the description: first the target count, then, for
        // animal-match quests, the localized animal name.
        desc.Add(info["value"].ToString());
        if (info["type"].ToString() == "matchtype") {
            string[] questData = _playerData.Quest.Split('-');
			var animallabel = _langMgr.GetText("animal_" + questData[1]);
            for (int i=0; i<_animal.Length; i++) {
                _animal[i].SetActive(true);
                _animal[i].GetComponent<Image>().sprite = _playerData.GetAnimalSprite(questData[1]);
            }
            // The localization keys use the quest name without the animal suffix.
            text = questData[0];
			desc.Add (animallabel);
        } else {
            for (int i=0; i<_animal.Length; i++) {
                _animal[i].gameObject.SetActive(false);
            }
        }

        _questName.UpdateSingle("qname_" + text, _langMgr.GetText("qname_" + text));
		for (int i=0; i<_questDesc.Length; i++) {
			_questDesc[i].UpdateSingle("qdesc_" + text,  _langMgr.GetText("qdesc_" + text), desc.ToArray());
		}		
        int value = (int) (long) info["value"];
        // Finished status is recomputed from the saved count, so a quest that was completed and
        // not claimed shows as finished at startup.
        questFinish = (_playerData.QuestValue >= value) ? true : false;
        enableQuestAnime(questFinish);
		_langMgr.UpdateLangText();
        updateSettingButton();
    }

    /// <summary>
    /// Switches between the finished state, where the gift animation plays and the reward button is
    /// clickable, and the in-progress state, where the "count/target" text shows and the button is
    /// locked. Each branch resets the other trigger so a stale trigger cannot fire the wrong
    /// animation.
    /// </summary>
    void enableQuestAnime(bool active) {
        if (active) {
            _progressText.UpdateSingle("quest-finished", _langMgr.GetText("quest-finished"));
            for (int i=0; i<_progress.Length; i++) {
                _progress[i].text = string.Empty;
            }
            _rewardText.SetActive(false);
            _questReward.GetComponent<Animator>().ResetTrigger("idle");
            _questReward.GetComponent<Animator>().SetTrigger("gift");
            _questReward.GetComponent<Button>().interactable = true;
        } else {
            _progressText.UpdateSingle("quest-status", _langMgr.GetText("quest-status"));
            for (int i=0; i<_progress.Length; i++) {
                _progress[i].text = _playerData.QuestValue.ToString() + "/" + info["value"].ToString();
            }
			
            _rewardText.SetActive(true);
            _questReward.GetComponent<Animator>().ResetTrigger("gift");
            _questReward.GetComponent<Animator>().SetTrigger("idle");
            _questReward.GetComponent<Button>().interactable = false;
        }
    }

    /// <summary>
    /// Example: with a target of 10 and QuestValue 9, adding 1 reaches 10, so the quest turns
    /// finished and the hint buttons refresh; below the target only the progress text changes.
    /// Progress is saved in both cases.
    /// </summary>
    void addQuestValue(int val=1) {
        _playerData.QuestValue += val;
        int value = (int) (long) info["value"];
        if (_playerData.QuestValue >= value) {
            questFinish = true;
            enableQuestAnime(true);
			
			
            updateSettingButton();
        } else {
            for (int i=0; i<_progress.Length; i++) {
                _progress[i].text = _playerData.QuestValue.ToString() + "/" + info["value"].ToString();
            }
        }
		
        _playerData.Save();
    }

    /// <summary>
    /// Readies the in-game reward popup when the saved count has reached the target, and reports
    /// whether it did. The caller is left to show the reward panel.
    /// </summary>
    public bool CheckQuest() {
        int value = (int) (long) info["value"];
        if (_playerData.QuestValue >= value) {
            _finalControlPanel.SetActive(false);

            var questname = getQuestname();
            _rewardPanelTitle.UpdateSingle("quest-finished", _langMgr.GetText("quest-finished"));
            _rewardPanelText.UpdateSingle("qname_" + questname, _langMgr.GetText("qname_" + questname));
			
			
            var reward = info["reward"] as Dictionary<string, object>;
            _rewardPanelImg.sprite = rewardSprites[ reward["type"].ToString() ];
            _rewardPanelCount.text = "x" + reward["value"].ToString();
            // Listeners left by a panel that was not claimed are cleared first.
            _rewardPanelBtn.onClick.RemoveAllListeners();
            // Each listener claims at most once, because InGameClaimQuestReward and
            // ClaimAchievReward both clear the listeners after use.
            _rewardPanelBtn.onClick.AddListener(() => { InGameClaimQuestReward(); });
            return true;
        }
        return false;
    }

    /// <summary>
    /// The questFinish guard makes repeat clicks harmless. generateQuest resets progress and
    /// questFinish through setQuestData before the hidden panel is shown again.
    /// </summary>
    public void InGameClaimQuestReward() {
        if (!questFinish) { return; }
        var reward = info["reward"] as Dictionary<string, object>;
        saveReward(reward["type"].ToString(), reward["value"].ToString());
        
        generateQuest();
        _finalControlPanel.SetActive(true);
        _playerData.Save();
        _rewardPanelBtn.onClick.RemoveAllListeners();

        GA.API.Design.NewEvent("State:Game:ClaimReward");
    }

    /// <summary>
    /// Popup claim path: it hides the quest texts, blocks input with _buttonBlock, plays the reward
    /// animation and pays the reward at once. The new quest is generated only after hideRewardAnime
    /// finishes its wait.
    /// </summary>
    public void ClaimQuestReward() {
        if (!questFinish) { return; }
        _buttonBlock.SetActive(true);
        // 隱藏相關文字
        _questReward.SetActive(false);
        _questName.SetText(string.Empty);
        _progressText.SetText(string.Empty);
        _rewardText.SetActive(false);
        for (int i=0; i<_questDesc.Length; i++) {
            _questDesc[i].SetText(string.Empty);
        }
        for (int i=0; i<_progress.Length; i++) {
            _progress[i].text = string.Empty;
        }

        var reward = info["reward"] as Dictionary<string, object>;
        _rewardAnime.SetActive(true);           
        _rewardAnime.GetComponent<Animator>().Play("GetReward");
        // The animation's "box" child shows the quest's gift sprite, and its "tool" child shows
        // the reward icon with a "count" text.
        _rewardAnime.transform.FindChild("box").gameObject.GetComponent<Image>().sprite = rewardSprites[ info["gift"].ToString() ];
        GameObject tool = _rewardAnime.transform.FindChild("tool").gameObject;
        tool.GetComponent<Image>().sprite = rewardSprites[ reward["type"].ToString() ];
        tool.transform.FindChild("count").gameObject.GetComponent<Text>().text = "x" + reward["value"].ToString();
        saveReward(reward["type"].ToString(), reward["value"].ToString());
        StartCoroutine(hideRewardAnime());
        GA.API.Design.NewEvent("State:Popup:QuestClaimReward");
    }

    /// <summary>
    /// The four-second wait leaves time for the "GetReward" animation, and input stays blocked
    /// until it ends.
    /// </summary>
    IEnumerator hideRewardAnime() {
        yield return new WaitForSeconds(4f);
        _rewardAnime.SetActive(false);
        _buttonBlock.SetActive(false);
        updateSettingButton();
        generateQuest();
    }

    /// <summary>
    /// Picks a quest uniformly from every key in the table, so the same quest can come up again.
    /// Random.Range with int arguments excludes the upper bound. An animal-match quest also gets a
    /// random animal from the player's list, stored as "key-animal". Progress is reset and saved
    /// before the panel is rebuilt.
    /// </summary>
    void generateQuest() {
        List<string> keys = new List<string>(questInfo.Keys);
        string key = keys[UnityEngine.Random.Range(0, keys.Count)];
        info = questInfo[key] as Dictionary<string, object>;
        if (info["type"].ToString() == "matchtype") {
            var animal = _playerData.GetAnimalList();
            _playerData.Quest = key + "-" + animal[UnityEngine.Random.Range(0, animal.Count)];
        } else {
            _playerData.Quest = key;
        }
        _playerData.QuestValue = 0;
        _playerData.Save();
        questType = info["type"] as string;
        setQuestData();
    }

    void loginCheck() {
        // 判定是否是第二天登入
        if (DateTime.Compare(DateTime.UtcNow, _playerData.LoginTime) >= 0) {
            updateAchiev("login");
            _playerData.Login();
        }
    }

    /// <summary>
    /// Creates one AchievController per achievement under the scroll board and registers it in
    /// achievItem, which updateAchiev and ClaimAchievReward later look up by key. It also rebuilds
    /// the achievFinish count from saved progress.
    /// </summary>
    void setAchievData() {
        achievFinish = 0;
        foreach (string key in achievInfo.Keys) {
            GameObject achiev = Instantiate(_achievPrefab) as GameObject;
            var data = achievInfo[key][0] as Dictionary<string, object>;
            string unlock = data["unlock"].ToString();
            // An achievement that names a prerequisite in its first level stays hidden until that
            // prerequisite has all AchievMaxLv levels claimed; ClaimAchievReward shows it later.
            if (unlock != string.Empty && (long) _playerData.Achiev[unlock]["index"] < AchievMaxLv) {
                achiev.SetActive(false);
            }
            // Passing false keeps the prefab's local layout instead of its world position under
            // the scroll board.
            achiev.transform.SetParent(_scrollBoard.transform, false);
            AchievController ctrl = achiev.GetComponent<AchievController>();
            ctrl.Initial(key, this, _soundController);
            achievItem.Add(key, ctrl);
            var item = _playerData.Achiev[key];
            int index = (int) (long) item["index"];
            if (index < AchievMaxLv) {
                data = achievInfo[key][index] as Dictionary<string, object>;
                string type = data["reward_type"].ToString();
                // For animal rewards the item shows the animal value from "reward_value"; other
                // rewards show their reward type.
                if (type == "animal") {
                    string rewardmsg = data["reward_value"].ToString();
                    ctrl.UpdateValue((long) item["value"], index, (long) data["value"], rewardmsg);
                } else {
                    ctrl.UpdateValue((long) item["value"], index, (long) data["value"], type);
                }
                // Counts an item whose current level is already complete but not claimed, so the
                // NEW hint appears after a restart.
                if ((long) item["value"] >= (long) data["value"]) {
                    achievFinish++;
                }
            } else {
                ctrl.SetValueMax();
            }
        }
        updateSettingButton();
    }

    /// <summary>
    /// Adds progress to an achievement. While the given achievement has all levels claimed and
    /// names an "unlock" follow-up, progress is passed to that follow-up: if A is maxed and unlocks
    /// B, B gets the progress. The value is capped at the item's target. Example: value 80, target
    /// 100 and data 30 give 110, which is capped to 100, and achievFinish grows once. The early
    /// return at value &gt;= max keeps later events from counting the same level twice.
    /// </summary>
    public void updateAchiev(string type, long data=1) {
        while ((long) _playerData.Achiev[type]["index"] >= AchievMaxLv) {
            if (_playerData.Achiev[type]["unlock"].ToString() == string.Empty) {
                break;
            }            
            type = _playerData.Achiev[type]["unlock"].ToString();
        }
        if ((long) _playerData.Achiev[type]["index"] < AchievMaxLv) {
            long value = (long)_playerData.Achiev[type]["value"];
            long max = achievItem[type].GetMax();
            if (value >= max) { return; }
            long up = value + data;
            if (up >= max) {
                up = max;
                achievFinish++;
                updateSettingButton();
            }
            achievItem[type].UpdateValue(up);
            _playerData.Achiev[type]["value"] = up;
            _playerData.Save();
        }
    }

    /// <summary>
    /// Fills the shared reward panel with the reward for the achievement's current level. A count
    /// is shown only for "sungo" rewards, and animal rewards use the player's animal sprite. The
    /// local info hides the field of the same name.
    /// </summary>
    public void BuildRewardPanel(string type) {
        _rewardPanelTitle.UpdateSingle("achiev-finished", _langMgr.GetText("achiev-finished"));
        _rewardPanelText.UpdateSingle("aname_" + type, _langMgr.GetText("aname_" + type));
		
        var data = _playerData.Achiev[type];
        int index = (int) (long) data["index"];
        var info = achievInfo[type][index] as Dictionary<string, object>;
        string rtype = info["reward_type"].ToString();
        string rvalue = info["reward_value"].ToString();
        if (rtype == "animal") {
            _rewardPanelImg.sprite = _playerData.GetAnimalSprite(rvalue);
        } else {
            _rewardPanelImg.sprite = rewardSprites[rtype];
        }
        if (rtype == "sungo"){
			_rewardPanelCount.text = "x" + rvalue;
		} else 
		{
			_rewardPanelCount.text = string.Empty;
		}
        // Clearing the listeners first keeps a claim from an earlier panel from firing together
        // with this one.
        _rewardPanelBtn.onClick.RemoveAllListeners();
        _rewardPanelBtn.onClick.AddListener(() => { ClaimAchievReward(type); });
        _rewardPanel.SetActive(true);
    }

    /// <summary>
    /// Pays the current level only when its progress has reached its target. It then moves to the
    /// next level with progress 0. For the "animal" achievement it also raises the player level.
    /// After the last level it marks the item as maxed and shows the follow-up item named in
    /// "unlock". The decrement of achievFinish matches the increment made when the level completed.
    /// </summary>
    public void ClaimAchievReward(string type) {
        var data = _playerData.Achiev[type];
        int index = (int) (long) data["index"];
        var info = achievInfo[type][index] as Dictionary<string, object>;
        long progress = (long) data["value"];
        if (progress >= (long) info["value"]) {
            saveReward(info["reward_type"].ToString(), info["reward_value"].ToString());
            progress = 0;
            _playerData.Achiev[type]["index"] = (long) ++index;
            _playerData.Achiev[type]["value"] = progress;
            if (index < AchievMaxLv) {
                if (type == "animal") {
                    _playerData.Level++;
                    GA.API.Design.NewEvent("PlayerLevel:"+_playerData.Level);
                }
                GA.API.Design.NewEvent("Achiev" + type + index);

                info = achievInfo[type][index] as Dictionary<string, object>;
                achievItem[type].UpdateValue(progress, index, (long) info["value"]);
            } else {
                achievItem[type].SetValueMax();
                string unlock = _playerData.Achiev[type]["unlock"].ToString();
                if (unlock != string.Empty) {
                    achievItem[unlock].gameObject.SetActive(true);
                }
            }
            _playerData.Save();
            achievFinish--;
            updateSettingButton();
        }
        _rewardPanelBtn.onClick.RemoveAllListeners();
        GA.API.Design.NewEvent("State:Popup:AchievClaimReward");
    }

    /// <summary>
    /// Applies a reward by type string. "classboard" always adds 1 and ignores data. Fever rewards
    /// parse data as float, and the others as int, which throws on non-numeric text. An unknown
    /// type changes nothing except the save.
    /// </summary>
    void saveReward(string type, string data) {
        if (type == "shuffle") {
            _playerData.ToolShuffle += int.Parse(data);
        } else if (type == "findpair") {
            _playerData.ToolFind += int.Parse(data);
        } else if (type == "addtime") {
            _playerData.ToolAddTime += int.Parse(data);
        } else if (type == "sungo") {
            _playerData.Sungo += int.Parse(data);
            _sungoText.text = _playerData.Sungo.ToString();
        } else if (type == "animal") {
            _playerData.AddAnimal(data);
        } else if (type == "classboard") {
            _playerData.ClassicBoard += 1;
        } else if (type == "fevertime") {
            _playerData.FeverBurnTime += float.Parse(data);
        } else if (type == "feverbonus") {
            _playerData.FeverRate += float.Parse(data);
        }
        _playerData.Save();
    }
}
