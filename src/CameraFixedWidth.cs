/*
 * Sizes the orthographic camera so its visible width is always targetWidth pixels at
 * pixelsPerUnit, whatever the screen shape.
 */
using UnityEngine;

[RequireComponent (typeof (Camera))]
public class CameraFixedWidth : MonoBehaviour
{
	public int pixelsPerUnit = 100;
	public int targetWidth = 720;

	private void Start()
	{
		camera.orthographicSize = targetWidth * Screen.height / Screen.width * 0.5f / pixelsPerUnit;
	}
}
