/*
 * Fits an orthographic camera to a fixed world width. Whenever the aspect ratio changes, it
 * recomputes the orthographic size and the camera's height from that width.
 */
using UnityEngine;
using UnityEngine.UI;
 
[RequireComponent(typeof(Camera))]
public class CameraManager : MonoBehaviour 
{
	public enum Aspect
	{
		None,
		FourThree, // Normal TV size
		SixteenNine, // HD TV Size
		SixteenTen, // Widescreen
		ThreeTwo, // "Toy Camera" :) (35mm)
	};
	
	public event System.Action<float> onAspectRatioChanged;
	
	public static CameraManager instance;

  public float orthoWidth = 13.61920f;

  public float yOffset  = -3.35f;

  public float yAnchor = 1f;

  private float lastAspectRatio = 0f;

  private Camera gameCamera;

  private Transform xForm;

  private void UpdateCameraSettings(float aspectRatio) 
	{
    // Dividing the fixed width by the aspect ratio keeps the view width constant. At 16:9, 13.6192
    // / 1.778 ≈ 7.66, so y = 1 × 7.66 − 3.35 ≈ 4.31.
    float height = orthoWidth / aspectRatio;
    gameCamera.orthographicSize = height;
    
    Vector3 pos = xForm.position;
    pos.y = (yAnchor * height) + yOffset;
    xForm.position = pos;
  }

  void Awake() 
	{
    instance = this;
    xForm = transform;
    gameCamera = GetComponent<Camera>();    
    UpdateCameraSettings(gameCamera.aspect);
    // Update raises this event, so the method runs again on every aspect change after Awake.
    onAspectRatioChanged += UpdateCameraSettings;
	}
 
	void Update() 
	{   
		float aspectRatio = gameCamera.aspect;
		// lastAspectRatio starts at 0, so the first Update always raises the event and sets the
		// camera a second time.
		if( aspectRatio != lastAspectRatio )
		{
			lastAspectRatio = aspectRatio;
			onAspectRatioChanged( aspectRatio );
		}
	}
}
