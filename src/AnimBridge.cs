/*
 * Bridges an Animator with the effects and sounds of its object. The public methods take a name,
 * or a ';'-separated list of names, and start or stop particle systems, trails, child objects and
 * sounds. Effects started through the state-bound variants are stored with the current layer-0
 * state hash, and Update stops them once the animator leaves that state. Effects started while
 * Attacking is set also go into attackFX, so callers can stop or drop them as a group. Awake
 * collects the child effects, hides the children listed in disableOnStart and hashes the time
 * trigger names that Update then fires.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

[RequireComponent(typeof(Animator))]
public class AnimBridge : MonoBehaviour
{
  /// <summary>
  /// An effect to turn off later, tagged with the layer-0 state hash that was current when it
  /// started.
  /// </summary>
  private struct EffectToStop
  {
    public int animHash;
    public ParticleSystem particle;
    public TrailRenderer trail;
    public Transform transform;
    public EffectToStop(int _animHash, ParticleSystem _particle, TrailRenderer _trail, Transform _transform)
    {
      animHash = _animHash;
      particle = _particle;
      trail = _trail;
      transform = _transform;
    }
    /// <summary>
    /// Only the first non-null target is handled, checked in the order particle, trail, transform.
    /// The result is true only when that target was still playing, enabled or active, so a caller
    /// can tell a real stop from a no-op.
    /// </summary>
    internal bool Stop()
    {
      var stopped = false;
      if (particle != null)
      {
        stopped |= particle.isPlaying;
        particle.Stop();
      }
      else if (trail != null)
      {
        stopped |= trail.enabled;
        trail.enabled = false;
      }
      else if (transform != null)
      {
        stopped |= transform.gameObject.activeSelf;
        transform.gameObject.SetActive(false);
      }
      return stopped;
    }
  }

  public AudioClipEntry[]   audioClipsEntries;
  public ParticleSystem[]   particleSystems;
  public TrailRenderer[]    trailRenderer;
  public GameObject         shadow;

  Animator                  animator;

  /// <summary>
  /// Effects that end when the animator leaves the state stored with them; PlayAnimParticle and
  /// EnableGameObject fill it and Update empties it.
  /// </summary>
  List<EffectToStop>        effectsToStop = new List<EffectToStop>();
  /// <summary>
  /// Effects started while Attacking is true. They stay until StopAttackFX stops them,
  /// ClearAttackFX drops them, or StopParticle or DisableGameObject turns them off.
  /// </summary>
  List<EffectToStop>        attackFX      = new List<EffectToStop>();

  public string[]                     disableOnStart;
  public List<TimeTrigger>            timeTriggers = new List<TimeTrigger>();

  /// <summary>
  /// Children hidden in Awake, keyed by name, so that FindGameObject can still reach them.
  /// </summary>
  Dictionary<string, GameObject>      disabledObjects = new Dictionary<string, GameObject>();

  /// <summary>
  /// Sets the animator trigger named trigger after time seconds spent in the layer-0 state named
  /// name. With requireStay, leaving the state first cancels it; without it, the trigger fires
  /// anyway.
  /// </summary>
  [System.Serializable]
  public class TimeTrigger
  {
    public string   name;
    public string   trigger;
    public float    time;
    public bool     requireStay = true;

    /// <summary>
    /// Stays true while the delay is pending, which keeps Update from starting a second coroutine
    /// for the same trigger.
    /// </summary>
    internal bool   running;
    internal int    nameHash;
    internal int    triggerHash;
    internal Coroutine coroutine;
  }

  [System.Serializable]
  public struct AudioClipEntry
  {
    public AudioClip      clip;
    public AudioSource    audioSource;
  }

  internal int AttackFXCount {
    get { return attackFX.Count; }
  }

  /// <summary>
  /// Forgets the entries without stopping their effects.
  /// </summary>
  internal void ClearAttackFX() {
    attackFX.Clear();
  }

  /// <summary>
  /// Walks backwards so that RemoveAt does not shift the entries still to visit. Entries whose Stop
  /// returns false, because the effect was already off, stay in the list.
  /// </summary>
  internal void StopAttackFX() {
    for(var i=attackFX.Count-1; i>=0; --i)
      if (attackFX[i].Stop())
        attackFX.RemoveAt(i);
  }

  internal bool Attacking { get; set; }

  void Awake()
  {
    // The inspector arrays are overwritten with every particle system and trail under this object,
    // inactive ones included.
    particleSystems = gameObject.GetComponentsInChildren<ParticleSystem>(true);
    trailRenderer = gameObject.GetComponentsInChildren<TrailRenderer>(true);
    // A second child whose name is already in disabledObjects makes Dictionary.Add throw.
    DisableChildrenByName(transform);

    for (var i=0; i<timeTriggers.Count; i++)
    {
      var timeTrigger = timeTriggers[i];
      // The hashes are computed once, so Update compares ints with shortNameHash and passes them
      // straight to SetTrigger.
      timeTrigger.nameHash = Animator.StringToHash(timeTrigger.name);
      timeTrigger.triggerHash = Animator.StringToHash(timeTrigger.trigger);
    }
  }

  void Start()
  {
    animator = GetComponent<Animator>();
  }

  IEnumerator RunTimeTrigger(TimeTrigger timeTrigger)
  {
    timeTrigger.running = true;
    yield return new WaitForSeconds(timeTrigger.time);
    animator.SetTrigger(timeTrigger.triggerHash);
    // Because running is reset after firing, Update starts the delay again while the state still
    // holds. With time 2 and a state held for 5 seconds, the trigger fires at about 2 and about 4
    // seconds.
    timeTrigger.running = false;
  }

  void Update()
  {
    // The Animator is fetched in Start; without one, the component turns itself off.
    if (animator == null)
    {
      enabled = false;
      return;
    }

    var animState = animator.GetCurrentAnimatorStateInfo(0);

    for (var i=0; i<timeTriggers.Count; i++)
    {
      var timeTrigger = timeTriggers[i];
      if (animState.shortNameHash == timeTrigger.nameHash && !timeTrigger.running)
      {
        // Only a trigger that exists as a Trigger parameter in the current controller is
        // scheduled; a missing one is skipped.
        var param = animator.parameters.FirstOrDefault(p => p.type == AnimatorControllerParameterType.Trigger && p.nameHash == timeTrigger.triggerHash);
        if (param != null)
        {
          timeTrigger.coroutine = StartCoroutine(RunTimeTrigger(timeTrigger));
        }
      }
      else if (timeTrigger.running && animState.shortNameHash != timeTrigger.nameHash && timeTrigger.requireStay)
      {
        // Leaving the state cancels the pending delay when requireStay is set. Without
        // requireStay, the coroutine keeps running and fires later.
        timeTrigger.running = false;
        StopCoroutine(timeTrigger.coroutine);
      }
    }

    // Enumerable.Reverse enumerates a buffered copy, so Remove inside the loop does not disturb
    // the enumeration. Remove drops the first entry that is equal field by field.
    foreach (EffectToStop effect in effectsToStop.Reverse<EffectToStop>())
    {
      if (effect.animHash != animState.shortNameHash)
      {
        // The entry goes once its state is left, even when the effect had already stopped, so it
        // cannot stop the effect when it is played again later.
        effect.Stop();
        effectsToStop.Remove(effect);
      }
    }
  }

  public void DeactivateShadow()
  {
    // Goes through the Shadow property, so the projector lookup runs if no shadow was assigned.
    if (Shadow != null)
      Shadow.SetActive(false);
  }

  public void PlayAnimSound(string soundName)
  {
    // Nothing plays when the sound level is zero. A list such as "Step;Grunt" plays every entry
    // whose clip is named Step or Grunt. An entry without its own AudioSource plays through
    // NGUITools.PlaySound.
    if (SoundSettings.Instance.SoundLevel > 0)
    {
      string[] words = soundName.Split(';');
      foreach (AudioClipEntry entry in audioClipsEntries.Where(o => words.Contains(o.clip.name)))
      {
        if (entry.audioSource != null)
          entry.audioSource.PlayOneShot(entry.clip);
        else
          NGUITools.PlaySound(entry.clip);
      }
    }
  }

  public void PlayParticle(string particleName)
  {
    PlayParticleImpl(particleName, false);
  }

  public void PlayAnimParticle(string particleName)
  {
    PlayParticleImpl(particleName, true);
  }

  /// <summary>
  /// The current state hash is read once and stored with each match. With endWithAnim, the effect
  /// stops when Update sees another state; while Attacking, it also joins attackFX, so one effect
  /// can be in both lists.
  /// </summary>
  private void PlayParticleImpl(string particleName, bool endWithAnim)
  {
    if (animator == null)
    {
      Debug.LogWarning("AnimBridge.PlayParticleImpl : no animator in object " + gameObject.name);
      return;
    }

    AnimatorStateInfo animState = animator.GetCurrentAnimatorStateInfo(0);

    string[] words = particleName.Split(';');

    foreach (ParticleSystem particle in particleSystems)
    {
      if (words.Contains(particle.name))
      {
        // An object hidden earlier is reactivated first, so that Play and the trail can take
        // effect.
        if (!particle.gameObject.activeSelf)
          particle.gameObject.SetActive(true);
        particle.Play();
        if (endWithAnim)
          effectsToStop.Add(new EffectToStop(animState.shortNameHash, particle, null, null));
        if (Attacking)
          attackFX.Add(new EffectToStop(animState.shortNameHash, particle, null, null));
      }
    }

    foreach (TrailRenderer trail in trailRenderer)
    {
      if (words.Contains(trail.name))
      {
        if (!trail.gameObject.activeSelf)
          trail.gameObject.SetActive(true);
        trail.enabled = true;
        if (endWithAnim)
          effectsToStop.Add(new EffectToStop(animState.shortNameHash, null, trail, null));
        if (Attacking)
          attackFX.Add(new EffectToStop(animState.shortNameHash, null, trail, null));
      }
    }
  }

  /// <summary>
  /// Matches are turned off and removed from attackFX. Their effectsToStop entries stay, and Update
  /// stops them again later with no further effect.
  /// </summary>
  public void StopParticle(string particleName)
  {
    string[] words = particleName.Split(';');

    foreach (var particle in particleSystems)
    {
      if (words.Contains(particle.name))
      {
        particle.Stop();
        attackFX.RemoveAll(fx => fx.particle == particle);
      }
    }

    foreach (var trail in trailRenderer)
    {
      if (words.Contains(trail.name))
      {
        trail.enabled = false;
        attackFX.RemoveAll(fx => fx.trail == trail);
      }
    }
  }

  public void OnAttack(string particleName)
  {
  }

  /// <summary>
  /// Depth-first over the whole hierarchy, so the children of a hidden child are still checked.
  /// </summary>
  private void DisableChildrenByName(Transform transform)
  {
    for (int i=0; i<transform.childCount; i++)
    {
      Transform child = transform.GetChild(i);
      if (disableOnStart.Contains(child.name))
      {
        disabledObjects.Add(child.name, child.gameObject);
        child.gameObject.SetActive(false);
      }
      DisableChildrenByName(child);
    }
  }

  Transform FindGameObject(string objectName)
  {
    Transform t = TransformDeepChildExtension.FindDeepChild(transform, objectName);
    // Falls back to the objects hidden in Awake when the hierarchy search returns null. When
    // neither finds the name, a warning is logged and null is returned.
    if (t == null && disabledObjects.ContainsKey(objectName))
    {
      t = disabledObjects[objectName].transform;
    }
    if (t == null)
    {
      Debug.LogWarning("AnimBridge.FindGameObject : object not found: " + objectName);
    }
    return t;
  }

  public void EnableGameObjectImpl(string objectName, bool endWithAnim)
  {
    Transform target = FindGameObject(objectName);
    if (target != null)
    {
      // With endWithAnim, Update deactivates the object again once the animator leaves the current
      // state.
      target.gameObject.SetActive(true);
      AnimatorStateInfo animState = animator.GetCurrentAnimatorStateInfo(0);
      if (endWithAnim)
        effectsToStop.Add(new EffectToStop(animState.shortNameHash, null, null, target));
      if (Attacking)
        attackFX.Add(new EffectToStop(animState.shortNameHash, null, null, target));
    }
  }

  public void EnableGameObjectKeep(string objectName)
  {
    EnableGameObjectImpl(objectName, false);
  }

  public void EnableGameObject(string objectName)
  {
    EnableGameObjectImpl(objectName, true);
  }

  public void DisableGameObject(string objectName)
  {
    Transform target = FindGameObject(objectName);
    if (target != null && target.gameObject != null)
    {
      target.gameObject.SetActive(false);
      attackFX.RemoveAll(fx => fx.transform == target);
    }
  }

  /// <summary>
  /// Hides the object for time seconds and then shows it again; DisableGameObjectTemp runs it as a
  /// coroutine.
  /// </summary>
  public IEnumerator DisableGameObjectTempImpl(string objectName, float time)
  {
    Transform target = FindGameObject(objectName);
    if (target != null && target.gameObject != null)
    {
      target.gameObject.SetActive(false);
      yield return new WaitForSeconds(time);
      target.gameObject.SetActive(true);
    }
  }

  public void DisableGameObjectTemp(string args)
  {
    // The argument format is "name,seconds" (a dot before any decimals, on every device) and
    // spaces are removed; anything that is not a valid number does nothing.
    string[] parts = args.Replace(" ", string.Empty).Split(',');
    // For example, "Sword , 1.5" becomes "Sword,1.5", which hides Sword for 1.5 seconds; parts
    // after the second are ignored.
    float time = 0f;
    if(parts.Length >= 2 && float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out time))
      StartCoroutine(DisableGameObjectTempImpl(parts[0], time));
  }
  
  public void SetMaterialEffect(string effectName)
  {
    UseViewEffectsData effects = GetComponent<UseViewEffectsData>();
    // Does nothing when the object has no UseViewEffectsData.
    if (effects)
      effects.EffectName = effectName;
  }

  public GameObject Shadow
  {
    get {
      // Falls back to the first Projector found under this object and caches its GameObject in the
      // field.
      if (shadow == null)
      {
        Projector projector = GetComponentInChildren<Projector>();
        if (projector)
          shadow = projector.gameObject;
      }
      return shadow;
    }
  }
}
