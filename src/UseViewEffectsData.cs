using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Effects on a unit's look: named effects ("spawn", "hit", "die", a highlight...) that last
/// effectDuration seconds each, over a permanent one (its look in battle, or in a menu), and the
/// anchor points effects are put on.
/// </summary>
public class UseViewEffectsData : MonoBehaviour
{
    /// <summary>
    /// The effects running on one view. finishedFx holds the ones that ended at the last Tick.
    /// </summary>
    public class ViewEffect
    {
        private readonly Dictionary<string, float> running = new Dictionary<string, float>();
        public readonly List<string> finishedFx = new List<string>();

        public void Play(string name, float duration)
        {
            running[name] = duration;
        }

        public void Tick(float deltaTime)
        {
            finishedFx.Clear();
            foreach (string name in running.Keys.ToList())
            {
                if ((running[name] -= deltaTime) <= 0f)
                {
                    Remove(name);
                }
            }
        }

        public void Remove(string name)
        {
            if (running.Remove(name))
            {
                finishedFx.Add(name);
            }
        }

        /// <summary>
        /// Every running effect ends within the given seconds.
        /// </summary>
        public void KillFx(float time)
        {
            foreach (string name in running.Keys.ToList())
            {
                running[name] = Mathf.Min(running[name], time);
            }
        }

        public void Dispose()
        {
            running.Clear();
            finishedFx.Clear();
        }
    }

    public Transform anchorTargetHit;
    public Transform anchorFX;
    public Transform anchorHead;
    public Transform anchorExtra;
    public float effectDuration = 1f;
    public string permanentEffect = "battle";

    internal readonly ViewEffect viewEffect = new ViewEffect();
    private readonly Dictionary<Renderer, Material[]> originalMaterials = new Dictionary<Renderer, Material[]>();

    public string EffectName
    {
        set { viewEffect.Play(value, effectDuration); }
    }

    void Awake()
    {
        ResetOriginalMaterials();
    }

    public void Update()
    {
        viewEffect.Tick(Time.deltaTime);
    }

    /// <summary>
    /// The materials the view has now are the ones ResetFx brings back.
    /// </summary>
    public void ResetOriginalMaterials()
    {
        originalMaterials.Clear();
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
        {
            originalMaterials[r] = r.materials;
        }
    }

    protected void ResetFx()
    {
        viewEffect.Dispose();
        foreach (var entry in originalMaterials.Where(e => e.Key != null))
        {
            entry.Key.materials = entry.Value;
        }
    }

    protected void StartPermanentEffect()
    {
        viewEffect.Play(permanentEffect, float.PositiveInfinity);
    }

    public Transform GetAnchor(AttackData.HitAnchor anchor)
    {
        switch (anchor)
        {
            case AttackData.HitAnchor.AnchorFX: return anchorFX;
            case AttackData.HitAnchor.AnchorHead: return anchorHead;
            case AttackData.HitAnchor.AnchorExtra: return anchorExtra;
            default: return anchorTargetHit;
        }
    }

    public void CopyFrom(UseViewEffectsData other)
    {
        anchorTargetHit = other.anchorTargetHit;
        anchorFX = other.anchorFX;
        anchorHead = other.anchorHead;
        anchorExtra = other.anchorExtra;
        effectDuration = other.effectDuration;
        permanentEffect = other.permanentEffect;
    }

    /// <summary>
    /// The permanent look of a menu ("Locked", "Altar", ...).
    /// </summary>
    public void SetupMenu(string menu)
    {
        permanentEffect = menu;
    }

    /// <summary>
    /// Starts over from the permanent look; the tier of the unit shown picks no other look here.
    /// </summary>
    public void UpdateEffects(int tier)
    {
        ResetFx();
        StartPermanentEffect();
    }
}
