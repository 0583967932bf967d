/*
 * Letterboxes the camera to a 16:9 view.
 */
using UnityEngine;

public class Letterboxing : MonoBehaviour
{
    const float KEEP_ASPECT = 16.0f / 9.0f;

    void Start()
	{
		Camera cam = GetComponent<Camera>();
		float aspectRatio = (float)Screen.width / Screen.height;
		// On a 4:3 screen, 1.333/1.778 gives 0.75, so inv is 0.25 and the view rect is y 0.125,
		// height 0.75.
		float inv = 1.0f - (aspectRatio / KEEP_ASPECT);
		cam.rect = new Rect(0, inv / 2, 1, 1 - inv);
	}
}
