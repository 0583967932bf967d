/*
 * Turns Unity touch input into tap, drag and flick callbacks in world space. The owner must call
 * Update once per frame. Update first coasts any flick left from a released drag. It then walks
 * Input.touches, latching onto the first finger that begins inside rect and passing only that
 * finger's moves and end to the private handlers. screenToWorld must be set before any touch
 * begins, because every handler converts screen positions through it.
 */
using UnityEngine;


public class DragController {
	public delegate Vector3 ScreenToWorld( Vector3 screen );

	public delegate void DragEvent( Vector3 world );

	/// <summary>
	/// Finger that started the current press, or -1 before any touch. Moves and ends from other
	/// fingers are ignored.
	/// </summary>
	private int dragFingerId = -1;
	private bool enabled = true;
	private bool touched;
	private bool didDrag;
	private Vector2 startScreenPos;
	private Vector3 dragGripPos;
	private Vector3 flickVelocity;
	public float flickStopThreshold;
	public float flickVelMax = float.PositiveInfinity;
	public Rect rect = new Rect(
		0, 0, Screen.width, Screen.height
	);

	public ScreenToWorld screenToWorld;
	public DragEvent onTap;
	public DragEvent onDragDetected;
	public DragEvent onDragComplete;
	public DragEvent onPressed;
	public DragEvent onDragOffset;

	public bool IsTouched()
	{
		return touched;
	}

	public void Clear() {
		touched = false;
	}

	public Vector3 GetFlickVelocity() {
		return flickVelocity;
	}

	public void SetEnabled( bool enable ) {
		enabled = enable;
		if ( !enabled ) {
			Clear();
		}
	}

	void OnTouchBegan( Vector2 screenPos ) {
		if ( !rect.Contains( screenPos ) ) {
			return;
		}
		touched = true;
		didDrag = false;
		startScreenPos = screenPos;
		// The grip is the last world position seen. Each move reports its offset from the grip and
		// then replaces it, so offsets are per-move deltas, not totals from the press.
		dragGripPos = screenToWorld( screenPos );
		flickVelocity = Vector3.zero;
		if ( onPressed != null ) {
			onPressed( dragGripPos );
		}
	}
	
	void OnTouchMove( Vector2 screenPos, float deltaTime )  {		
		Vector3 dragPos = screenToWorld( screenPos );		
		Vector3 offset = dragPos - dragGripPos;		
		if ( deltaTime > 0 ) {
			flickVelocity = offset / deltaTime;
		}
		onDragOffset( offset );
		dragGripPos = dragPos;
		if ( didDrag ) {
			return;
		}
		// A drag is declared once the finger strays past dpi/16 pixels from its start, compared as
		// squared lengths. At 160 dpi that is 10 pixels (100 squared). With no reported dpi, the
		// fallback of 32 gives 2 pixels.
		float dpi = Screen.dpi != 0 ? Screen.dpi : 32;
		float dotsPerCm = dpi * 0.0625f;
		if ( (screenPos - startScreenPos).sqrMagnitude > dotsPerCm*dotsPerCm ) {
			didDrag = true;
			if ( onDragDetected != null ) {
				onDragDetected( dragGripPos );
			}
		}		
	}

	void OnTouchEnded( Vector2 pos ) {
		touched = false;
		if ( !didDrag ) {
			if ( onTap != null ) {
				onTap( dragGripPos );	
			}
		} else {
			// A released drag clamps its last move velocity to flickVelMax while keeping its
			// direction. If the velocity is still below flickStopThreshold, the drag completes
			// now; otherwise Update coasts it.
			if ( flickVelocity.sqrMagnitude > flickVelMax * flickVelMax ) {
				flickVelocity *= flickVelMax / flickVelocity.magnitude;
			}
			if ( flickVelocity.sqrMagnitude < flickStopThreshold * flickStopThreshold ) {
				if ( onDragComplete != null ) {
					onDragComplete( dragGripPos );	
				}
				flickVelocity = Vector3.zero;
			}
		}
	}

	void OnTouchCancel() {
		touched = false;
	}

	public void Update() {
		if ( !enabled ) {
			return;
		}
		// While coasting, the velocity shrinks by 10% each frame and its per-frame displacement is
		// sent as an offset. Once it falls under the stop threshold, onDragComplete fires once.
		if ( !IsTouched() && flickVelocity.sqrMagnitude > 0 ) {
			flickVelocity *= 0.9f;
			onDragOffset( flickVelocity*Time.deltaTime );
			if ( flickVelocity.sqrMagnitude < flickStopThreshold*flickStopThreshold ) {
				if ( onDragComplete != null ) {
					onDragComplete( dragGripPos );	
				}
				flickVelocity = Vector3.zero;
			}
		}
		foreach ( Touch touch in Input.touches ) {			
			switch( touch.phase ) {
			case TouchPhase.Began:
				if ( !touched ) {
					OnTouchBegan( touch.position );
					dragFingerId = touch.fingerId;
				}
				break;
			case TouchPhase.Moved:
				if ( touched && dragFingerId == touch.fingerId ) {
					OnTouchMove( touch.position, touch.deltaTime );
				}
				break;
			case TouchPhase.Ended:
				if ( touched && dragFingerId == touch.fingerId ) {
					OnTouchEnded( touch.position );
				}
				break;
			case TouchPhase.Canceled:
				OnTouchCancel();
				break;			
			}
		}		
	}
}
