/*
 * A pursuer that waits until its activation conditions are met, then steers its
 * CharacterController toward the player's head for a limited time, and after that only falls under
 * gravity. Start records the spawn point and caches the shared head transform, and reset returns
 * the object there and refills its fuel. While in state 0, Update raycasts for a line of sight to
 * the head. Both that sight check and the trigger volume feed checkState, which moves to state 1
 * according to the onSight and onTrigger flags. State 1 burns fuel at one unit per second and ends
 * in state 2.
 */
using UnityEngine;

[System.Serializable]
public class MovingRedAcidScript : MonoBehaviour
{
    CharacterController controller;
    Vector3 startPoint;

    public Vector3 velocity;
    public bool onTrigger;
    public bool onSight;
    public float tankSize = 4;

    float fuel;

    bool sighted;
    bool triggered;

    /// <summary>
    /// Shared by all instances; the first Start to run with it unset looks up the object named
    /// "Head".
    /// </summary>
    [System.NonSerialized]
    static public Transform playerHead;

    /// <summary>
    /// 0 waits, 1 chases and 2 only falls; checkState never leaves 2, and only reset returns to 0.
    /// </summary>
    int state;

    /// <summary>
    /// Movement accumulated during the chase is added to each new heading, so earlier motion bends
    /// later steering.
    /// </summary>
    Vector3 permaDir;
    // Use this for initialization
    public virtual void Start()
    {
        startPoint = this.transform.position;
        controller = GetComponent(typeof(CharacterController)) as CharacterController;
        if (playerHead == null)
            playerHead = GameObject.Find("Head").transform;

        reset();
    }
    public virtual void reset()
    {
        state = 0;
        this.transform.position = startPoint;
        // Pushes the controller down by up to 100 units so it settles on whatever ground lies
        // below the start point.
        controller.Move(Vector3.up * -100);
        this.triggered = false;
        this.sighted = false;
        this.permaDir = Vector3.zero;
        this.fuel = this.tankSize;
    }
    // Update is called once per frame
    public virtual void Update()
    {

        if (LevelManagerScript.gameState != GameState.gsPlaying)
            return;

        if (state == 0)
        {

            RaycastHit hit = new RaycastHit();
            // Layers 9 and 10 are excluded so they cannot block the sight line.
            int layerMask = ~((1 << 9) | (1 << 10));
            if (Physics.Raycast(this.transform.position, playerHead.position - this.transform.position, out hit, Mathf.Infinity, layerMask) && hit.collider.transform.root.tag == "Player")
            {
                this.sighted = true;
                this.checkState();
            }

            
        }
        if (state == 1)
        {
            
            // The heading is normalized before the per-axis scaling, so velocity components act as
            // speeds in units per second, and 9.8 is then taken off y. Example: permaDir zero,
            // target straight along x, velocity (5,0,5) gives a move of (5,-9.8,0) per second.
            Vector3 dir = ((playerHead.position - this.transform.position) + permaDir).normalized;
            dir.x *= velocity.x;
            dir.y *= velocity.y;
            dir.z *= velocity.z;
            dir.y -= 9.8f;
            controller.Move(dir * Time.deltaTime);
            permaDir += dir * Time.deltaTime;

            // Fuel starts at tankSize, so the default 4 gives about four seconds of chase before
            // state 2.
            fuel -= Time.deltaTime;
            if (fuel < 0)
            {
                state = 2;
            }
                
        }

        if (state == 2)
        {
            controller.Move(Vector3.up * -9.8f * Time.deltaTime);
        }

    }
    void checkState()
    {
        if (state == 2)
            return;

        // With both flags set both conditions must hold; with one flag only that condition counts;
        // with neither flag the chase never starts.
        if (this.onSight && this.onTrigger)
        {
            if (this.sighted && this.triggered)
                state = 1;
        }
        else
            if (this.onSight && this.sighted)
            this.state = 1;
        else if (this.onTrigger && this.triggered)
            this.state = 1;
            
    }
    public virtual void OnTriggerEnter(Collider collider)
    {
        if (collider.tag == "Player")
            trigger();
    }

    public virtual void trigger()
    {
        this.triggered = true;
        this.checkState();
    }
  
    public virtual void OnControllerColliderHit(ControllerColliderHit hit)
    {           
        //if not ground we don't need to care
        if (hit.normal.y <= 0)
            return;
        //if he was moving up, we don't care.
        if (hit.moveDirection.y >= 0)
            return;
        // Tilts the object to the ground slope only on contacts with an upward normal made while
        // moving down.
        this.transform.rotation = Quaternion.FromToRotation(Vector3.up, hit.normal);
    }
}
