// The acid death flash: a fading overlay, as WhitenessScript.
[System.Serializable]
public class AcidationIndicatorScript : WhitenessScript
{
}
