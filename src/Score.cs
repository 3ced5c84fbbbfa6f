/*
 * Scores one game and runs the fever meter. ResetUI clears the state before a game, GameStart sets
 * the base score, and MakePair is called for each match to add points, fill the meter and play a
 * pitched combo sound. Update drains the meter every frame and tweens its fill. A full meter
 * starts fever mode, which multiplies points by FeverRate until the meter runs out. GameEnd adds
 * the remaining-meter and classic time bonuses, stores high scores, feeds achievements to
 * RewardController and sends analytics events.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;

public class Score : MonoBehaviour {
    private const int BaseScore = 100;
    private const int MaxComboPitch = 9;
    private const float FeverBase = 100f;
    private const float FeverInc = 13f;
    private const float FeverDecrease = 1f;
    private const float ComboBonus = 0.1f;
    private const float LevelBonus = 0.08f;
    private const float StageBonus = 0.05f;
    private const float FinalFeverBonus = 10f;
    private const float FeverIncPeriod = 0.5f;
    private const float FeverDecPeriod = 1f;
    /// <summary>
    /// A 1/60-second tween, used so the bar jumps almost at once when it hits empty or full.
    /// </summary>
    private const float FeverEdgePeriod = 1f / 60f;
    private bool isPlay;
    private bool feverOn;
    private int playerlevel;    // 玩家等級
    private int nowBaseScore;
    private int score;          // 分數
    private int allFeverScore;  // 火熱時間總分
    private int stageCount;     // 關卡
    private int feverCount;     // 火熱次數
    private int comboPitch;
    private int highestCombo;   // 最高連擊數
    private float fever;
    private List<int> scoreList;
    private List<int> timeList;
    // 等級1時間獎勵
    private int[] timeBonus = { 100, 200, 250 };
    // 等級 1 ~ 9 的快慢速設定
    private float[] pitchRaise = { 1, 1.05946f, 1.12246f, 1.18921f, 1.33484f, 1.49831f, 1.5874f, 1.7818f, 2f };
    // Public
    public GameObject _feverFlower;     // 火熱光效
    public GameObject _newRecord;       // 新紀錄文字
    public Image _feverImage;           // 火熱量條
    public Image _colorfever;           // 彩色火熱量條
    public PlayerData _playerData;
    public Text _scoreText;
    public Text _stageText;
    public Text _lineText1;
    public Text _lineText2;
    public Text _lineText3;
    public SoundController _soundController;
    public RewardController _rewardController;
    public LangMgr _langMgr;
    public LangTextCtrl _lineTitle1;

    void Awake () {
        scoreList = new List<int>();
        timeList = new List<int>();
    }

    void Update() {
        // In fever the meter drains at FeverBase / FeverBurnTime per second, so a full bar lasts
        // FeverBurnTime seconds; with FeverBurnTime 10 it loses 10 per second. Outside fever it
        // drains 1 per second. Nothing drains while paused or after the game ends.
        if (isPlay && fever > 0) {
            if (feverOn) {
                float speed = FeverBase / _playerData.FeverBurnTime;
                fever -= speed * Time.deltaTime;
                if (fever <= 0) {
                    fever = 0;
                    disableFever();
                    _soundController.PauseMusic(false);
                    _soundController.PlaySFX("Fever_gone");
                }
            } else {
                fever -= FeverDecrease * Time.deltaTime;
                if (fever <= 0) {
                    fever = 0;
                }
            }
        }
        TweenFever(fever == 0 ? FeverEdgePeriod : FeverDecPeriod);
    }

    void TweenFever(float period) {
        DOTween.Kill("fever", false);
        // The fill amount is fever divided by 100. Killing the "fever" id first stops tweens from
        // earlier frames from stacking.
        DOTween.To(()=> _feverImage.fillAmount, x=> _feverImage.fillAmount = x, fever/FeverBase, period).SetId("fever");
        if (feverOn) {
            DOTween.To(()=> _colorfever.fillAmount, x=> _colorfever.fillAmount = x, fever/FeverBase, period).SetId("fever");
        }
    }

    // 遊戲開始前執行
    public void ResetUI() {
        // 取得等級
        playerlevel = _playerData.Level;
        score = 0;
        allFeverScore = 0;
        stageCount = 1;
        feverCount = 0;
        // comboPitch starts at -1 so the first pre-increment in MakePair gives index 0.
        comboPitch = -1;
        highestCombo = 0;
        fever = 0;
        _scoreText.text = "0";
        _stageText.text = "1";
        _feverImage.fillAmount = 0;
        _newRecord.SetActive(false);
        timeList.Clear();
        disableFever();
    }
    // Start Button
    public void GameStart() {
        isPlay = true;
        // Phone boards score with 70% of BaseScore, floored.
        nowBaseScore = (_playerData.PhoneBoard) ? Mathf.FloorToInt(BaseScore * 0.7f) : BaseScore;
    }
    // Time Over
    public void GameEnd() {
        isPlay = false;
        disableFever();
        // 使用剩餘火熱條計算獎勵
        int bonus = Mathf.RoundToInt(FinalFeverBonus * fever);
        if (_playerData.Type == (int) GameType.Classic) {
            int size = timeBonus.Length;
            // Example: stage times of 5, 3, 2 and 1 seconds give 5×100 + 3×200 + 2×250 + 1×250 =
            // 1850.
            for (int i=0; i<timeList.Count; i++) {
                if (i<size) {
                    bonus += timeList[i] * timeBonus[i];
                } else {
                    bonus += timeList[i] * timeBonus[size-1];
                }
            }
        }
        // 總分數計算
        int sum = score + bonus;
        int high = 0;
        // Only Time and Classic games compare records; any other type leaves high at 0 and leaves
        // _lineText1 as it was.
        if (_playerData.Type == (int) GameType.Time) {
            // 比較最高分
            if (sum > _playerData.HighTimeScore) {
                _playerData.HighTimeScore = sum;
                _newRecord.SetActive(true);
            }
            high = _playerData.HighTimeScore;
            _rewardController.updateAchiev("timescore", sum);
            _lineTitle1.UpdateSingle("combo", _langMgr.GetText("combo"));
            _lineText1.text = highestCombo.ToString();
        } else if (_playerData.Type == (int) GameType.Classic) {
            // 比較最高記錄
            if (sum > _playerData.HighClassicScore) {
                _playerData.HighClassicScore = sum;
                _newRecord.SetActive(true);
            }
            high = _playerData.HighClassicScore;
            _rewardController.updateAchiev("classicscore", sum);
            _lineTitle1.UpdateSingle("bonusScore", _langMgr.GetText("bonusScore"));
            _lineText1.text = bonus.ToString();
        }
        _playerData.Save();
        _lineText2.text = sum.ToString();
        _lineText3.text = high.ToString();
        // Traking
        string first = (_playerData.Type == (int) GameType.Classic) ? "Game:Classic:" : "Game:Time:";
        first += (_playerData.PhoneBoard) ? "Phone" : "Pad";
        GA.API.Design.NewEvent(first + "StageCount", stageCount);
        GA.API.Design.NewEvent(first + "Score", sum);
        GA.API.Design.NewEvent(first + "FeverCount", feverCount);
        GA.API.Design.NewEvent(first + "FeverScore", allFeverScore);
        GA.API.Design.NewEvent(first + "HighestCombo", highestCombo);
    }

    // Exit
    public void GameExit() {
        isPlay = false;
        disableFever();
        _soundController.PauseMusic(false);
    }

    /// <summary>
    /// Returns the extra time to grant, which is half of FeverBurnTime when this pair starts fever
    /// and 0 otherwise. Points are the base score multiplied by the combo, fever, level and stage
    /// factors, then rounded. Example: base 100, combo 3 (1.3), no fever (1), level 5 (1.16) and
    /// stage 3 (1.2) give 180.96, which rounds to 181.
    /// </summary>
    public float MakePair(int combo) {
        if (!isPlay) return 0;
        if (combo >= highestCombo) { highestCombo = combo; }
        float combos = comboScore(combo);
        // This local hides the fever field, so the meter is read as this.fever below.
        float fever = feverScore();
        float level = levelScore();
        float stage = stageScore();
        float time = 0;
        int change = Mathf.RoundToInt(nowBaseScore * combos * fever * level * stage);
        score += change;
        if (!feverOn) {
            // The meter only fills outside fever, 13 per pair, so 8 pairs lift it from empty to
            // 104 and start fever. It is not capped at 100.
            this.fever += FeverInc;
        } else {
            allFeverScore += change;
            _rewardController.updateAchiev("feverscore", change);
        }
		
        
		
        // 若火熱條滿則開啟火熱
        if (!feverOn && this.fever >= FeverBase) {
            time = _playerData.FeverBurnTime / 2;
            feverCount++;
            feverOn = true;
            _feverImage.gameObject.SetActive(false);
            _colorfever.gameObject.SetActive(true);
            _feverFlower.SetActive(true);
            _colorfever.fillAmount = 1;
            _soundController.PlayFever(true);
            _rewardController.updateQuest("fevercount");
            _rewardController.updateAchiev("fevercount");
        }
        _scoreText.text = score.ToString();
        // The rising bar tweens over half a second, or snaps to full when fever starts.
        TweenFever(this.fever >= FeverBase ? FeverEdgePeriod : FeverIncPeriod);
        if (!feverOn) {
            // Outside fever the combo sound climbs through pitches 0 to 8 and wraps to 0; during
            // fever the pitch stays where it was.
            comboPitch = (++comboPitch >= MaxComboPitch) ? 0 : comboPitch;
        }
        StartCoroutine(_soundController.PlayDelaySFX("Score_combo_01", 0.15f, 1, pitchRaise[comboPitch]));

        // Flashes the bar's material gray, then fades it back to black.
        _feverImage.material.color = Color.gray;
        DOTween.To(()=> _feverImage.material.color, x=> _feverImage.material.color = x, Color.black, 0.4f);
        return time;
    }

    public void AddStage(float time, bool finalStage=false) {
        // Stores the running score and the whole seconds left for each stage; GameEnd turns
        // timeList into the classic time bonus.
        scoreList.Add(score);
        timeList.Add(Mathf.FloorToInt(time));
        // The final stage records its time without advancing the stage counter.
        if (!finalStage) { stageCount++; }
        _stageText.text = stageCount.ToString();
    }

    public void PausePlay() {
        // Clearing isPlay also stops the meter from draining in Update.
        isPlay = false;
        if (feverOn) {
            _soundController.PlayFever(false);
            _soundController.PauseMusic(false);
        }
    }

    public void ResumePlay() {
        isPlay = true;
        if (feverOn) {
            _soundController.PlayFever(true);
        }
    }

    float comboScore(int combo) {
        return 1 + combo * ComboBonus;
    }

    float feverScore() {
        return (feverOn) ? _playerData.FeverRate : 1;
    }

    float levelScore() {
        // Level 1 gets no bonus; level 5 gets 1 + 2 × 0.08 = 1.16.
        return 1 + Mathf.Sqrt(playerlevel-1) * LevelBonus;
    }

    float stageScore() {
        // Grows with the square of stages passed: stage 3 gives 1 + 4 × 0.05 = 1.2.
        return 1 + ((stageCount - 1) * (stageCount - 1)) * StageBonus;
    }
	
	void disableFever() {
		feverOn = false;
		// Resets the combo pitch so the next pair after fever starts from the lowest pitch.
		comboPitch = -1;
		_soundController.PlayFever(false);
		_feverImage.gameObject.SetActive(true);
		_colorfever.gameObject.SetActive(false);
		_feverFlower.SetActive(false);
	}
	
}
