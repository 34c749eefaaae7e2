/*
 * Holds one row of menu items made from the children that are active at Awake, sorted left to
 * right by x. Only the first activeLength items can be selected, and the highlighted one pulses in
 * scale every frame.
 */
using UnityEngine;

public class MenuScript : MonoBehaviour
{
	// Structures
	private Transform[] subs = null;

	// State
	private int highlight = 0;
	private int activeLength;

	public string[] secrets;
	
	// Use this for initialization
	public virtual void Awake ()
	{
		Debug.Log("Menu script1");
        highlight = 0;

        // Two passes: count the active children, then fill the array. Children inactive at Awake
        // are never part of the row, while items later hidden by setActiveLength stay in subs.
        int subCount = 0;
        foreach (Transform child in transform)
        {
            if (child.gameObject.activeInHierarchy)
                subCount++;
        }
        subs = new Transform[subCount];
        
        subCount = 0;
        foreach (Transform child in transform)
        {
            if (child.gameObject.activeInHierarchy)
            {
                subs[subCount] = child;
                subCount++;
            }
        }

        // Sort linearly
        for (int i = 0; i < subCount; i++)
        {
            for (int j = i+1; j < subCount; j++)
            {
                if (subs[i].position.x > subs[j].position.x)
                {
                    Transform k = subs[i];
                    subs[i] = subs[j];
                    subs[j] = k;
                }
            }
        }

        activeLength = subs.Length;
    }

    public virtual int getSize()
    {
        return subs.Length;
    }

    public virtual int getActiveLength()
    {
        return activeLength;
    }

    /// <summary>
    /// Clamped to 1..subs.Length so one item always stays selectable; for example, 100 on a
    /// six-item row gives 6. The highlight is pulled back inside the range, and items past the
    /// length are deactivated.
    /// </summary>
    public virtual void setActiveLength(int length)
    {
        if (length < 1)
            length = 1;
        if (length > subs.Length)
            length = subs.Length;

        activeLength = length;
        if (highlight >= activeLength)
            setHighlight(activeLength - 1);

        for (int i = 0; i < subs.Length; i++)
            subs[i].gameObject.SetActive(i < activeLength);
    }

    public virtual Vector3 getSelectedItemPosition()
    {
        return subs[highlight].position;
    }

    public virtual int getHighlight()
    {
        return highlight;
    }

    /// <summary>
    /// An index outside the active range is ignored. The old item's scale is reset so Update's
    /// pulse does not leave it part-shrunk.
    /// </summary>
    public virtual void setHighlight(int i)
    {
        if (i < activeLength && i >= 0)
        {
            subs[highlight].localScale = Vector3.one;
            highlight = i;
        }
    }

    /// <summary>
    /// Returns Vector3.zero for an index outside the array; items past activeLength still report
    /// their positions.
    /// </summary>
    public virtual Vector3 getItemPosition(int i)
    {
        if (i < subs.Length && i >= 0)
            return subs[i].position;
        return Vector3.zero;
    }

    /// <summary>
    /// Moves by i and clamps to the active range, returning false when an end was hit and true
    /// otherwise, including a move of 0.
    /// </summary>
    public virtual bool cursorMoveBy(int i)
    {
        subs[highlight].localScale = Vector3.one;
        highlight += i;
        if (highlight < 0)
        {
            highlight = 0;
            return false;
        }
        else if (highlight >= activeLength)
        {
            highlight = activeLength-1;
            return false;
        }
        return true;
    }

	// Update is called once per frame
	public virtual void Update ()
	{
		// |sin(2t)| makes the scale swing between 0.95 and 1.0 about every 1.57 seconds.
		subs[highlight].localScale = Vector3.one * (0.95f + 0.05f*Mathf.Abs(Mathf.Sin(Time.time * 2)));
	}
}
