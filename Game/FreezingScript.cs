/*
 * Grows five child icicles on a block after freeze is called, then drops and hides them. A
 * positive timer drives the animation in Update, and once the timer passes length plus one second,
 * reset puts the timer back to -1 and zero-scales every icicle.
 */
using System;
using UnityEngine.SceneManagement;
/*
  Freezing Script
  Controls a block freezing over with icicles.
*/

[System.Serializable]
public class FreezingScript : UnityEngine.MonoBehaviour
{
  private UnityEngine.Transform[] icicles;
  private UnityEngine.Vector3[] positions;
  private UnityEngine.Vector3[] scales;
  private int count = 5;
  private float length = 1;
  private float timer = -1;

  public virtual void Start()
  {
    this.icicles = new UnityEngine.Transform[this.count];
    this.positions = new UnityEngine.Vector3[this.count];
    this.scales = new UnityEngine.Vector3[this.count];
    for (var a = 0; a < this.count; a++)
    {
      // Children are found by the name formed from their index; each one's rest position and scale
      // are cached for reset and Update.
      this.icicles[a] = this.transform.Find("" + a);
      this.positions[a] = this.icicles[a].localPosition;
      this.scales[a] = this.icicles[a].localScale;
    }
    this.reset();
  }

  public virtual void reset()
  {
    this.timer = -1;
    for (var a = 0; a < this.count; a++)
    {
      this.icicles[a].localPosition = this.positions[a];
      this.icicles[a].localScale = UnityEngine.Vector3.zero;
    }
  }

  public virtual void freeze(float scale)
  {
    this.length = scale;
    this.timer = 0.01f;
  }

  public virtual void unfreeze()
  {
    // This jumps to length only mid-growth (0 < timer < length), so the icicles start dropping
    // early.
    if (!(this.timer <= 0) && !(this.timer >= this.length)) this.timer = this.length;
  }

  // Update is called once per frame
  public virtual void Update()
  {
    if (!(this.timer <= 0))
    {
      this.timer += UnityEngine.Time.deltaTime;
      for (var a = 0; a < this.count; a++)
      {
        // Each icicle reaches full size after its own x scale in seconds, and then falls up to one
        // unit once timer passes length. With length 2 and x 0.5, it is full at 0.5 s, drops from
        // 2 s and resets after 3 s.
        this.icicles[a].localScale = this.scales[a] * UnityEngine.Mathf.Clamp(this.timer / this.scales[a].x, 0, 1);
        this.icicles[a].localPosition = this.positions[a] - UnityEngine.Vector3.up * UnityEngine.Mathf.Clamp(this.timer - this.length, 0, 1);
      }
      if (!(this.timer <= 1 + this.length)) this.reset();
    }
  }
}
