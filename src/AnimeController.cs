using UnityEngine;

/// <summary>
/// The game screen's animations. The "start" clip ends by calling GameController.CheckAd (which
/// disables _gameAnimator), the "leave" clip by GameController.HomeStart, so the hint plays on its
/// own Animator.
/// </summary>
public class AnimeController : MonoBehaviour {
	public Animator _gameAnimator;
	public Animator _hintAnimator;
	public GameObject _final;
	// Indexed by FinalType: GameClear, TimeUp.
	public GameObject[] _finalTitle;

	public void StartGame () {
		_gameAnimator.enabled = true;
		_gameAnimator.SetTrigger("start");
	}

	public void LeaveGame () {
		_gameAnimator.enabled = true;
		_gameAnimator.SetTrigger("leave");
	}

	public void ShowHint () {
		_hintAnimator.SetTrigger("hint");
	}

	public void ShowFinal (FinalType type) {
		for (int i = 0; i < _finalTitle.Length; i++) {
			_finalTitle[i].SetActive(i == (int) type);
		}
		_final.SetActive(true);
	}

	public void HideFinal () {
		_final.SetActive(false);
	}
}
