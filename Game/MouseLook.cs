/// MouseLook rotates the transform based on the mouse delta.
/// Minimum and Maximum values can be used to constrain the possible rotation

using UnityEngine;
using static zaldeLix.Players;
using UnityEngine.EventSystems;

public class MouseLook : MonoBehaviour
{
	/// <summary>
	/// Chooses the mode: yaw and pitch together, yaw only, or pitch only.
	/// </summary>
	public RotaionAxes axes = RotaionAxes.MouseXAndY;
	public float sensitivityX = 15F;
	public float sensitivityY = 15F;

	public float minimumX = -360F;
	public float maximumX = 360F;

	public float minimumY = -60F;
	public float maximumY = 60F;

    public float sensitivityModifier = 1f;

	/// <summary>
	/// Multiplies vertical motion; it is reread from GameManagerScript.getMousePotential every
	/// frame.
	/// </summary>
	public int invert = 1;

	/// <summary>
	/// Pitch in degrees, kept separately so it can be clamped; the transform receives -rotationY as
	/// its x Euler angle.
	/// </summary>
	float rotationY = 0F;

    private float motionX = 0;
    private float motionY = 0;

	/// <summary>
	/// Re-syncs rotationY with a pitch set elsewhere. Euler x reads 0..360, so -x lies in -360..0,
	/// and values below -180 are wrapped: x=350 gives -350, which wraps to 10. In pitch-only mode
	/// the result is also clamped and written back; yaw-only mode clears pitch and roll.
	/// </summary>
	public virtual void Snap()
	{
        if (axes == RotaionAxes.MouseXAndY)
        {
            rotationY = -transform.localEulerAngles.x;

            if (rotationY < -180)
                rotationY = Mathf.Repeat(rotationY, 360);
        }
        else if (axes == RotaionAxes.MouseX)
        {
            transform.localEulerAngles = new Vector3(0, transform.localEulerAngles.y, 0);
        }
        else
        {
            rotationY = -transform.localEulerAngles.x;

            if (rotationY < 0 && rotationY >= -180)
            { }
            else
                rotationY = Mathf.Repeat(rotationY, 360);

            rotationY = Mathf.Clamp(rotationY, minimumY, maximumY);

            transform.localEulerAngles = new Vector3(-rotationY, 0, 0);
        }
    }

    /// <summary>
    /// Degrees still left of a quick half-turn. The quick keys set ±180; each frame it moves toward
    /// 0 at 720°/s and the transform yaws by the step, so a turn takes 0.25 s (12° per frame at 60
    /// fps).
    /// </summary>
    private float rotateGoal = 0;
    private float maxRotateOffset = 720f;

    public virtual void Update()
    {
        // The settings are reread every frame so changes in the options menu apply at once.
        sensitivityChanged();
        potentialChanged();

        motionX = MyStandaloneInputModule.GetAxisLookX() * Time.deltaTime * 50;
		motionY = MyStandaloneInputModule.GetAxisLookY() * Time.deltaTime * 50;

        if (axes == RotaionAxes.MouseXAndY)
        {
            // Yaw starts from the transform's current angle, so other yaw such as the quick turn
            // is kept; only pitch is clamped.
            float rotationX = transform.localEulerAngles.y + motionX * sensitivityX * sensitivityModifier;

            rotationY += motionY * sensitivityY * sensitivityModifier * invert;
            rotationY = Mathf.Clamp(rotationY, minimumY, maximumY);

            transform.localEulerAngles = new Vector3(-rotationY, rotationX, 0);
        }
        else if (axes == RotaionAxes.MouseX)
        {
            transform.Rotate(0, motionX * sensitivityX * sensitivityModifier, 0);
        }
        else
        {
            rotationY += motionY * sensitivityY * sensitivityModifier * invert;
            rotationY = Mathf.Clamp(rotationY, minimumY, maximumY);

            transform.localEulerAngles = new Vector3(-rotationY, 0, 0);
        }

        if (MyStandaloneInputModule.GetQuickXLeftDown())
            rotateGoal = -180;
        if (MyStandaloneInputModule.GetQuickXRightDown())
            rotateGoal = 180;

        float previousRotationGoal = rotateGoal;

        rotateGoal = Mathf.MoveTowards(rotateGoal, 0, maxRotateOffset * Time.deltaTime);

        if (previousRotationGoal - rotateGoal != 0)
            transform.Rotate(0, previousRotationGoal - rotateGoal, 0);
    }

	public virtual void reset ()
	{
		rotationY = 0;
	}

	// Use this for initialization
    public virtual void Start()
	{
		// Freezing a Rigidbody's rotation keeps physics from overriding the rotation set here.
		if (GetComponent<Rigidbody>())
			GetComponent<Rigidbody>().freezeRotation = true;

        sensitivityChanged();
        potentialChanged();
	}

	public virtual void potentialChanged()
	{
		invert = GameManagerScript.getMousePotential();
	}

	public virtual void sensitivityChanged()
	{
		// A sensitivity of 20 gives a modifier of 1; 10 halves the turn speed.
		sensitivityModifier = GameManagerScript.getMouseSensitivity() / 20.0f;
	}
}
