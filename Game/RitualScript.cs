/*
 * A timed area event. While the player is inside its trigger and the main camera faces a fixed
 * direction, a countdown from 29.9 seconds runs and purges the gun at every two-second boundary.
 * When the countdown passes zero, it fades the music, plays a sound, shows the revalables, hides
 * the hides, animates the whiteness effect and records the "RITUAL" secret. reset restores the
 * countdown and the starting visibility.
 */
using UnityEngine;

[System.Serializable]
public class RitualScript : MonoBehaviour
{
    float timeLeft;
    float lastTime;
    bool inside;
    Vector3 direction;

    public GameObject[] revalables;
    public GameObject[] hides;
    public virtual void Start()
    {

        // Fixed world-space direction the camera must face for the countdown to run.
        this.direction = new Vector3(0.3f, 0.2f, 0.9f).normalized;
    }

    public virtual void reset()
    {
        timeLeft = 29.9f;
        inside = false;

        foreach (GameObject a in this.revalables)
            a.SetActive(false);
        foreach (GameObject a in this.hides)
            a.SetActive(true);

    }
    
    public virtual void Update()
    {
        if (this.inside)
        {


            // The dot of two unit vectors is the cosine of their angle, so Acos below 0.37 radians
            // means the camera is within about 21 degrees of direction. Looking away pauses the
            // countdown without resetting it.
            if (timeLeft > 0 && Mathf.Acos(Vector3.Dot(Camera.main.transform.forward, this.direction)) < 0.37f) 
            {
                // A purge fires when the countdown crosses a multiple of two seconds; for example,
                // going from 28.01 to 27.99 changes floor(t/2) from 14 to 13.
                lastTime = Mathf.Floor(this.timeLeft / 2.0f);
                this.timeLeft -= Time.deltaTime;
                if (lastTime != Mathf.Floor(this.timeLeft / 2.0f))
                {
                    LevelManagerScript.gun.purge();
                }
                // Runs only on the frame the countdown drops below zero, since the outer check
                // then stops further ticks until reset.
                if (timeLeft < 0)
                {
                    GameManagerScript.gameMusic.panVolume(0, 3);
                    if (!GameManagerScript.classAudio.mute)
                        this.GetComponent<AudioSource>().Play();
                    foreach (GameObject a in this.revalables)
                        a.SetActive(true);
                    foreach (GameObject a in this.hides)
                        a.SetActive(false);
                    LevelManagerScript.whiteness.animate();
                    GameManagerScript.updateSecretsUnlocked("RITUAL");
                    
                }
            }
        }

    }



    public virtual void OnTriggerEnter(Collider collider)
    {
        if (collider.tag == "Player")
            this.inside = true;
    }
    public virtual void OnTriggerExit(Collider collider)
    {
        if (collider.tag == "Player")
            this.inside = false;
    }


}
