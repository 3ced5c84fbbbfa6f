/*
 * Drives one achievement row in the UI. Initial stores the key, derives the name and description
 * language keys from it, and keeps the reward and sound controllers. UpdateValue then fills the
 * bar, counter text and level stars, and swaps the bar for a button once the current value reaches
 * the target. Initial must run before UpdateValue, because the key is read there.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class AchievController : MonoBehaviour {
	private const int TOTAL_LEVEL = 5;
	private long now;
	private long max;
	private string key;
	private RewardController rewardController;
	private SoundController soundController;
	public LangTextCtrl achievDesc;
	public LangTextCtrl achievGift;
	public LangTextCtrl achievName;
	public Image achievProgress;
	public Text achievValue;
	public Image[] achievLv;

	public GameObject achievBar;
	public GameObject achievButton;
	public GameObject clearImage;

	void Awake() {
		now = 0;
		max = 0;
	}

	public void Initial(string achievKey,RewardController rewardCtrl,SoundController soundCtrl) {
		this.key = achievKey;
		this.achievName.langKey = "aname_" + this.key;
		this.achievDesc.langKey = "adesc_" + this.key;
		this.rewardController = rewardCtrl;
		this.soundController = soundCtrl;
		clearImage.SetActive(false);
	}

	public long GetMax() {
		return max;
	}

	/// <summary>
	/// A target of 0 keeps the earlier max, an empty rewardName keeps the earlier gift key, and the
	/// default lv of -1 colors no stars.
	/// </summary>
	public void UpdateValue(long current, int lv = -1,long target = 0,string rewardName = "") {
		now = current;
		if (target!=0) {
			max = target;
			achievDesc.UpdateParam(new string[] { target.ToString() });
		}

		if (rewardName!=string.Empty) {
			if (key.Contains("animal")) {
				achievGift.langKey = "areward_animal";
			}else{
				achievGift.langKey = "areward_" + rewardName;
			}
		}

		// The fill uses the unclamped value, but the text is clamped: now 7 with max 5 shows
		// "5/5".
		achievProgress.fillAmount = (float)now / max;
		if (now > max) now = max;
		achievValue.text = now + "/" + max;
		// Stars below index lv turn white (lv 3 colors stars 0 to 2), and none are reset.
		for (int i=0;i<TOTAL_LEVEL;++i) {
			if (lv > i) {
				achievLv [i].color = Color.white;
			}
		}
		if (current < max) {
			achievBar.SetActive (true);
			achievButton.SetActive (false);
		} else {
			achievBar.SetActive (false);
			achievButton.SetActive (true);
			// Clearing first keeps repeated updates from stacking duplicate click handlers.
			this.achievButton.GetComponent<Button>().onClick.RemoveAllListeners ();
			this.achievButton.GetComponent<Button>().onClick.AddListener (delegate {
				soundController.PlayUISFX("Pause_button");
				GA.API.Design.NewEvent("State:Popup:AchievPopReward"+key);
			});
		}
	}

	/// <summary>
	/// Shows the cleared state: all stars white, text blank, bar hidden, clear image shown.
	/// </summary>
	public void SetValueMax() {
		achievValue.text = string.Empty;
		for (int i=0;i<TOTAL_LEVEL;++i) {
			achievLv [i].color = Color.white;
		}
		achievBar.SetActive (false);
		clearImage.SetActive(true);
	}

	public void ClaimReward() {
		achievBar.SetActive (true);
		achievButton.SetActive (false);
		rewardController.BuildRewardPanel (this.key);
	}
}
