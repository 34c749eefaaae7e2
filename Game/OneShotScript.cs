/*
 * An invisible turret that fires a single homing bullet. Once armed, it accumulates time only
 * while it has a line of sight to the player's head. After more than timeout seconds it spawns a
 * bullet through the level manager along its forward axis and marks itself fired. It is armed
 * immediately by reset unless triggeredOnly is set, and otherwise by trigger or by the player
 * entering its trigger volume.
 */
using UnityEngine;

[System.Serializable]
public class OneShotScript : MonoBehaviour
{
    public float speedMultiplier = 1;
    public float bulletScale = 1;
    public bool triggeredOnly;

    /// <summary>
    /// reset sets this to true when triggeredOnly is false, so then only sight is needed to fire.
    /// </summary>
    bool triggered;
    bool fired;
    public float timeout;
    float timer;

    /// <summary>
    /// Shared by all instances; filled by the first Start that finds it unset.
    /// </summary>
    [System.NonSerialized]
    static public Transform playerHead;
    public virtual void reset()
    {
        this.timer = 0;
        this.triggered = !triggeredOnly;
        this.fired = false;

    }

    // Use this for initialization
    public virtual void Start()
    {
        // Hides the marker's renderer; the object still serves as the firing origin and direction.
        this.transform.GetComponent<Renderer>().enabled = false;
        if (playerHead == null)
            playerHead = GameObject.Find("Head").transform;

        reset();
    }

    // Update is called once per frame
    public virtual void Update()
    {
        if (LevelManagerScript.gameState != GameState.gsPlaying)
            return;

        if (this.triggered == true && this.fired == false) 
        {

            RaycastHit hit = new RaycastHit();
            Vector3 fromTheirPerspective = playerHead.position - this.transform.position;
            int layerMask = (1 << 9) | (1 << 10); //9 is the conversation layer
            layerMask = ~layerMask;
            if (Physics.Raycast(this.transform.position, fromTheirPerspective, out hit, Mathf.Infinity, layerMask) && hit.collider.transform.root.tag == "Player")
            { 
                // Time accumulates across separate sightings and is not cleared when sight breaks.
                this.timer += Time.deltaTime;

                if (this.timer > this.timeout)
                {
                    // Set before spawning, so at most one bullet is fired between resets.
                    this.fired = true;
                    Bullet bullet = null;
                    Vector3 firingDirection = this.transform.forward;

                    // 30 is the base bullet speed; speedMultiplier 2 gives 60 units per second,
                    // matching the bullet.speed set below.
                    firingDirection = firingDirection.normalized * 30 * this.speedMultiplier;
                    bullet = LevelManagerScript.spawnBullet(this.transform.position, this.transform.rotation);
                    bullet.GetComponent<Renderer>().material.color = new Color(0.53f, 0, 0.54f, 1);
                    bullet.homing = true;
                    bullet.aimable.reset();
                    bullet.transform.localScale = bullet.transform.localScale * this.bulletScale;
                    bullet.speed = 30 * this.speedMultiplier;                //default speed of bullets
                    bullet.GetComponent<Rigidbody>().velocity = firingDirection;
                    bullet.transform.LookAt(bullet.transform.position + firingDirection);


                }
            }


        }

    }

    public virtual void OnTriggerEnter(Collider collider)
    {
        if (collider.tag == "Player")
            trigger();
    }

    public virtual void trigger()
    {
        // Arming is ignored once the shot has fired, until reset clears fired.
        if (this.fired == false)
            this.triggered = true;
    }
}
