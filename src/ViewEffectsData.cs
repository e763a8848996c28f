using UnityEngine;

/// <summary>
/// Colours shared by the battle's view effects: power hints and the mana bar.
/// </summary>
public static class ViewEffectsData
{
    /// <summary>
    /// A colour that goes from one to another as a share goes from 0 to 1.
    /// </summary>
    public class ColorRamp
    {
        public Color from;
        public Color to;

        public Color Evaluate(float time)
        {
            return Color.Lerp(from, to, time);
        }
    }

    public class Colors
    {
        public Color HintDefaultColor = Color.white;
        public Color HintNoTargetsColor = new Color(1f, 0.2f, 0.2f, 0.7f);
        public ColorRamp HintChargingColor = new ColorRamp { from = new Color(0.5f, 0.5f, 0.5f, 0.7f), to = new Color(1f, 1f, 0.3f, 0.7f) };
        public Color HintChargedColor = new Color(0.3f, 1f, 0.3f, 0.7f);
        public ColorRamp ManaChargingColor = new ColorRamp { from = new Color(0.1f, 0.1f, 0.4f, 1f), to = new Color(0.2f, 0.4f, 1f, 1f) };
        public Color ManaFullColor = new Color(0.3f, 0.9f, 1f, 1f);
    }

    public static readonly Colors ColorData = new Colors();
}
