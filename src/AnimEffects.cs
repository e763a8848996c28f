using UnityEngine;

[System.Serializable]
public class StateEvent
{
  /// <summary>
  /// Point in the state's playback where the event fires, as a normalized time.
  /// </summary>
  public float          normalizedTime = 0f;    // Animation play pourcent to execute function
  public string         functionName = null;    // Function name
  public int            intParameter = 0;       // iParam to give to function
  public float          floatParameter = 0f;    // fParam to give to function
  public string         stringParameter = null; // sParam to give to function
  public Object         objectParameter = null; // oParam to give to function
}

/// <summary>
/// AnimEffects is the base class for all intermediate file scriptable objects (.asset files) in the interface which 
/// enable signaling and playing of some effects during animation playback. Its inherited from StateMachineBehaviour.
/// </summary>
public class AnimEffects : StateMachineBehaviour
{
  /// <summary>
  /// These fields only hold data for the asset; this class defines no behaviour of its own.
  /// </summary>
  public bool         isImported = false;
  public string       sourceClip = null;
  public bool         toExport = false;
  public AnimationClip targetClip = null;
  public StateEvent[] stateEvents;
}
