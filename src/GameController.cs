/*
 * Drives the main menu and the switch into and out of board play. The selected mode is an int
 * index into the _gameType highlight images and the three background arrays, and it is saved to
 * player data on each change. StartGame snapshots and freezes the menu animators, and HomeStart
 * must follow to resume them from those snapshots and clear the board. On the menu, a coroutine
 * checks each second for a rewarded video and reveals its buttons; claiming the reward grants an
 * item and hides them. Start also fetches the store version and shows an update panel if it is
 * newer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using MiniJSON;

public class GameController : MonoBehaviour {

	private const string appId = "com.brirenix.lazylinkr";

	public Animator _popupAnimator;
	public AnimeController _animeController;
	public BoardController _boardController;
	public PlayerData _playerData;
	public RewardController _rewardController;
	public SoundController _soundController;
    public Text _sungoText;
    public Text _versionText;
    public GameObject _gameUI;
    public GameObject _ruleUI;
    public ScrollSnap _ruleScrollSnap;
    public GameObject _ruleCloseBtn;
	public GameObject _newVersionUI;
	public GameObject _quitUI;
	public GameObject _toPadBoard;
	public GameObject _settingUI;
	public GameObject _flower;
	public GameObject _play;
	public GameObject _videoBtn;
	public GameObject _giftBtn;
	public VideoPanelUICtrl _videoUICtrl;
	public Image[] _gameType;
	public GameObject _menuPanel;
	public GameObject _blackmask;
	public GameObject[] _background;
	public GameObject[] _uibackground;
	public GameObject[] _skybackground;
	/// <summary>
	/// Index-aligned with _pauseStateInfo: StartGame records one layer-0 state per animator, in
	/// list order.
	/// </summary>
	public List<Animator> _pauseAnimator = new List<Animator>();
	public List<AnimatorStateInfo> _pauseStateInfo = new List<AnimatorStateInfo>();

	private bool playing;
	private bool showQuit;
	/// <summary>
	/// Handle to the running CheckVideo loop, kept so that StartGame and ExitGame can stop it
	/// before another starts.
	/// </summary>
	private IEnumerator checkVideo;
	/// <summary>
	/// Used as an int index; the pressed handlers assume Time is index 0 and Classic is index 1.
	/// </summary>
	private GameType gameType;
	private int[] toolPrice;
	public int[] TOOL_PRICE {
		get { return toolPrice; }
	}

	/// <summary>
	/// Hours after a claim before VideoTime, which is stored as UTC.
	/// </summary>
	public int nextRewardHour = 18;

	void Awake()
	{
		Application.targetFrameRate = 60;
		// The background arrays are looped by _gameType's length, so each must have at least that
		// many entries or this throws.
		for (int i=0; i<_gameType.Length;i++) {
			_gameType[i].color = new Color(1f, 1f, 1f, 0f);
			_background[i].SetActive(false);
			_uibackground[i].SetActive(false);
			_skybackground[i].SetActive(false);
		}
		_gameUI.SetActive(false);
		playing = false;
		showQuit = false;
		toolPrice = new int[]{2, 10, 5};
		Resources.Load("UI/background");
	}

	void Start () {
		_sungoText.text = _playerData.Sungo.ToString();
		_versionText.text = CurrentBundleVersion.version;
		// A saved Type outside the array range throws on the next line.
		gameType = (GameType)_playerData.Type;
		_gameType[(int)gameType].color = new Color(1f, 1f, 1f, 1f);
		_uibackground[(int)gameType].SetActive(true);
		_skybackground[(int)gameType].SetActive(true);
		SetAnimalSize();
		if (_playerData.NewPlayer) {
			_ruleUI.SetActive(true);
		}
		_newVersionUI.SetActive(false);
		_videoBtn.SetActive(false);
		_giftBtn.SetActive(false);
		StartCoroutine(checkVideo = CheckVideo());
		CheckAppVersion();
	}

	void Update()
	{
		// Escape is also the Android back button: during play the board handles it, and otherwise
		// the quit panel toggles.
		if (Input.GetKeyDown(KeyCode.Escape)) {
			if (playing) {
				_boardController.EscPlay();
			} else {
				showQuit = !showQuit;
				_quitUI.SetActive(showQuit);
			}
		}
	}

	/// <summary>
	/// true quits. false acts as cancel: during play it goes to the board's Escape handling, and
	/// otherwise it always closes the quit panel.
	/// </summary>
	public void QuitGame(bool val)
	{
		if (val) {
			Application.Quit();
		}
		else {
			if (playing) {
				_boardController.EscPlay();
			} else {
				showQuit = false;
				_quitUI.SetActive(showQuit);
			}
		}
	}

	public void StartGame()
	{
		_playerData.NewPlayer = false;
		_background[(int)gameType].SetActive(true);
		_gameUI.SetActive(true);
		_blackmask.SetActive(false);
		_boardController.StartGame();
		_animeController.StartGame();
		playing = true;
		_pauseStateInfo.Clear();
		// Each menu animator is frozen and its position recorded, so HomeStart can resume it at
		// the same point.
		foreach(Animator anim in _pauseAnimator) {
			anim.enabled = false;
			_pauseStateInfo.Add(anim.GetCurrentAnimatorStateInfo(0));
		}
		// There is no video polling during play; ExitGame restarts it.
		StopCoroutine(checkVideo);
		GA.API.Design.NewEvent("State:Main:Play");
	}

	public void ExitGame()
	{
		playing = false;
		EnableMain(true);
		_animeController.LeaveGame();
		StopCoroutine(checkVideo);
		// Stopped first, so that two polling loops never run at once.
		StartCoroutine(checkVideo = CheckVideo());
	}

	public void EnableMain(bool val)
	{
		_menuPanel.SetActive(val);
	}

	public void HomeStart()
	{
		_blackmask.SetActive(true);
		// Bounded by both lists, so if HomeStart runs without a prior StartGame snapshot, nothing
		// is replayed.
		for (int i=0; i<_pauseAnimator.Count && i<_pauseStateInfo.Count; i++) {
			Animator anim = _pauseAnimator[i];
			AnimatorStateInfo stateInfo = _pauseStateInfo[i];
			// Jumps back to the recorded state and time; the small manual Update applies that pose
			// before the animator is re-enabled.
			anim.Play(stateInfo.nameHash, 0, stateInfo.normalizedTime);
			anim.Update(0.025f);
			anim.enabled = true;
		}
		// Cleared so that a later HomeStart cannot replay stale states.
		_pauseStateInfo.Clear();
		_background[(int)gameType].SetActive(false);
		_gameUI.SetActive(false);
		_boardController.ClearBoard();
	}


	/// <summary>
	/// When pressed, the idle animation stops and the object grows from oldSize to newSize, for
	/// example the play button from 1 to 1.1; when released, the animation resumes and the size is
	/// restored.
	/// </summary>
	private void animeButtonPressed(bool val, GameObject gameObj, float oldSize, float newSize)
	{
		if (val) {
			gameObj.GetComponent<Animator>().speed = 0f;
			gameObj.transform.localScale = new Vector3(newSize, newSize, 1f);
		}
		else {
			gameObj.GetComponent<Animator>().speed = 1f;
			gameObj.transform.localScale = new Vector3(oldSize, oldSize, 1f);
		}
	}

	public void PlayButtonPressed(bool val)
	{
		animeButtonPressed(val, _play, 1f, 1.1f);
	}

	public void PopupButtonPressed(bool val)
	{
		animeButtonPressed(val, _flower, 0.5f, 0.6f);
	}


	public void StartPopup()
	{
		_popupAnimator.SetTrigger("goPopup");
		GA.API.Design.NewEvent("State:Main:PopupOpen");
	}

	public void ExitPopup()
	{
		_popupAnimator.SetTrigger("exitPopup");
		GA.API.Design.NewEvent("State:Main:PopupClose");
	}


    public void EnableQuestPopup(bool enabled)
    {
        if (enabled) {
            _soundController.PlayUISFX("Screen_tab_button");
			GADesignEvent("Popup:QuestOpen");
 		}
    }

    public void EnableAchievPopup(bool enabled)
    {
        if (enabled) {
            _soundController.PlayUISFX("Screen_tab_button");
			GADesignEvent("Popup:AchievOpen");
 		}
    }

    public void EnableGalleryPopup(bool enabled)
    {
        if (enabled) {
            _soundController.PlayUISFX("Screen_tab_button");
			GADesignEvent("Popup:GalleryOpen");
 		}
    }

	public void EnableSettingPopup(bool enabled)
	{
		if (enabled) {
			_soundController.PlayUISFX("Screen_tab_button");
			GADesignEvent("Popup:SettingOpen");
 		}
	}

	/// <summary>
	/// With user true, the phone/pad board choice is flipped and saved first; in both cases the
	/// pad-board object follows the saved flag.
	/// </summary>
	public void SetAnimalSize(bool user=false)
	{
		if (user) {
			_playerData.PhoneBoard = !_playerData.PhoneBoard;
			_playerData.Save();
			string p = _playerData.PhoneBoard ? "Phone" : "Pad";
			GA.API.Design.NewEvent("State:Popup:AnimalSize" + p);
		}
		_toPadBoard.SetActive(_playerData.PhoneBoard);
	}

	public void CheckAd()
	{
		_animeController._gameAnimator.enabled = false;
		_boardController.CheckAd();
	}

	public void SelectTimePressed(bool val)
	{
		int gameTypeIndex = 0;
		// Only an unselected tab gets grey press feedback; releasing hides its highlight again.
		if (gameType != GameType.Time) {
			if (val) {
				_gameType[gameTypeIndex].color = new Color(0.5f, 0.5f, 0.5f, 1f);
			}
			else {
				_gameType[gameTypeIndex].color = new Color(1f, 1f, 1f, 0f);
			}
		}
	}

	public void SelectTime()
	{
		gameType = GameType.Time;
		setGameType();
		GA.API.Design.NewEvent("State:Main:SelectTime");
	}

	public void SelectClassicPressed(bool val)
	{
		int gameTypeIndex = 1;
		if (gameType != GameType.Classic) {
			if (val) {
				_gameType[gameTypeIndex].color = new Color(0.5f, 0.5f, 0.5f, 1f);
			}
			else {
				_gameType[gameTypeIndex].color = new Color(1f, 1f, 1f, 0f);
			}
		}
	}

	public void SelectClassic()
	{
		gameType = GameType.Classic;
		setGameType();
		GA.API.Design.NewEvent("State:Main:SelectClassic");
	}


	/// <summary>
	/// Highlights the chosen tab, shows only its backgrounds and saves the mode; SelectTime and
	/// SelectClassic call it after setting gameType.
	/// </summary>
	private void setGameType()
	{
		for (int i=0; i<_gameType.Length;i++) {
			if ((int)gameType == i) {
				_gameType[i].color = new Color(1f, 1f, 1f, 1f);
			}
			else {
				_gameType[i].color = new Color(1f, 1f, 1f, 0f);
			}
			_uibackground[i].SetActive((int)gameType == i);
			_skybackground[i].SetActive((int)gameType == i);
		}
		_playerData.Type = (int)gameType;
		_playerData.Save();
	}

	public void GetVideoReward()
	{
		// Rewards rotate through the video panel's list using a saved index.
		VideoReward reward = _videoUICtrl.videoReward[_playerData.VideoRewardIndex];

		// An unknown reward string grants nothing, but the index and timer still advance.
		switch (reward.reward) {
		case "shuffle":
			_playerData.ToolShuffle++;
			break;
		case "showpair":
			_playerData.ToolFind++;
			break;
		case "addtime":
			_playerData.ToolAddTime++;
			break;
		case "sungo":
			_playerData.Sungo++;
			_sungoText.text = _playerData.Sungo.ToString();
			break;
		}
		
		// Wraps around: with 4 rewards, index 3 becomes (3+1)%4 = 0. An empty list would throw
		// here.
		_playerData.VideoRewardIndex = (_playerData.VideoRewardIndex+1) % _videoUICtrl.videoReward.Count;
		_playerData.VideoTime = DateTime.UtcNow.AddHours(nextRewardHour);
		_playerData.Save();
		
		_rewardController.updateQuest("watchmovie", null);
		_rewardController.updateAchiev("moviecount", 1);
		
		// CheckVideo stopped once the button showed, so both buttons stay hidden until ExitGame
		// restarts polling.
		_videoBtn.SetActive(false);
		_giftBtn.SetActive(false);
		GA.API.Design.NewEvent("State:Main:VideoClaimReward");
	}

	private void CheckAppVersion()
	{
		WWW www = new WWW("https://androidquery.appspot.com/api/market?app=" + appId);
		StartCoroutine(WaitForRequest(www));
	}

	private IEnumerator WaitForRequest(WWW www)
	{
		yield return www;
		
		if (www.error == null)
		{
			// The default 0.0.0 never compares as newer, so a reply without a version shows
			// nothing.
			string version = "0.0.0";
			Dictionary<string, object> jsondata = Json.Deserialize(www.text) as Dictionary<string, object>;
			object vobj = null;
			if (jsondata != null && jsondata.TryGetValue("version", out vobj)) {
				if (vobj!=null)
					version = vobj.ToString();
			}
			if (VersionCompareTo(version, CurrentBundleVersion.version)>0) {
				_newVersionUI.SetActive(true);
			}
		}
		else {
			// Request failures are only logged, and no panel is shown.
			Debug.Log("WWW Error: "+ www.error);
		}    
	}

	/// <summary>
	/// Compares up to three dot-separated numeric parts and returns 1, -1 or 0; the parenthesized
	/// build number is stripped from version2 only. Missing or non-numeric parts count as 0.
	/// Example: 1.2.0 against 1.1.2(39) becomes 1.1.2; the first parts are equal, then 2 &gt; 1, so
	/// the result is 1.
	/// </summary>
	private int VersionCompareTo(string version1, string version2)
	{
		int idx = version2.IndexOf("(");
		if (idx>0)
			version2 = version2.Substring(0, idx);
		int tokenLength = 3;
		string[] v1 = version1.Split(new char[]{'.'}, tokenLength);
		string[] v2 = version2.Split(new char[]{'.'}, tokenLength);
		for (int i=0; i<tokenLength; i++) {
			int v1i = i < v1.Length ? Common.IntParse(v1[i], 0) : 0;
			int v2i = i < v2.Length ? Common.IntParse(v2[i], 0) : 0;
			if (v1i > v2i)return 1;
			if (v1i < v2i)return -1;
		}
		return 0;
	}

	public void GoAppLink()
	{
		Application.OpenURL("market://details?id=" + CurrentBundleVersion.bundleIdentifier);
	}

	public void OpenURL(string url)
	{
		Application.OpenURL(url);
	}

	private IEnumerator CheckVideo()
	{
		// Ends as soon as the button is already visible or a video turns up; otherwise it checks
		// again every second.
		while ( ! _videoBtn.activeSelf) {
			if (_videoUICtrl.HasVideo()) {
				_videoBtn.SetActive(true);
				_giftBtn.SetActive(true);
				break;
			}
			yield return new WaitForSeconds(1f);
		}
	}

    public void OnRuleBeginDrag()
    {
        // The close button is hidden while a rule page is dragged and shown again when a page
        // change lands.
        _ruleCloseBtn.SetActive(false);
    }

    public void OnChangeRulePage(int toindex)
    {
        _ruleCloseBtn.SetActive(true);
		GA.API.Design.NewEvent("State:Main:RulePage"+toindex.ToString());
    }

	public void GADesignEvent(string eventKey)
	{
		GA.API.Design.NewEvent("State:"+eventKey);
	}


}
