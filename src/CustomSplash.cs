/*
 * Loads the Main scene timeToNextScene seconds after start.
 */
using UnityEngine;

public class CustomSplash : MonoBehaviour {

	public float timeToNextScene = 2f;

	void Start () {
		Invoke("NextScene", timeToNextScene);
	}

	public void NextScene()
	{
		Application.LoadLevel("Main");
	}

}
