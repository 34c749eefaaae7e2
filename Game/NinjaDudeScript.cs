/*
 * A watcher that, after the player's head has been in its line of sight for shyTo seconds in
 * total, turns toward the direction it saw the player at that moment. The turn spreads over the
 * time up to stareTo, then it calls kill on its aimable and finally shrinks to nothing. One timer
 * drives all three phases, and reset rewinds the timer and restores the original facing and scale.
 */
using UnityEngine;

[System.Serializable]
public class NinjaDudeScript : MonoBehaviour
{
    /// <summary>
    /// Shared by all instances; filled by the first Start that finds it unset.
    /// </summary>
    [System.NonSerialized]
    static public Transform playerHead;

    public float shyTo = 0.1f;
    public float stareTo = 2;

    float timer;
    Vector3 originalLookDir;
    Vector3 targetDir;

    public AimableScript aimable;
    public virtual void reset()
    {
        aimable.reset();
        this.timer = 0;
        this.transform.LookAt(this.transform.position + originalLookDir);
        this.transform.localScale = new Vector3(1, 1, 1);
    }

    // Use this for initialization
    public virtual void Start()
    {
        if (playerHead == null)
            playerHead = GameObject.Find("Head").transform;

        originalLookDir = this.transform.forward.normalized;
        reset();
    }

    // Update is called once per frame
    public virtual void Update()
    {
        bool iSeeYou = false;

        // In this phase only frames with a clear line of sight advance the timer, so sightings
        // need not be continuous.
        if (this.timer < shyTo)
        {
            RaycastHit hit = new RaycastHit();
            Vector3 fromTheirPerspective = playerHead.position - this.transform.position;
            int layerMask = (1 << 9) | (1 << 10); //9 is the conversation layer
            layerMask = ~layerMask;
            if (Physics.Raycast(this.transform.position, fromTheirPerspective, out hit, Mathf.Infinity, layerMask) && hit.collider.transform.root.tag == "Player")
            {
                // targetDir is captured once, on the frame the timer first reaches shyTo, and is
                // not updated while turning.
                this.timer += Time.deltaTime;
                iSeeYou = true;
            }

            //target
            if (iSeeYou && this.timer >= shyTo)
                this.targetDir = fromTheirPerspective.normalized;
        }
        else if (this.timer < stareTo)
        {
            this.timer += Time.deltaTime;
            // The Lerp fraction runs from 0 to 1 across the phase: with shyTo 0.1 and stareTo 2, a
            // timer of 1.05 gives 0.5, halfway between the original and target facing.
            this.transform.LookAt(this.transform.position + Vector3.Lerp(this.originalLookDir, this.targetDir, (this.timer - this.shyTo) / (this.stareTo - this.shyTo)));


            // kill is called once, on the frame the timer crosses stareTo, since later frames take
            // the shrinking branch.
            if (this.timer >= this.stareTo)
                this.aimable.kill();
        }
        else
        {
            this.timer += Time.deltaTime;
            // Scale falls linearly and reaches zero one third of a second after stareTo.
            this.transform.localScale = Vector3.one * (1 - Mathf.Clamp01(3 * (this.timer - this.stareTo)));


        }



    }
}
