/*
 * A blob that swallows the first bullet or player to collide with it. swallow disables its
 * collider, plays a sound pitched by its size and switches to state 0. In that state Update
 * shrinks the blob into the contact point over a quarter second. A swallowed bullet is passed to
 * attemptRefund, while swallowing the player restarts the level with acid as the cause. reset
 * restores the position and scale captured in Start and re-enables the collider.
 */
using UnityEngine;

[System.Serializable]
public class RedAcidScript : MonoBehaviour
{
    /// <summary>
    /// 1 is ready to swallow; 0 is swallowing or already swallowed.
    /// </summary>
    int state = 1;
    float animTime;
    Vector3 swallowPos;
    Vector3 scale;
    /// <summary>
    /// Local position captured in Start, restored by reset and used as the start of the shrink.
    /// </summary>
    Vector3 position;
    // Use this for initialization

    public virtual void reset()
    {
        this.state = 1;
        this.transform.localPosition = position;
        this.transform.localScale = scale;
        this.transform.GetComponent<Collider>().enabled = true;
        this.animTime = 0;
    }
    public virtual void Start()
    {
        this.scale = this.transform.localScale;
        this.position = this.transform.localPosition;
        reset();
    }

    // Update is called once per frame
    public virtual void Update()
    {
        if (LevelManagerScript.gameState != GameState.gsPlaying)
            return;

        if (state == 0)
        {
            // animTime reaches 1 after 0.25 seconds and is then held at 1.
            if (animTime < 1)
                animTime += Time.deltaTime * 4;
            else
                animTime = 1;

            this.transform.localScale = Vector3.Lerp(scale, new Vector3(0,0,0), animTime);
            this.transform.localPosition = Vector3.Lerp(position, swallowPos, animTime);
        }

    }

    public virtual bool swallow(Vector3 pos)
    {
        // Returns false while already swallowing, so repeated calls do nothing until reset.
        if (state == 0)
            return false;

        state = 0;
        // Converted into the parent's space because the animation lerps localPosition.
        if (this.transform.parent != null)
            swallowPos = this.transform.parent.InverseTransformPoint(pos);
        else
            swallowPos = pos;
        this.transform.GetComponent<Collider>().enabled = false;

        // Pitch falls as the average scale grows: an average of 1 or less gives 2, 1.5 gives 1.5,
        // and 2 or more gives 1.
        this.GetComponent<AudioSource>().pitch = 3 - Mathf.Clamp((this.transform.localScale.x + this.transform.localScale.y + this.transform.localScale.z) / 3, 1, 2);
        if (!GameManagerScript.classAudio.mute)
            this.GetComponent<AudioSource>().Play();

        return true;


    }

    public virtual void OnCollisionEnter(Collision collision)
    {
        // The state check stops a second contact during the shrink from refunding or restarting
        // again.
        if ((collision.collider.tag == "bullet") && this.state == 1)
        {
            swallow(collision.collider.transform.position);
            LevelManagerScript.attemptRefund(collision.collider.gameObject);
        }
        else
            if ((collision.collider.tag == "Player") && this.state == 1)
            {
                this.swallow(collision.collider.transform.position);
                LevelManagerScript.restartAfterFailure(CauseOfDeath.codAcid);
            }
    }
}
