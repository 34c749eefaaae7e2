/*
 * On Awake, scatters copies of a prefab over a grid covering this object's local scale, then
 * deactivates itself. Each grid cell gets a jittered point, and a ray is cast from it along -up
 * against layer 11 only. A hit places an instance there, raised by groundClearance, with its scale
 * jittered. With drop off, the ray origin is used instead of the hit. All instances are parented
 * under one shared GrassManager object, created on first use.
 */
using UnityEngine;

[System.Serializable]
public class ObjectPlacerScript : MonoBehaviour
{
    public float groundClearance;
    public float spacing;
    public GameObject @object;
    public bool alignWithHitNormal;
    public Vector3 positionJitter;
    public Vector3 scaleJitter;
    public bool drop = true;

    [System.NonSerialized]
    static public GameObject GrassManager;

    public virtual void Awake()
    {
        // Created once and shared by every placer, so all placed objects collect under one parent.
        if (GrassManager == null)
            GrassManager = new GameObject("GrassManager");

        Vector3 halfScale = this.transform.localScale / 2;
        // step walks the grid from the -x,-z corner in spacing increments, row by row along x.
        Vector3 step = -halfScale;


        // Capped at 1000 iterations, so a spacing small relative to the scale leaves the far rows
        // unvisited.
        for (int a = 0; a < 1000; a++)
        {
            Ray ray = new Ray();
            ray.origin = this.transform.position;

            Vector3 jitter = Random.insideUnitSphere;
            jitter = new Vector3(this.positionJitter.x * jitter.x, this.positionJitter.y * jitter.y, this.positionJitter.z * jitter.z);
            jitter.x += step.x;
            jitter.z += step.z;

            // Jittered points outside the footprint are skipped rather than clamped; the grid
            // still advances past that cell.
            if (jitter.z > -halfScale.z && jitter.z < halfScale.z && jitter.x > -halfScale.x && jitter.x < halfScale.x)
            {
                ray.origin = ray.origin + this.transform.right * jitter.x;
                ray.origin = ray.origin + this.transform.forward * jitter.z;
                ray.direction = -this.transform.up;

                RaycastHit hit = new RaycastHit();
                int layerMask = 1 << 11; //11 is grass layer
                bool success = Physics.Raycast(ray, out hit, Mathf.Infinity, layerMask);
                // With drop off, the raycast result is ignored and the instance sits at the ray
                // origin.
                if (!this.drop)
                {
                    success = true;
                    hit.point = ray.origin;
                }


                if (success)
                {
                    GameObject placed;
                    placed = GameObject.Instantiate(this.@object);

                    placed.transform.parent = GrassManager.transform;
                    placed.transform.position = hit.point + this.transform.up * this.groundClearance;

                    jitter = Random.insideUnitSphere;
                    // Scale jitter is added to the prefab's own scale, up to scaleJitter per axis
                    // in either direction.
                    placed.transform.localScale = placed.transform.localScale + new Vector3(this.scaleJitter.x * jitter.x, this.scaleJitter.y * jitter.y, this.scaleJitter.z * jitter.z);
                }
            }

            step.x += this.spacing;
            // Example: halfScale.x 5 and spacing 2 visits x -5, -3, -1, 1, 3, 5, then wraps to -5
            // and moves one row along z.
            if (step.x > halfScale.x)
            {
                step.x = -halfScale.x;
                step.z += this.spacing;
            }
            if (step.z > halfScale.z)
            {
                break;
            }
            
        }
        // Only the placer is deactivated; the placed instances stay active under GrassManager.
        this.gameObject.SetActive(false);

    }

    // Update is called once per frame
    public virtual void Update()
    {
    }
}
