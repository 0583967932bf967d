/*
 * Sets a root screen-space canvas's scale factor from the ratio of screen area to reference area,
 * running on enable and every frame, in edit mode too.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Canvas))]
[ExecuteInEditMode]
public class SpungeCanvasScaler : MonoBehaviour
{
	private Canvas m_Canvas;

    [Tooltip("The resolution the UI layout is designed for. If the screen resolution is larger, the UI will be scaled up, and if it's smaller, the UI will be scaled down.")]
    public Vector2 referenceResolution = new Vector2(1280, 720);

	private Vector2 screenSize = new Vector2();

	void OnEnable()
	{
		m_Canvas = GetComponent<Canvas>();

		Handle();
	}
	
    void Update()
    {
        Handle();
    }

    void Handle()
    {
		if (m_Canvas == null || !m_Canvas.isRootCanvas || m_Canvas.renderMode == RenderMode.WorldSpace) return; // don't touch receivers
		
		if (screenSize.x == Screen.width && screenSize.y == Screen.height) return; // scale hasn't changed
		
        // Scale is the square root of the area ratio, snapped to eighths below the reference and
        // to quarters at or above it: 960x540 gives sqrt(0.5625)=0.75, and 1920x1080 gives
        // sqrt(2.25)=1.5.
        float screenRatio = referenceResolution.x * referenceResolution.y;
        float currentRatio = Screen.width * Screen.height;
        float sqrtRatio = Mathf.Sqrt(currentRatio / screenRatio);

        float scaleFactor;

        if (currentRatio < screenRatio) {
			
			scaleFactor = 0.125f * Mathf.Round(8.0f * sqrtRatio);
		}
		else {
			
			scaleFactor = 0.25f * Mathf.Round(4.0f * sqrtRatio);
		}
        
		m_Canvas.scaleFactor = scaleFactor;
    }
}
