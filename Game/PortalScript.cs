/*
 * A paired teleporter that moves bullets and the player to its linked portal. A collider sent
 * through is recorded as the link's heated collider, so it does not bounce straight back. That
 * mark clears once the collider stays inside the link. A player pass also bakes both portals,
 * which blocks further use and shrinks them away until reset. Each frame the portal turns to face
 * the main camera.
 */
using UnityEngine;

[System.Serializable]
public class PortalScript : MonoBehaviour
{
    public PortalScript linkPortal;
    public AudioClip[] chewSounds;
    public AudioClip playerTPSound;
    public Collider heated;

    /// <summary>
    /// Negative means usable; any non-negative value blocks teleporting, and positive values drive
    /// the shrink in Update.
    /// </summary>
    float timer = -1;
    Vector3 localScale;
    public virtual void Start()
    {
        this.localScale = this.transform.localScale;
    }
    public virtual void reset()
    {
        this.transform.localScale = this.localScale;
        this.timer = -1;
    }
    public virtual void bake()
    {
        // Starts slightly above zero so that Update's timer > 0 check begins counting.
        this.timer = 0.01f;
        
    }


    public virtual void OnTriggerStay(Collider collider)
    {
        // Once the collider has stayed inside this portal, the mark is dropped, so leaving and
        // re-entering later teleports it again.
        if (this.heated == collider)
            this.heated = null;
    }

    public virtual void OnTriggerEnter(Collider collider)
    {
        // Teleports only while not baked, and never the collider that the linked portal just sent
        // here.
        if (timer < 0 && heated != collider)
            if (collider.tag == "bullet" || collider.tag == "Player")
            {
                this.linkPortal.heated = collider;
                collider.transform.position = this.linkPortal.transform.position;
                if (collider.tag != "Player")
                {
                    // The integer overload of Random.Range excludes its maximum, so the index
                    // falls inside chewSounds.
                    this.GetComponent<AudioSource>().clip = this.chewSounds[((int)Mathf.Floor(Random.Range(0, this.chewSounds.Length)))];
                }
                else
                {
                    this.GetComponent<AudioSource>().clip = this.playerTPSound;
                    this.bake();
                    this.linkPortal.bake();
                }
                if (!GameManagerScript.classAudio.mute)
                    this.GetComponent<AudioSource>().Play();
                this.GetComponent<ParticleEmitter>().Emit();
            }
    }

	// Update is called once per frame
	public virtual void Update () {
        this.transform.LookAt(Camera.main.transform.position);
        if (timer > 0)
        {
            timer += Time.deltaTime;
            // Scale reaches zero once the timer hits 0.5, about half a second after baking.
            this.transform.localScale = this.localScale * Mathf.Clamp01((1-(timer * 2)));
        }

    }
}
