/*
 * Debug button that adds 10 Sungo, saves the player data and refreshes every listed Sungo label.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugController : MonoBehaviour {
	public PlayerData _playerData;
	public Text[] _sungoText;

	public void AddSungo()
	{
		_playerData.Sungo += 10;
		_playerData.Save();
		for (int i=0; i<_sungoText.Length; i++)
			_sungoText[i].text = _playerData.Sungo.ToString();
	}
}
