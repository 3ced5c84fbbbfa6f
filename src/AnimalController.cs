/*
 * Holds one tile's state on the board: its animal sprite, its column and row, and the cover,
 * select and hint child objects it shows or hides. Initial resets a tile, the two coroutines wait
 * a delay before showing the tile or uncovering it, and the root's Animator plays the show and
 * clear effects.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// The tile prefab's script. The root carries the Animator (triggers "show" and "clear"); a child
/// carries the collider and the animal's SpriteRenderer.
/// </summary>
public class AnimalController : MonoBehaviour {
	public SpriteRenderer _animal;
	public GameObject _cover;
	public GameObject _select;
	public GameObject _hint;

	public int Column { get; private set; }
	public int Row { get; private set; }

	/// <summary>
	/// Selection and hint always start off, and the cover shows only when initial is true; Column
	/// and Row set here are what Program's tile lookups match on.
	/// </summary>
	public void Initial (Sprite sprite, int column, int row, bool initial) {
		_animal.sprite = sprite;
		Column = column;
		Row = row;
		_select.SetActive(false);
		_hint.SetActive(false);
		_cover.SetActive(initial);
	}

	public void Select (bool val) {
		_select.SetActive(val);
	}

	public void Turn (bool val) {
		_hint.SetActive(val);
	}

	public IEnumerator StartShow (float delay) {
		yield return new WaitForSeconds(delay);
		GetComponent<Animator>().SetTrigger("show");
	}

	public IEnumerator HideCover (float delay) {
		yield return new WaitForSeconds(delay);
		_cover.SetActive(false);
	}

	public void PlayParticle () {
		GetComponent<Animator>().SetTrigger("clear");
	}

	public void DisableAnimator () {
		GetComponent<Animator>().enabled = false;
	}

	public Sprite GetSprite () {
		return _animal.sprite;
	}

	public void SetSprite (Sprite sprite) {
		_animal.sprite = sprite;
	}
}
