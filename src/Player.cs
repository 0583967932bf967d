/*
 * Turns the player turret toward the last touch point and hands its firing and beam parts to the
 * game manager and the beam laser. OnEnable copies these parts into those singletons and sets the
 * aim target's fallback position. Each LateUpdate, FaceFiringSide compares the touch point's side
 * in flipRefXForm's local space with facingLeft. When they differ, it snaps the aim and turns
 * turretBase 180 degrees about Y.
 */
using UnityEngine;

public class Player : MonoBehaviour
{
    public Transform turretBase;
    /// <summary>
    /// Static, so it is shared by every Player instance.
    /// </summary>
    public static bool facingLeft = false;

    public Transform root;

    public Transform flipRefXForm;

    public float flipOffset = 1;
    Vector3 right;

    public GameObject projectile;
    public Transform projectileFiringPoint;
    public LookAt2D barrelLookat;
    public ParticleSystem firingFX;

    public Animator turretAnimator;
    public Animator rootAnimator;

    public Transform noTargetPos;

    public GameObject attachment;

    public LineRenderer beamRenderer;

    public GameObject beamStartFX;
    public GameObject beamEndFX;

    public static Player instance = null;

    void Awake()
    {
        instance = this;

        // Euler angles for facing right, 180 degrees about Y; zero means facing left.
        right = new Vector3(0,180,0);
    }
    

	void OnEnable () 
    {
        instance = this;

		GameManager.instance.firingFX = firingFX;
        GameManager.instance.playerTurretAnimator = turretAnimator;
        GameManager.instance.projectileFiringPoint = projectileFiringPoint;
        GameManager.instance.playerLookat = barrelLookat;
        GameManager.instance.playerAnimator = rootAnimator;
		GameObject.Find("PlayerAimTarget").GetComponent<AimTarget>().noTarget = noTargetPos;

		BeamLazer.instance.attachment = attachment;
		BeamLazer.instance.beamRenderer = beamRenderer;
		BeamLazer.instance.beamStartFX = beamStartFX;
		BeamLazer.instance.beamEndFX = beamEndFX;
		beamRenderer.sortingLayerName = "Last";
	}

    public bool FacingFiringSide()
    {
        if (facingLeft)
        {
            // Local x > 0 is right of flipRefXForm and x < 0 left; x exactly 0 counts as facing
            // either way.
            if(flipRefXForm.InverseTransformPoint(GameManager.instance.lastTouchPos).x > 0)
            {
                return false;
            }
        }

        if (!facingLeft)
        {
            if (flipRefXForm.InverseTransformPoint(GameManager.instance.lastTouchPos).x < 0)
            {
                return false;
            }
        }

        return true;
    }

    public void FaceFiringSide()
    {
        if (!FacingFiringSide())
        {
            // The aim target snaps before the turret turns.
            AimTarget.instance.Snap();
        }

        if (facingLeft)
        {
            if (flipRefXForm.InverseTransformPoint(GameManager.instance.lastTouchPos).x > 0)
            {
                turretBase.localEulerAngles = right;
                facingLeft = false;
            }
        }

        // Reads facingLeft after the first block may have set it false; that only happens when
        // local x > 0, so the turret does not flip back in the same call.
        if (!facingLeft)
        {
            if (flipRefXForm.InverseTransformPoint(GameManager.instance.lastTouchPos).x < 0)
            {
                turretBase.localEulerAngles = Vector3.zero;
                facingLeft = true;
            }
        }
    }

    void LateUpdate()
    {
        FaceFiringSide();
    }

}
