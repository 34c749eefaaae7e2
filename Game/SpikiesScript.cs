// The spikes death flash: a fading overlay, as WhitenessScript.
[System.Serializable]
public class SpikiesScript : WhitenessScript
{
}
