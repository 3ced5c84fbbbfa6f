/*
 * Runs one tile-matching board. Awake loads the pad and phone layouts from JSON, and
 * createGame/createBoard build a board of animal tiles under _center. Update counts down time and
 * handles clicks, and two tiles with the same sprite name match when pathCheck finds a route with
 * up to two turns. The shared state is animalInfo (the status of each cell), animalMap (sprite
 * name to remaining locations), lineArray (the last route found) and pairArray (filled by
 * pairCheck). StartGame or RestartPlay builds hidden tiles, CheckAd/StartGo reveals them, and
 * StartPlay switches gameState to Play, which gates Update and UseTool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;
using MiniJSON;

public class BoardController : MonoBehaviour {
	#region Variables
	// External data
	public AdMgr _adMgr;
	public AnimeController _animeController;
	public GameController _gameController;
	public RewardController _rewardController;
	public GameObject _addTime;
	public GameObject _animalPrefab;
	public GameObject _energyPrefab;
	public GameObject _shuffleAnimation;
	public PlayerData _playerData;
	public Score _score;
	public SoundController _soundController;
	public StoreCtrl _store;
	public Transform _center;
	public LineDrawer lineDrawer;
	public Image _timeImage;
	public Text _timeText;
	public Text _comboText;
	public GameObject _combo;
	public GameObject[] _toolPlus;
	public Text[] _toolCount;
	public GameObject[] _popup;
	public Text _popupDesc;
	public Text _popupText;
	public GameObject _go;
	public GameObject _rewardPanel;

	/// <summary>
	/// Number of difficulty tiers, so getDifficulty clamps to 0..3. Time mode also passes it to
	/// createBoard as pairNumber, giving four tiles per animal.
	/// </summary>
	const int BOARDTYPE = 4;
	/// <summary>
	/// Boards per tier. Tier d picks nowBoard from d*10+1 to (d+1)*10, so tier 2 gives 21..30.
	/// </summary>
	const int BOARDRANGE = 10;
	/// <summary>
	/// Seconds without a match or tool use before Update plays the hint.
	/// </summary>
	const float SHOWHINT = 10f;
	const float DELAYSHOWBANNER = 5.0f;

	/// <summary>
	/// Defaults only; setBoardSize overwrites them from PhoneBoard before each board is built.
	/// </summary>
	int BoardRow = 10;
	int BoardCol = 9;
	const int PADROW = 10;
	const int PADCOL = 9;

	const int PHONEROW = 8;
	const int PHONECOL = 8;

	/// <summary>
	/// Tile spacing in world units is 0.64 times Scale, so phone boards (Scale 1.2) use 0.768.
	/// </summary>
	float Scale = 1f;
	float Height = 0.64f;
	float Width  = 0.64f;

	/// <summary>
	/// Starting seconds of a Time-mode game, and the full length of the bar that AddTime draws.
	/// </summary>
	const float TIME = 100f;
	/// <summary>
	/// Below this many seconds the looping timer sound runs. The add-time tool also adds this many
	/// seconds.
	/// </summary>
	const float COUNTDOWN = 10f;
	const float COUNTDOWNFADE = 1.5f;
	/// <summary>
	/// After a match, the next match within this many seconds raises combo.
	/// </summary>
	const float COMBOTIME = 3.5f;
	/// <summary>
	/// Flight time of the energy effect; CalcScore waits the same span so the score lands when the
	/// effect arrives.
	/// </summary>
	const float ENERGYTIME = 1f;
	// Classic
	int[] TOOL_PRICE;
	/// <summary>
	/// Tiles per animal for each classic stage; stages past the end reuse the last entry.
	/// </summary>
	int[] CLASSIC_PAIR = new int[]{ 6, 4};
	/// <summary>
	/// Seconds for each classic stage; stage index 2 and later get 150.
	/// </summary>
	float[] CLASSIC_TIME = new float[]{ 200f, 200f, 150f};
	// difficulty adj.
	float[] BOARD_AVERAGE = new float[]{ 24.14f, 39.35f, 49.39f, 59.44f};
	float[] BOARD_UPPER = new float[]{ 4f, 6f, 7f, 8f};
	float[] BOARD_LOWER = new float[]{ 6f, 9f, 10.5f, 12f};

	// Game config data
	bool toolEnable;
	/// <summary>
	/// World position of the centre of cell (0,0); setBoardSize computes it and tile placement and
	/// drawLine both use it.
	/// </summary>
	float left;
	float bottom;
	GameState gameState;
	Sprite[] sprites;
	// Board type: 0 ~ ?
	Board[] phoneBoard;
	Board[] padBoard;
	/// <summary>
	/// Only a scratch map while Awake loads layouts.
	/// </summary>
	Dictionary<string, Board> boardMap;

	// Game run-time data
	bool feverMode;
	int combo;
	int nowBoard;
	int stageCount;
	/// <summary>
	/// Tool chosen when the purchase popup opened; UseStone casts it to an index into TOOL_PRICE.
	/// </summary>
	ToolType stoneType;
	float timeLeft;
	float hintTime;
	float comboTime;
	/// <summary>
	/// Indexed [column,row] with row 0 at the bottom, matching the tile world positions.
	/// </summary>
	AnimalInfo[,] animalInfo;
	GameObject nowObj;
	/// <summary>
	/// The two tiles flipped by ShowPair; a non-null showObj[0] is the flag that a hint is showing.
	/// </summary>
	GameObject[] showObj;
	/// <summary>
	/// Corners of the route from the last pathCheck call, in grid coordinates. Every pathCheck
	/// clears it, so drawLine must read it before another check runs.
	/// </summary>
	List<Location> lineArray;
	List<Pair> pairArray;
	/// <summary>
	/// Sprite name to the locations still holding that sprite. Emptied lists are removed, so a
	/// Count of zero means the board is cleared.
	/// </summary>
	Dictionary<string, List<Location>> animalMap;
	int screenSleepTime;
	IEnumerator timerCoroutine;

	// For GA Analytics
	int leftAnimal;
	float boardTime;
	float gameTime;
	float pairTime;
	#endregion

	#region Main
	/// <summary>
	/// Hides every popup and parses both layout sets once, before Start reads anything from other
	/// controllers.
	/// </summary>
	void Awake () {
		// Popup init
		for (int i = 0; i < _popup.Length; i++) {
			_popup[i].SetActive(false);
		}
		gameState = GameState.Idle;
		toolEnable = false;

		// Load all boards
		boardMap = new Dictionary<string, Board>();
		// The JSON maps a board key to a list of rows, each a list of cell characters: '1' is a
		// tile, '0' is empty and anything else becomes Fixed in createBoard.
		TextAsset boardText = Resources.Load("Data/pad") as TextAsset;
		var boardDict = Json.Deserialize(boardText.ToString()) as Dictionary<string, System.Object>;
		foreach (string key in boardDict.Keys) {
			int tileCount = 0;
			boardMap.Add(key, new Board(PADCOL, PADROW));
			var rowList = boardDict[key] as List<System.Object>;
			for (int i = 0; i < (PADROW); i++) {
				var colList = rowList[i] as List<System.Object>;
				for (int j = 0; j < (PADCOL); j++) {
					boardMap[key]._layout[j,i] = System.Convert.ToChar(colList[j]);
					if (boardMap[key]._layout[j,i] == '1') {
						tileCount++;
					}
				}
			}
			// The '1' count sizes the sprite array in createBoard and sets leftAnimal.
			boardMap[key]._count = tileCount;
		}
		padBoard = new Board[boardMap.Count];
		boardMap.Values.CopyTo(padBoard, 0);
		// The map is cleared so the phone layouts can reuse it without mixing with pad boards.
		boardMap.Clear();
		boardText = Resources.Load("Data/phone") as TextAsset;
		boardDict = Json.Deserialize(boardText.ToString()) as Dictionary<string, System.Object>;
		foreach (string key in boardDict.Keys) {
			int tileCount = 0;
			boardMap.Add(key, new Board(PHONECOL, PHONEROW));
			var rowList = boardDict[key] as List<System.Object>;
			for (int i = 0; i < (PHONEROW); i++) {
				var colList = rowList[i] as List<System.Object>;
				for (int j = 0; j < (PHONECOL); j++) {
					boardMap[key]._layout[j,i] = System.Convert.ToChar(colList[j]);
					if (boardMap[key]._layout[j,i] == '1') {
						tileCount++;
					}
				}
			}
			boardMap[key]._count = tileCount;
		}
		phoneBoard = new Board[boardMap.Count];
		boardMap.Values.CopyTo(phoneBoard, 0);
	}

	/// <summary>
	/// Reads prices and sprites here, after every Awake has run, so the other controllers' data is
	/// ready.
	/// </summary>
	void Start () {
		TOOL_PRICE = _gameController.TOOL_PRICE;
		sprites = _playerData.GetAnimalSprites().ToArray();
	}

	/// <summary>
	/// Does nothing outside Play, so pauses, shuffles and the start animation freeze time and
	/// input.
	/// </summary>
	void Update () {
		if (gameState != GameState.Play) {
			return;
		}

		// Time
		timeLeft -= Time.deltaTime;
		boardTime += Time.deltaTime;
		gameTime += Time.deltaTime;
		hintTime += Time.deltaTime;
		pairTime += Time.deltaTime;
		// Time-up ends the game, clamps the clock at zero and reports the quest under the classic
		// or time key depending on game type.
		if (timeLeft <= 0f) {
			timeLeft = 0f;
			gameState = GameState.End;
			toolEnable = false;
			lineDrawer.corners = null;
			_soundController.PauseMusic(true);
			StartCoroutine(_soundController.PlayFadingSFX("Times_up", 0.15f, 0f, 1f));
			_soundController.PlayUISFX("Swish");
			_score.GameEnd();
			if (_playerData.Type == (int) GameType.Classic) {
				_rewardController.updateQuest("playclassic", stageCount.ToString());
			} else {
				_rewardController.updateQuest("playtime", stageCount.ToString());
			}
			StartCoroutine(ResumeMusic());
			_animeController.ShowFinal(FinalType.TimeUp);
			string key = (_playerData.Type == (int) GameType.Classic) ? "Game:Classic:" : "Game:Time:";
			key += (_playerData.PhoneBoard) ? "Phone" : "Pad";
			GA.API.Design.NewEvent(key + "TotalTime", gameTime);
		}
		else if (timeLeft < COUNTDOWN && timeLeft + Time.deltaTime >= COUNTDOWN) {
			timerCoroutine = _soundController.PlayFadingSFX("Timer", COUNTDOWNFADE, timeLeft - Time.deltaTime, 1f);
			StartCoroutine(timerCoroutine);
		}
		_timeText.text = Mathf.RoundToInt(timeLeft).ToString();
		// The bar's full length is TIME, or in Classic the current stage's time, clamped to the
		// last entry.
		float maxTime = TIME;
		if (_playerData.Type == (int) GameType.Classic) {
			int timeLength = CLASSIC_TIME.Length;
			if (stageCount >= timeLength) {
				maxTime = CLASSIC_TIME[timeLength-1];
			} else {
				maxTime = CLASSIC_TIME[stageCount];
			}
		}
		// timeLeft / maxTime * maxTime is timeLeft again, so the fill is whole seconds over
		// maxTime: 74.6 of 100 gives 75/100 = 0.75.
		_timeImage.fillAmount = Mathf.Round(timeLeft / maxTime * maxTime) / maxTime;

		// Show hint to user
		if (hintTime >= SHOWHINT && gameState == GameState.Play) {
			_animeController.ShowHint();
			_soundController.PlaySFX("Power_cues", 0.6f, 1f);
			StartCoroutine(_soundController.PlayDelaySFX("Power_cues", 0.5f, 0.5f, 1f));
			StartCoroutine(_soundController.PlayDelaySFX("Power_cues", 1f, 0.5f, 1f));
			hintTime = 0f;
		}
		// The combo window does not run down during fever mode.
		if (!feverMode && comboTime > 0f) {
			comboTime -= Time.deltaTime;
			if (comboTime <= 0f) {
				combo = 0;
				comboTime = 0f;
				_combo.SetActive(false);
			}
		}

		// Mouse event handling
		if (Input.GetMouseButtonDown(0)) {
			RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
			if (hit.collider != null) {
				// With true, an active hint is hidden only when a tile is already selected.
				HidePair(true);
				GameObject selObj = hit.collider.gameObject.transform.parent.gameObject;
				if (nowObj == null) {
					nowObj = selObj;
					nowObj.GetComponent<AnimalController>().Select(true);
					_soundController.PlaySelect();
				} else if (nowObj == selObj) {
					nowObj.GetComponent<AnimalController>().Select(false);
					nowObj = null;
					_soundController.PlaySelect();
				} else {
					AnimalController a = nowObj.GetComponent<AnimalController>();
					AnimalController b = selObj.GetComponent<AnimalController>();
					// Names are set from sprite names in createBoard and Shuffle, so equal names
					// mean the same animal.
					if (nowObj.name == selObj.name) {
						// On success pathCheck leaves the route in lineArray, which ClearPair
						// draws.
						if (pathCheck(a.Column, a.Row, b.Column, b.Row)) {
							// Cells become empty before ClearPair's waits, so any pairCheck run
							// meanwhile already treats them as free.
							animalInfo[a.Column, a.Row]._status = Status.Empty;
							animalInfo[b.Column, b.Row]._status = Status.Empty;
							animalMap[selObj.name].Remove(new Location(a.Column, a.Row));
							animalMap[selObj.name].Remove(new Location(b.Column, b.Row));
							if (animalMap[selObj.name].Count == 0) {
								animalMap.Remove(selObj.name);
							}
							_rewardController.updateAchiev("animal", 1);
							b.Select(true);
							_soundController.PlayMatch(feverMode);
							StartCoroutine(ClearPair(nowObj, selObj));
							nowObj = null;

							// Analytics
							string key = "MatchPair:";
							key += (_playerData.Type == (int) GameType.Classic) ? "Classic:" : "Time:";
							key += (_playerData.PhoneBoard) ? "Phone" : "Pad";
							// leftAnimal is still the count before this pair here; it drops by 2
							// afterwards.
							GA.API.Design.NewEvent(key + leftAnimal.ToString(), pairTime);
							leftAnimal -= 2;
							pairTime = 0f;
							hintTime = 0f;
						} else {
							_soundController.PlaySFX("Wrong_pair", 1f, 1f);
							nowObj = selObj;
							a.Select(false);
							b.Select(true);
						}
					} else {
						_soundController.PlaySelect();
						nowObj = selObj;
						a.Select(false);
						b.Select(true);
					}
				}
			}
		}
	}

	/// <summary>
	/// Only a system pause during play opens the pause popup.
	/// </summary>
	void OnApplicationPause(bool pauseStatus) {
		if (gameState == GameState.Play && pauseStatus) {
			PausePlay();

			// Analytics
			GA.API.Design.NewEvent("State:Game:SysPause");
		}
	}
	#endregion

	#region Play
	/// <summary>
	/// Builds the first board with initial true, so tiles stay inactive until StartGo shows them.
	/// The previous sleep timeout is kept for ExitPlay.
	/// </summary>
	public void StartGame() {
		screenSleepTime = Screen.sleepTimeout;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		setPopup(false);
		stageCount = 0;
		gameTime = 0f;
		createGame(true);
		resetUI();
	}

	/// <summary>
	/// StartGo runs either when the interstitial closes or at once when ShowInterstitialAd returns
	/// false. StartPlay removes the listener so later ads do not call it again.
	/// </summary>
	public void CheckAd() {
		_gameController.EnableMain(false);
		_adMgr.Initialize();
		_adMgr.onInterstitialClosed.AddListener(StartGo);
		if (!_adMgr.ShowInterstitialAd(_playerData.Type)) {
			StartGo();
		}
	}

	/// <summary>
	/// Reactivates the tiles createBoard left inactive, each starting its show after a random 0 to
	/// 0.3 s.
	/// </summary>
	public void StartGo() {
		foreach (Transform child in _center) {
			if (child.gameObject == null) {
				continue;
			}
			child.gameObject.SetActive(true);
			StartCoroutine(child.gameObject.GetComponent<AnimalController>().StartShow(Random.Range(0f, 0.3f)));
		}
		_go.SetActive(true);
		_soundController.PlaySFX("GO", 0.3f, 1f);
		StartCoroutine(StartPlay());
	}

	/// <summary>
	/// Play starts only after about 1.15 s, so Update ignores time and clicks during the GO
	/// animation.
	/// </summary>
	public IEnumerator StartPlay() {
		_adMgr.onInterstitialClosed.RemoveListener(StartGo);
		Invoke("ShowBanner", DELAYSHOWBANNER);
		resetUI();
		yield return new WaitForSeconds(1f);
		foreach (Transform child in _center) {
			StartCoroutine(child.gameObject.GetComponent<AnimalController>().HideCover(Random.Range(0f, 0.1f)));
		}
		_go.SetActive(false);
		yield return new WaitForSeconds(0.15f);
		_score.GameStart();
		gameState = GameState.Play;
		toolEnable = true;
	}

	/// <summary>
	/// A user call toggles between Play and Pause. A system call always pauses.
	/// </summary>
	public void PausePlay(bool user = false) {
		if (user) {
			if (gameState == GameState.Play) {
				setPopup(true, Popup.Pause);
				gameState = GameState.Pause;
				CheckTimerSound();
				_score.PausePlay();
			} else if (gameState == GameState.Pause) {
				ResumePlay();
			}
		} else {
			setPopup(true, Popup.Pause);
			gameState = GameState.Pause;
			CheckTimerSound();
			_score.PausePlay();
		}
	}

	/// <summary>
	/// CheckTimerSound stopped the timer loop on pause, so it is restarted here if the clock is
	/// still below COUNTDOWN.
	/// </summary>
	public void ResumePlay() {
		setPopup(false);
		gameState = GameState.Play;
		_score.ResumePlay();
		toolEnable = true;
		if (timeLeft < COUNTDOWN) {
			timerCoroutine = _soundController.PlayFadingSFX("Timer", COUNTDOWNFADE, timeLeft - Time.deltaTime, 1f);
			StartCoroutine(timerCoroutine);
		}
	}

	/// <summary>
	/// Rebuilds from stage 0 with hidden tiles and goes through the ad step again before play
	/// resumes.
	/// </summary>
	public void RestartPlay() {
		_animeController.HideFinal();
		setPopup(false);
		stageCount = 0;
		gameTime = 0f;
		createGame(true);
		CheckAd();
	}

	/// <summary>
	/// Restores the sleep timeout saved by StartGame and stops the delayed banner.
	/// </summary>
	public void ExitPlay() {
		Screen.sleepTimeout = screenSleepTime;
		setPopup(false);
		gameState = GameState.Idle;
		_score.GameExit();
		CancelInvoke("ShowBanner");
		_adMgr.HideBanner();
		foreach (Transform child in _center) {
			child.gameObject.GetComponent<AnimalController>().DisableAnimator();
		}
		_animeController.HideFinal();
		CheckTimerSound();
		_gameController.ExitGame();
	}

	public void EscPlay() {
		if (gameState == GameState.Play) {
			PausePlay();
		} else if (gameState == GameState.Pause) {
			ResumePlay();
		}
	}

	/// <summary>
	/// Stops the loop only below COUNTDOWN, the only range in which Update, ResumePlay or CalcScore
	/// start it.
	/// </summary>
	private void CheckTimerSound() {
		if (timeLeft < COUNTDOWN) {
			_soundController.StopFadingSFX("Timer");
			if (timerCoroutine != null) {
				StopCoroutine(timerCoroutine);
			}
		}
	}

	private void ShowBanner() {
		_adMgr.ShowBanner();
	}

	/// <summary>
	/// Spawns an effect at the tile and tweens it to a fixed point over ENERGYTIME. On arrival it
	/// triggers Absorb and destroys itself 0.5 s later.
	/// </summary>
	void CreateEnergy(GameObject o) {
		GameObject energy = Instantiate(_energyPrefab, o.transform.localPosition, Quaternion.identity) as GameObject;
		Transform p = energy.transform;
		Animator a = energy.GetComponent<Animator>();

		DOTween.To(() => {
			return p.localPosition;
			}, x => {
				p.localPosition = x;
			}, new Vector3(1.2f, 4.2f, 0), ENERGYTIME).SetEase(Ease.InBack, 0.1f)
			.OnComplete(() => {
				a.SetTrigger("Absorb");
				_soundController.PlaySFX("Score_Stars", 0.3f, 1f);
				Destroy(energy, 0.5f);
			});
	}

	/// <summary>
	/// Finishes a match already removed from animalInfo and animalMap: it draws the route, plays
	/// effects, scores, destroys both tiles, updates combo, and then moves to the next board or
	/// reshuffles.
	/// </summary>
	IEnumerator ClearPair(GameObject a, GameObject b) {
		_rewardController.updateQuest("match", a.name);
		// Must run before any other pathCheck, which would replace lineArray.
		drawLine();
		// Tools stay blocked while the two tiles are still being destroyed.
		toolEnable = false;
		yield return new WaitForSeconds(0.04f);
		a.GetComponent<AnimalController>().PlayParticle();
		b.GetComponent<AnimalController>().PlayParticle();
		// Outside fever, the score waits for the energy effect via CalcScore; in fever it is
		// scored at once.
		if (!feverMode) {
			CreateEnergy(a);
			CreateEnergy(b);
			StartCoroutine(CalcScore());
		} else {
			_score.MakePair(combo);
		}
		yield return new WaitForSeconds(0.15f);
		Destroy(a);
		Destroy(b);
		lineDrawer.corners = null;
		yield return new WaitForSeconds(0.01f);
		toolEnable = true;
		// combo rises only if the previous match's window is still open, so the first match of a
		// streak leaves it at 0 and just opens the window.
		if (comboTime > 0) {
			combo++;
			_combo.SetActive(false);
			_comboText.text = combo.ToString();
			_combo.SetActive(true);
		}
		comboTime = COMBOTIME;
		if (animalMap.Count == 0) {
			// Analytics
			string key = (_playerData.Type == (int) GameType.Classic) ? "BoardTime:Classic:" : "BoardTime:Time:";
			key += (_playerData.PhoneBoard) ? "Phone" : "Pad";
			key += (_playerData.Type == (int) GameType.Classic) ? stageCount.ToString() : nowBoard.ToString();
			GA.API.Design.NewEvent(key, boardTime);
			_rewardController.updateAchiev("stagecount", 1);
			// New board
			stageCount++;
			// stageCount is already incremented here, so with ClassicBoard 3 the game ends once
			// the third board is cleared.
			if (_playerData.Type == (int) GameType.Classic && stageCount == _playerData.ClassicBoard) {
				// Pause game
				gameState = GameState.End;
				toolEnable = false;
				_score.AddStage(timeLeft, true);
				_soundController.PauseMusic(true);
				StartCoroutine(_soundController.PlayFadingSFX("Clearboard", 2.2f, 0f, 3f));
				StartCoroutine(ResumeMusic());
				_animeController.ShowFinal(FinalType.GameClear);
				CheckTimerSound();
				_score.GameEnd();
				// Update daily
				if (_playerData.Type == (int) GameType.Classic) {
					_rewardController.updateQuest("playclassic", stageCount.ToString());
				}
			} else {
				// Next game
				_score.AddStage(timeLeft, false);
				CheckTimerSound();
				_soundController.PlaySFX("Time_refresh", 1f, 1f);
				createGame(false);
			}
		} else if (pairCheck() == 0) {
			StartCoroutine(ShuffleAnimation());
		}
	}

	/// <summary>
	/// MakePair returns bonus seconds; any positive bonus adds time and starts fever mode.
	/// </summary>
	IEnumerator CalcScore() {
		yield return new WaitForSeconds(ENERGYTIME);
		float bonusTime = _score.MakePair(combo);
		if (bonusTime > 0f) {
			// The timer loop restarts only if the clock stays below COUNTDOWN after the bonus. For
			// example, 4 s plus a 10 s bonus gives 14, so it stays stopped.
			if (timeLeft < COUNTDOWN) {
				CheckTimerSound();
				float newTimeLeft = timeLeft + bonusTime;
				if (newTimeLeft < COUNTDOWN) {
					timerCoroutine = _soundController.PlayFadingSFX("Timer", COUNTDOWNFADE, newTimeLeft - Time.deltaTime, 1f);
					StartCoroutine(timerCoroutine);
				}
			}
			StartCoroutine(AddTime(bonusTime));
			feverMode = true;
			StartCoroutine(FeverEnd());
		}
	}

	/// <summary>
	/// When fever ends, the combo window opens again in full.
	/// </summary>
	IEnumerator FeverEnd() {
		yield return new WaitForSeconds(_playerData.FeverBurnTime);
		feverMode = false;
		comboTime = COMBOTIME;
	}

	/// <summary>
	/// Music stays paused for 2 + 0.5 + 2.3 = 4.8 s, and the reward panel opens partway through if
	/// a quest is done.
	/// </summary>
	IEnumerator ResumeMusic() {
		float rewardTime = 0.5f;
		yield return new WaitForSeconds(2f);
		_soundController.PlaySFX("Win", 1f, 1f);

		yield return new WaitForSeconds(rewardTime);
		if (_rewardController.CheckQuest()) {
			_rewardPanel.SetActive(true);
			_soundController.PlayUISFX("Screen_pop_up");
		}
		yield return new WaitForSeconds(2.8f-rewardTime);
		_soundController.PauseMusic(false);
	}

	/// <summary>
	/// Idle blocks input and time while the animation plays. Shuffling repeats until pairCheck
	/// finds at least one connectable pair.
	/// </summary>
	IEnumerator ShuffleAnimation() {
		gameState = GameState.Idle;
		_score.PausePlay();
		_shuffleAnimation.SetActive(true);
		_soundController.PlaySFX("Time_refresh", 1f, 1f);
		yield return new WaitForSeconds(0.45f);
		_shuffleAnimation.SetActive(false);
		do {
			Shuffle();
		} while (pairCheck() == 0);
		gameState = GameState.Play;
		_score.ResumePlay();
	}

	/// <summary>
	/// left and bottom centre the grid on _center. For 8 phone columns of width 0.768, the first
	/// column sits 3.5 * 0.768 = 2.688 left of centre.
	/// </summary>
	void setBoardSize() {
		if (_playerData.PhoneBoard) {
			BoardRow = PHONEROW;
			BoardCol = PHONECOL;
			Scale = 1.2f;
		} else {
			BoardRow = PADROW;
			BoardCol = PADCOL;
			Scale = 1f;
		}
		Height = 0.64f * Scale;
		Width = 0.64f * Scale;
		left = (BoardCol/2f - 0.5f) * (Width * -1) + _center.position.x;
		bottom = (BoardRow/2f - 0.5f) * (Height * -1) + _center.position.y;
	}
	void resetUI() {
		combo = 0;
		comboTime = 0f;
		feverMode = false;
		hintTime = 0f;
		pairTime = 0f;
		UpdateTool();
		_combo.SetActive(false);
		_timeImage.fillAmount = 1f;
		_timeText.text = Mathf.RoundToInt(timeLeft).ToString();
		_score.ResetUI();
	}

	/// <summary>
	/// The tier comes from the board just played: boards 1..10 are tier 0 and 11..20 tier 1, so
	/// nowBoard 15 gives ceil(1.5)-1 = 1. It then shifts one tier by that board's clear time.
	/// </summary>
	int getDifficulty() {
		int diff = Mathf.CeilToInt((float)nowBoard / BOARDRANGE) - 1;

		// 너무 빠른 경우 -> 보드 난이도 업
		if (boardTime < BOARD_AVERAGE[diff] - BOARD_LOWER[diff]) {
			diff = diff + 1 >= BOARDTYPE ? BOARDTYPE - 1 : ++diff;
		}
		// 너무 늦은 경우 -> 보드 난이도 다운
		else if (boardTime > BOARD_AVERAGE[diff] + BOARD_UPPER[diff]) {
			diff = diff - 1 <= 0 ? 0 : --diff;
		}

		return diff;
	}

	/// <summary>
	/// Picks the layout and timer for the current stageCount, builds the board, and restarts
	/// boardTime for the next difficulty check.
	/// </summary>
	void createGame(bool initial = false) {
		Resources.UnloadUnusedAssets();
		setBoardSize();
		// Timer
		if (_playerData.Type == (int) GameType.Time) {
			int diff = 0;
			if (stageCount == 0) {
				timeLeft = TIME;
			} else {
				diff = getDifficulty();
			}
			// Random.Range with ints excludes the maximum, so tier 3 picks 31..40 and the board
			// arrays need at least 41 entries.
			nowBoard = Random.Range(diff * BOARDRANGE + 1, (diff+1) * BOARDRANGE + 1);
			createBoard(initial, BOARDTYPE);
		}
		// Classic
		else if (_playerData.Type == (int) GameType.Classic) {
			// Set time
			int timeLength = CLASSIC_TIME.Length;
			if (stageCount >= timeLength) {
				timeLeft = CLASSIC_TIME[timeLength-1];
			} else {
				timeLeft = CLASSIC_TIME[stageCount];
			}
			// Classic always uses layout 0 and sets a fresh clock per stage.
			nowBoard = 0;
			// Set pair
			int pairLength = CLASSIC_PAIR.Length;
			if (stageCount >= pairLength) {
				createBoard(initial, CLASSIC_PAIR[pairLength-1]);
			} else {
				createBoard(initial, CLASSIC_PAIR[stageCount]);
			}
		}
		boardTime = 0f;
	}

	/// <summary>
	/// Fills a sprite list with pairNumber copies of each shuffled animal, shuffles it, and places
	/// one tile on each '1' cell in bottom-to-top, left-to-right order.
	/// </summary>
	void createBoard(bool initial, int pairNumber = 4) {
		Board board = (_playerData.PhoneBoard) ? phoneBoard[nowBoard] : padBoard[nowBoard];
		Sprite[] source = new Sprite[board._count];
		randomize(sprites);
		leftAnimal = board._count;
		// The division is done in integers. For example, 26 tiles with pairNumber
		// 4 gives 6 animals of 4 tiles, and the 2 leftover tiles take sprites[6]. sprites must
		// have more than spLength entries.
		int spLength = Mathf.FloorToInt(board._count / pairNumber);
		// If the player's new animal was not already picked, its sprite replaces the first
		// pairNumber entries, before the list is shuffled.
		string randAnimal = _playerData.NewAnimal;
		for (int i = 0; i < spLength; i++) {
			if (randAnimal != string.Empty && randAnimal == sprites[i].name) {
				randAnimal = string.Empty;
			}
			for (int j = 0; j < pairNumber; j++) {
				source[i*pairNumber+j] = sprites[i];
			}
		}
		for (int i = (pairNumber*spLength); i < board._count; i++) {
			if (randAnimal != string.Empty && randAnimal == sprites[spLength].name) {
				randAnimal = string.Empty;
			}
			source[i] = sprites[spLength];
		}
		// New animal in
		if (randAnimal != string.Empty) {
			Sprite sp = _playerData.GetAnimalSprite(randAnimal);
			for (int i = 0; i < pairNumber; i++) {
				source[i] = sp;
			}
		}
		randomize(source);

		// Create board
		animalInfo = new AnimalInfo[BoardCol,BoardRow];
		for (int i = 0; i < BoardRow; i++) {
			for (int j = 0; j < BoardCol; j++) {
				int y = BoardRow - i - 1;
				if (board._layout[j,y] == '1') {
					animalInfo[j,y] = new AnimalInfo(Status.Animal);
				} else if (board._layout[j,y] == '0') {
					animalInfo[j,y] = new AnimalInfo(Status.Empty);
				} else {
					animalInfo[j,y] = new AnimalInfo(Status.Fixed);
				}
			}
		}
		// Clear running-time data
		nowObj = null;
		showObj = new GameObject[2];
		showObj[0] = null;
		showObj[1] = null;
		lineArray = new List<Location>();
		pairArray = new List<Pair>();
		animalMap = new Dictionary<string, List<Location>>();
		// Destroys the previous board's tiles before the new ones are parented to _center.
		ClearBoard();
		int spCount = 0;
		for (int i = 0; i < BoardRow; i++) {
			for (int j = 0; j < BoardCol; j++) {
				if (animalInfo[j,i]._status == Status.Animal) {
					GameObject Obj = Instantiate(_animalPrefab, new Vector3(left + j * Width, bottom + i * Height, 0), Quaternion.identity) as GameObject;
					animalInfo[j,i]._gameObject = Obj;
					// spCount runs through source in the same order the '1' cells are visited,
					// using exactly board._count sprites.
					Sprite sp = source[spCount++];
					// Parent
					Obj.transform.SetParent(_center);
					Obj.GetComponent<AnimalController>().Initial(sp, j, i, initial);
					// Name
					Obj.name = sp.name;
					// Scale
					Obj.transform.localScale = new Vector3(Scale, Scale, 0);
					if (initial) {
						Obj.SetActive(false);
					}
					if (!animalMap.ContainsKey(Obj.name)) {
						animalMap.Add(Obj.name, new List<Location>());
					}
					animalMap[Obj.name].Add(new Location(j, i));
				}
			}
		}
	}

	/// <summary>
	/// Destroys every child of _center, meaning all tiles.
	/// </summary>
	public void ClearBoard() {
		foreach (Transform child in _center) {
			Destroy(child.gameObject);
		}
	}

	/// <summary>
	/// Re-colours the shown price against the player's Sungo, reading the price back from the text
	/// setPopup wrote.
	/// </summary>
	public void UpdatePopupText() {
		if (_popup[(int) Popup.Purchase].activeSelf) {
			int cost = int.Parse(_popupText.text);
			if (_playerData.Sungo < cost) {
				_popupText.color = Color.red;
			} else {
				_popupText.color = Color.black;
			}
		}
	}
	/// <summary>
	/// _popup[0] is shown or hidden with every popup. A purchase popup also shows the item panel,
	/// and the price index is args minus Popup.Shuffle.
	/// </summary>
	void setPopup(bool show, Popup type = Popup.None, Popup args = Popup.None) {
		_popup[0].SetActive(show);
		if (show) {
			_popup[(int) type].SetActive(true);
			if (type == Popup.Purchase) {
				int item = (int) args - (int) Popup.Shuffle;
				_popup[(int) args].SetActive(true);
				_popupText.text = TOOL_PRICE[item].ToString();
				if (_playerData.Sungo < TOOL_PRICE[item]) {
					_popupText.color = Color.red;
				} else {
					_popupText.color = Color.black;
				}
			}
		} else {
			for (int i = 1; i < _popup.Length; i++) {
				_popup[i].SetActive(false);
			}
		}
	}

	/// <summary>
	/// With none of a tool left, the game goes Idle and offers a purchase; stoneType records which
	/// tool UseStone should buy.
	/// </summary>
	public void UseTool(string type) {
		if (gameState != GameState.Play || !toolEnable) {
			return;
		}
		hintTime = 0f;
		// Shuffle
		if (type == "shuffle") {
			// Analytics
			GA.API.Design.NewEvent("Shuffle");
			if (_playerData.ToolShuffle > 0) {
				_playerData.ToolShuffle--;
				_soundController.PlaySFX("Activate_power_shuffle", 1f, 1f);
				_rewardController.updateAchiev("useshuffle", 1);
				StartCoroutine(ShuffleAnimation());
			} else {
				gameState = GameState.Idle;
				_score.PausePlay();
				stoneType = ToolType.Shuffle;
				setPopup(true, Popup.Purchase, Popup.Shuffle);
				_soundController.PlayUISFX("Screen_pop_up");
			}
		}
		// Show pair
		else if (type == "showpair") {
			// Analytics
			GA.API.Design.NewEvent("ShowPair");
			if (_playerData.ToolFind > 0) {
				_playerData.ToolFind--;
				_rewardController.updateAchiev("useshowpair", 1);
				_soundController.PlaySFX("Activate_power_hint", 1f, 1f);
				ShowPair();
			} else {
				gameState = GameState.Idle;
				_score.PausePlay();
				stoneType = ToolType.ShowPair;
				setPopup(true, Popup.Purchase, Popup.ShowPair);
				_soundController.PlayUISFX("Screen_pop_up");
			}
		}
		// Add time
		else if (type == "addtime") {
			// Analytics
			GA.API.Design.NewEvent("AddTime");
			if (_playerData.ToolAddTime > 0) {
				_playerData.ToolAddTime--;
				_rewardController.updateAchiev("useaddtime", 1);
				_soundController.PlaySFX("Timer", 1f, 1f);
				CheckTimerSound();
				StartCoroutine(AddTime(COUNTDOWN));
			} else {
				gameState = GameState.Idle;
				_score.PausePlay();
				stoneType = ToolType.AddTime;
				setPopup(true, Popup.Purchase, Popup.AddTime);
				_soundController.PlayUISFX("Screen_pop_up");
			}
		}
		UpdateTool();
	}

	/// <summary>
	/// If the price is more than Sungo, it opens the shop and leaves the popup up. Otherwise it
	/// deducts the price, adds 10 of the tool and resumes play.
	/// </summary>
	public void UseStone() {
		int stone = _playerData.Sungo;
		for (int i = 0; i < TOOL_PRICE.Length; i++) {
			if ((int) stoneType == i && stone < TOOL_PRICE[i]) {
				_store.ShopWindow(true);
				return;
			}
		}

		// Analytics
		string key = "InGameBuy:";
		_playerData.Sungo -= TOOL_PRICE[(int)stoneType];
		if (stoneType == ToolType.Shuffle) {
			_playerData.ToolShuffle += 10;
			key += "Shuffle";
		} else if (stoneType == ToolType.ShowPair) {
			_playerData.ToolFind += 10;
			key += "ShowPair";
		} else if (stoneType == ToolType.AddTime) {
			_playerData.ToolAddTime += 10;
			key += "AddTime";
		}
		UpdateTool();
		ResumePlay();
		GA.API.Business.NewEvent(key, "Sungo", 1);
	}

	/// <summary>
	/// The plus icon shows only for tools at zero, and player data is saved on every update.
	/// </summary>
	void UpdateTool() {
		_toolCount[0].text = _playerData.ToolShuffle.ToString();
		_toolPlus[0].SetActive(_playerData.ToolShuffle == 0);
		_toolCount[1].text = _playerData.ToolFind.ToString();
		_toolPlus[1].SetActive(_playerData.ToolFind == 0);
		_toolCount[2].text = _playerData.ToolAddTime.ToString();
		_toolPlus[2].SetActive(_playerData.ToolAddTime == 0);
		_playerData.Save();
	}

	/// <summary>
	/// Gathers every tile tagged Respawn, shuffles their sprites among them and rebuilds animalMap.
	/// Positions and animalInfo stay the same, so tile count and layout are kept.
	/// </summary>
	void Shuffle() {
		HidePair();
		GameObject[] AnimalArray = GameObject.FindGameObjectsWithTag("Respawn");
		List<Sprite> Source = new List<Sprite>();
		foreach (GameObject go in AnimalArray) {
			Source.Add(go.GetComponent<AnimalController>().GetSprite());
		}
		Sprite[] sp = Source.ToArray();
		randomize(sp);
		animalMap.Clear();
		for (int i = 0; i < AnimalArray.Length; i++) {
			GameObject target = AnimalArray[i];
			target.GetComponent<AnimalController>().SetSprite(sp[i]);
			target.name = sp[i].name;
			if (!animalMap.ContainsKey(target.name)) {
				animalMap.Add(target.name, new List<Location>());
			}
			animalMap[target.name].Add(new Location(target.GetComponent<AnimalController>().Column, target.GetComponent<AnimalController>().Row));
		}
	}

	/// <summary>
	/// pairCheck refills pairArray, and one of its pairs is flipped at random; pairArray must not
	/// be empty.
	/// </summary>
	void ShowPair() {
		pairCheck();
		HidePair();
		Pair p = pairArray[Random.Range(0, pairArray.Count)];
		GameObject a = animalInfo[p._ax, p._ay]._gameObject;
		GameObject b = animalInfo[p._bx, p._by]._gameObject;
		a.GetComponent<AnimalController>().Turn(true);
		b.GetComponent<AnimalController>().Turn(true);
		showObj[0] = a;
		showObj[1] = b;
	}

	/// <summary>
	/// Only showObj[0] is cleared, since it alone marks a visible hint.
	/// </summary>
	void HidePair(bool checkObj = false) {
		if (showObj[0]) {
			if (!checkObj || (checkObj && nowObj)) {
				showObj[0].GetComponent<AnimalController>().Turn(false);
				showObj[1].GetComponent<AnimalController>().Turn(false);
				showObj[0] = null;
			}
		}
	}

	/// <summary>
	/// The clock gains the time 0.3 s after the label appears, and the bar is redrawn against TIME.
	/// </summary>
	IEnumerator AddTime(float time) {
		_addTime.GetComponent<Text>().text = "+" + COUNTDOWN.ToString();
		_addTime.SetActive(true);
		yield return new WaitForSeconds(0.3f);
		timeLeft += time;
		_timeText.text = Mathf.RoundToInt(timeLeft).ToString();
		_timeImage.fillAmount = Mathf.Round(timeLeft / TIME * TIME) / TIME;
		_addTime.SetActive(false);
	}

	/// <summary>
	/// Uses the same grid-to-world formula as tile placement, so column -1 or BoardCol lands one
	/// cell outside the board.
	/// </summary>
	void drawLine() {
		if (lineArray.Count < 2) {
			lineDrawer.corners = null;
			return;
		}
		lineDrawer.corners = new Vector2[lineArray.Count];
		for (int i = 0; i < lineArray.Count; i++) {
			lineDrawer.corners[i].x = left + lineArray[i]._x * Width;
			lineDrawer.corners[i].y = bottom + lineArray[i]._y * Height;
		}
	}

	/// <summary>
	/// Records at most one pair per sprite name, the first one found, so the result counts animals
	/// that still have a connectable pair. Each call overwrites lineArray.
	/// </summary>
	int pairCheck() {
		pairArray.Clear();
		foreach (string key in animalMap.Keys) {
			bool stop = false;
			for (int i = 0; i < animalMap[key].Count; i++) {
				for (int j = i + 1; j < animalMap[key].Count; j++) {
					int aCol = animalMap[key][i]._x, aRow = animalMap[key][i]._y;
					int bCol = animalMap[key][j]._x, bRow = animalMap[key][j]._y;
					if (pathCheck(aCol, aRow, bCol, bRow)) {
						stop = true;
						pairArray.Add(new Pair(aCol, aRow, bCol, bRow));
						break;
					}
				}
				if (stop) {
					break;
				}
			}
		}
		return pairArray.Count;
	}

	/// <summary>
	/// Tries routes from a to b with up to two turns. Each pass tests one column (via aRow and
	/// bRow) and one row (via aCol and bCol), starting at a's own column and row and then stepping
	/// outwards alternately left and right, up and down. A side stops when its first segment is
	/// blocked or once it has tried one step outside the board.
	/// </summary>
	bool pathCheck(int aCol, int aRow, int bCol, int bRow) {
		int r = Mathf.Abs(aRow - bRow);
		int c = Mathf.Abs(aCol - bCol);
		lineArray.Clear();
		lineArray.Add(new Location(aCol, aRow));
		// Adjacent tiles always connect directly.
		if (r + c == 1) {
			lineArray.Add(new Location(bCol, bRow));
			return true;
		}
		int minR = Mathf.Min(aRow, bRow);
		int maxR = Mathf.Max(aRow, bRow);
		int minC = Mathf.Min(aCol, bCol);
		int maxC = Mathf.Max(aCol, bCol);
		bool leftLine = true;
		bool rightLine = true;
		bool upLine = true;
		bool downLine = true;
		Dir leftDir = Dir.Middle;
		Dir downDir = Dir.Middle;
		int tmpCol= aCol, leftCol = aCol, rightCol = aCol;
		int tmpRow = aRow, upRow = aRow, downRow = aRow;
		// Start
		while (leftLine || rightLine || upLine || downLine) {
			// Column
			bool change = false;
			bool stop = true;
			if (leftDir == Dir.Left) {
				if (leftLine == false) {
					stop = false;
				} else {
					tmpCol = --leftCol;
				}
			} else if (leftDir == Dir.Right) {
				if (rightLine == false) {
					stop = false;
				} else {
					tmpCol = ++rightCol;
				}
			}
			if (stop) {
				// A column outside the board lets the route go around the edge, and only the
				// stretch along bRow inside the board is checked.
				if (tmpCol < 0 || tmpCol >= BoardCol) {
					change = true;
					if (leftDir == Dir.Left) { leftLine = false; }
					else { rightLine = false; }
				} else if (tmpCol != aCol && animalInfo[tmpCol,aRow]._status != Status.Empty) {
					stop = false;
					if (leftDir == Dir.Left) { leftLine = false; }
					else { rightLine = false; }
				} else {
					// Checks column tmpCol from minR up to maxR-1, skipping the two tile cells.
					for (int k = minR; k < maxR; k++) {
						if ((tmpCol == bCol && k == bRow) || (tmpCol == aCol && k == aRow)) {
							continue;
						}
						if (animalInfo[tmpCol,k]._status != Status.Empty) {
							stop = false;
							break;
						}
					}
				}
				if (stop) {
					int min = (tmpCol > bCol) ? bCol + 1 : tmpCol;
					int max = (tmpCol > bCol) ? tmpCol + 1 : bCol;
					for (int i = min; i < max; i++) {
						if (i < 0 || i >= BoardCol) {
							continue;
						}
						if (animalInfo[i,bRow]._status != Status.Empty) {
							stop = false;
							break;
						}
					}
					if (stop) {
						// Update
						if (change) {
							// Around-the-edge routes put their corners at column -1 or BoardCol.
							tmpCol = (tmpCol < 0) ? -1 : BoardCol;
							lineArray.Add(new Location(tmpCol, aRow));
							lineArray.Add(new Location(tmpCol, bRow));
						} else {
							if (aRow != bRow) {
								if (tmpCol != aCol) {
									lineArray.Add(new Location(tmpCol, aRow));
								}
								if (tmpCol != bCol) {
									lineArray.Add(new Location(tmpCol, bRow));
								}
							}
						}
						lineArray.Add(new Location(bCol, bRow));
						return true;
					}
				}
			}

			// Row
			bool stopRow = true;
			change = false;
			if (downDir == Dir.Up) {
				if (upLine == false) {
					stopRow = false;
				} else {
					tmpRow = --upRow;
				}
			} else if (downDir == Dir.Down) {
				if (downLine == false) {
					stopRow = false;
				} else {
					tmpRow = ++downRow;
				}
			}
			// Same scheme for rows. For example, with a=(1,1), b=(3,1) and (2,1) empty, the first
			// row pass checks k=2 along row 1, finds it empty and returns a straight line a, b.
			if (stopRow) {
				if (tmpRow < 0 || tmpRow >= BoardRow) {
					change = true;
					if (downDir == Dir.Up) { upLine = false; }
					else { downLine = false; }
				} else if (tmpRow != aRow && animalInfo[aCol,tmpRow]._status != Status.Empty) {
					stopRow = false;
					if (downDir == Dir.Up) { upLine = false; }
					else { downLine = false; }
				} else {
					for (int k = minC; k < maxC; k++) {
						if ((k == bCol && tmpRow == bRow) || (k == aCol && tmpRow == aRow)) {
							continue;
						}
						if (animalInfo[k,tmpRow]._status != Status.Empty) {
							stopRow = false;
							break;
						}
					}
				}
				if (stopRow) {
					int min = (tmpRow > bRow) ? bRow + 1 : tmpRow;
					int max = (tmpRow > bRow) ? tmpRow + 1 : bRow;
					for (int i = min; i < max; i++) {
						if (i < 0 || i >= BoardRow) {
							continue;
						}
						if (animalInfo[bCol,i]._status != Status.Empty) {
							stopRow = false;
							break;
						}
					}
					if (stopRow) {
						if (change) {
							tmpRow = (tmpRow < 0) ? -1 : BoardRow;
							lineArray.Add(new Location(aCol, tmpRow));
							lineArray.Add(new Location(bCol, tmpRow));
						} else {
							if (tmpRow != aRow) {
								lineArray.Add(new Location(aCol, tmpRow));
							}
							if (tmpRow != bRow) {
								lineArray.Add(new Location(bCol, tmpRow));
							}
						}
						lineArray.Add(new Location(bCol, bRow));
						return true;
					}
				}
			}
			// Middle becomes Left or Up after the first pass, and then each direction alternates
			// every pass.
			leftDir = (leftDir == Dir.Left) ? Dir.Right : Dir.Left;
			downDir = (downDir == Dir.Up) ? Dir.Down : Dir.Up;
		}
		return false;
	}

	/// <summary>
	/// Fisher-Yates shuffle in place: the int Random.Range picks j from i to Length-1.
	/// </summary>
	void randomize(Sprite[] origin) {
		for (int i = 0;i < origin.Length;i++) {
			Sprite temp = origin[i];
			int randomIndex = Random.Range(i, origin.Length);
			origin[i] = origin[randomIndex];
			origin[randomIndex] = temp;
		}
	}

	/// <summary>
	/// Clears the first pair pairCheck finds with the same bookkeeping as a click. Both tiles share
	/// a name, so checking a.name alone covers the emptied entry; pairArray must hold at least one
	/// pair.
	/// </summary>
	public void ClearStage() {
		pairCheck();
		Pair p = pairArray[0];
		animalInfo[p._ax, p._ay]._status = Status.Empty;
		animalInfo[p._bx, p._by]._status = Status.Empty;
		GameObject a = animalInfo[p._ax, p._ay]._gameObject;
		GameObject b = animalInfo[p._bx, p._by]._gameObject;
		animalMap[a.name].Remove(new Location(p._ax, p._ay));
		animalMap[b.name].Remove(new Location(p._bx, p._by));
		if (animalMap[a.name].Count == 0) {
			animalMap.Remove(a.name);
		}
		StartCoroutine(ClearPair(a, b));
	}
	#endregion

	#region Shop
	/// <summary>
	/// The new size takes effect at the next createGame, through setBoardSize.
	/// </summary>
	public void ChangeSize() {
		_playerData.PhoneBoard = !_playerData.PhoneBoard;
		_playerData.Save();
	}
	#endregion
}
