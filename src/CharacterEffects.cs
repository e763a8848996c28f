/*
 * Drives the visual and audio side of one unit. It reacts to view events (spawn, charge, attack,
 * projectile, stun, shove, death) by picking an AttackData from the power type and chain depth,
 * then spawning hit particles, ground effects and projectiles, and tagging hit effects on the
 * targets' own CharacterEffects. OnViewStart binds the model and sets a flag so PostStart plays
 * the spawn effect on the next Update. FixedUpdate samples the model's attacking state so
 * OnViewCharge and OnViewAttackIdle can detect when an attack starts and ends. Spawned particles
 * and ground effects are kept in lists so an interrupt can stop them, and one charged projectile
 * is held between SpawnProjectile and DeployProjectile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using CoreGame;
using UnityEngine;
using GameObject = UnityEngine.GameObject;
using GameUtils = CoreGame.GameUtils;

/// <summary>
/// Receives Common.ViewInterface callbacks; several of them (idle, walk, teleport, shove end, ride
/// end, evade, bonus, removed) have empty bodies.
/// </summary>
public class CharacterEffects : UseViewEffectsData, Common.ViewInterface
{
    /// <summary>
    /// GetAttackData picks among these: regular for PowerType.None, automatic for Automatic,
    /// powerup1 for Active at depth 0, and chainPowerup1 for deeper chain steps.
    /// </summary>
    public AttackData regular;
    public AttackData powerup1;
    public List<AttackData> chainPowerup1;
    public AttackData automatic;

    [Tooltip("Loaded when the unit is shoved")]
    public GameObject shoveEffect;

    /// <summary>
    /// Set in Start to the GameManager's AudioSource when a GameManager exists, otherwise to the
    /// one on the MainCamera-tagged object; stays unassigned if neither is found.
    /// </summary>
    private AudioSource audioSource;

    /// <summary>
    /// Set false in OnViewStart and true in OnViewDestroyed; an attacker's DoHit checks it on the
    /// target, so destroyed units get no new hit effect.
    /// </summary>
    public bool isDestroyed
    {
        get;
        private set;
    }

    /// <summary>
    /// Yellow at 70% alpha, passed to HintViewer.EnableSpotlight when the player's own unit charges
    /// an active power.
    /// </summary>
    public Color spotlightColor = new Color(1, 1, 0, 0.7f);
    
    /// <summary>
    /// OnViewStunnedBegin reads this from the target's component and falls back to "shove" when it
    /// is empty.
    /// </summary>
    private string shoveHUDEffect = "shove";
    /// <summary>
    /// Played from PostStart after a view start; deathFx is set in OnViewDestroyed.
    /// </summary>
    public string spawnFX = "spawn";
    public string deathFx = "die";
    
    /// <summary>
    /// Particles with duration longer than (or equal to) this will be
    /// treated as long particles vs regular ones.
    /// </summary>
    public float longParticleThreshold = 3.0f;
    /// <summary>
    /// When a unit stops attacking during the middle of a long particle
    /// it will attempt to cancel out the remaining of the long particle
    /// in this many seconds
    /// </summary>
    public float timeToCancelLongParticles = 1.0f;

    private AnimBridge animBridge;
    private Common.GameObject model;
    /// <summary>
    /// Projectile spawned but not yet released. SpawnProjectile returns early while this is set, so
    /// at most one is held at a time.
    /// </summary>
    private GameObject chargedProjectile;
    private string stunHUDEffect;
    /// <summary>
    /// Attacking value sampled in the last FixedUpdate, compared with the live value to form
    /// StartAttacking and StopAttacking.
    /// </summary>
    private bool prevAttacking;
    /// <summary>
    /// When set, PostStart restores the original materials before resetting effects.
    /// </summary>
    internal bool resetOriginalMaterialsOnPostStart;
    /// <summary>
    /// Set by OnViewStart and consumed by the next Update, so PostStart runs once per view start.
    /// </summary>
    private bool postStart;
    /// <summary>
    /// Particle systems from hit prefabs spawned by DoHit; stopped on interrupt and cleared when an
    /// attack starts or ends.
    /// </summary>
    private List<ParticleSystem> hitParticles = new List<ParticleSystem>();
    /// <summary>
    /// Instances from the latest DoGroundEffect call. The list is cleared at the start of each
    /// call, on deploy and after an interrupt, so an interrupt only reaches the newest set.
    /// </summary>
    private List<GameObject> groundEffects = new List<GameObject>();
    /// <summary>
    /// Targets that received currentHitEffect in DoHit; on interrupt that effect is removed from
    /// each one still alive. Cleared on deploy.
    /// </summary>
    private List<CharacterEffects> hitTargetsFx = new List<CharacterEffects>();
    /// <summary>
    /// Spawn counter whose parity chooses anchorAlt for odd spawns; reset to 0 by a deploy that
    /// carries the last flag.
    /// </summary>
    private int spawnedProjectiles = 0;

    /// <summary>
    /// Guards Start so OnViewStart can call it without repeating setup.
    /// </summary>
    private bool started;
    /// <summary>
    /// Name of the effect DoHit last put on a target, or empty when that target had no live
    /// CharacterEffects.
    /// </summary>
    private string currentHitEffect;

    private void Start()
    {
        if (!started)
        {
            if (GameManager.Instance)
            {
                audioSource = GameManager.Instance.GetComponent<AudioSource>();
            }
            else
            {
                GameObject cameraObject = GameObject.FindGameObjectWithTag("MainCamera");
                if (cameraObject)
                {
                    audioSource = cameraObject.GetComponent<AudioSource>();
                }
            }
            animBridge = GetComponent<AnimBridge>();
            started = true;
        }
    }
    
    private void Update()
    {
        if (postStart)
        {
            // PostStart runs before base.Update in this frame, and the flag is cleared so it
            // happens once.
            PostStart();
            postStart = false;
        }
        
        base.Update();

        // Walks backwards so RemoveAt does not shift entries not yet checked. Records whose fx the
        // viewEffect reports finished are dropped, so OnViewStatModifierEnd only sees effects
        // still listed as running.
        for (int i = hitEffects.Count - 1; i >= 0; --i)
        {
            if (viewEffect.finishedFx.Contains(hitEffects[i].fxName))
                hitEffects.RemoveAt(i);
        }
    }

    /// <summary>
    /// True while the live value is attacking but the last FixedUpdate sample was not;
    /// StopAttacking is the reverse. Both compare against the last physics step, not the last view
    /// event.
    /// </summary>
    private bool StartAttacking { get { return !prevAttacking && Attacking; } }
    private bool StopAttacking { get { return !Attacking && prevAttacking; } }
    private void FixedUpdate()
    {
        // Sampled once per physics step and mirrored onto the AnimBridge when one exists.
        prevAttacking = Attacking;
        if (animBridge)
            animBridge.Attacking = prevAttacking;
    }
    private void OnDestroy()
    {
        viewEffect.Dispose();
    }
    public void OnViewStart(Common.ViewEventArgs args)
    {
        // Start is called here so the audio source and AnimBridge are set before later view events
        // use them; the started flag keeps it from running twice.
        Start();
        
        isDestroyed = false;
        
        model = args.target;

        if (model != null && GameManager.Instance != null)
        {
            // Looked up by the model's stat name. The three hit effect names override those on the
            // AttackData fields, and the stun HUD key reuses the powerup hit name.
            Lanes.UnitData unitData = Lanes.Content.UnitsData[model.Stats.name];
            regular.HitEffect = unitData.regular_hit_fx;
            automatic.HitEffect = unitData.auto_hit_fx;
            powerup1.HitEffect = unitData.powerup_hit_fx;
            stunHUDEffect = unitData.powerup_hit_fx;
            
            Common.GameObject player = GameManager.Instance.GetPlayerInvoker();
            // Hero HUD icons belong only to the local player's units, so other units skip the
            // reset.
            if (model.type == Common.GameObjectType.Unit && model.owner == player.owner)
            {
                Hud_HeroDeploy heroButton = Hud_HeroDeploy.Get(model.unitType);
                if (heroButton != null)
                {
                    heroButton.setStunEffect(string.Empty, 0);
                    heroButton.setShoveEffect(string.Empty, 0);
                }
            }
        }

        postStart = true;
        // Resetting the sample means the first attacking frame after a restart counts as a new
        // attack.
        prevAttacking = false;
    }

    private void PostStart()
    {
        if (resetOriginalMaterialsOnPostStart)
            ResetOriginalMaterials();
        
        ResetFx();
        
        EffectName = spawnFX;
        StartPermanentEffect();
    }

    private struct HitEffect
    {
        public string fxName;
        public string powerId;
        public HitEffect(string fxName, string powerId)
        {
            this.fxName = fxName;
            this.powerId = powerId;
        }
    }

    /// <summary>
    /// Keeps track of which hit effect was put on this character by which
    /// powerId (powerId is an id tied to which skill was used).
    /// So we know which hit effect to remove when/if the skill ends
    /// (For example if the effect was from hero platform but only lasts X seconds)
    /// </summary>
    List<HitEffect> hitEffects = new List<HitEffect>();

    /// <summary>
    /// Called by an attacker's DoHit on this target. It sets the effect as the current EffectName
    /// and records which power applied it, so the effect can be removed when that power ends.
    /// </summary>
    internal void AddHitEffect(string fxName, string powerId)
    {
        EffectName = fxName;
        hitEffects.Add(new HitEffect(fxName, powerId));
    }

    public void OnViewStatModifierEnd(Common.ViewEventArgs args)
    {
        // An empty powerId removes nothing. The matching records stay in hitEffects until Update
        // sees their fx finished.
        if (!string.IsNullOrEmpty(args.powerId))
        {
            foreach (HitEffect fx in hitEffects.Where((hit) => { return hit.powerId == args.powerId; }))
                viewEffect.Remove(fx.fxName);
        }
    }

    public void OnViewIdle(Common.ViewEventArgs args)
    {
        
    }

    public void OnViewWalk(Common.ViewEventArgs args)
    {
    }

    public void OnViewTeleport(Common.ViewEventArgs args)
    {
    }

    private void DoGroundEffect(AttackData data, Common.ViewEventArgs args)
    {
        // Clearing only drops references; instances from the previous call are not destroyed here.
        groundEffects.Clear();
        if (data.groundEffect != null)
        {
            if (data.spawnGroundEffectOnAllTargets)
            {
                // Targets arrive as keys target0, target1, and so on, and the loop stops at the
                // first missing index. With target0 and target2 present, only target0 gets an
                // effect.
                for (int i=0;args.parameters.Keys.Contains("target"+i);++i)
                {
                    GameObject target = CoreGame.GameUtils.FindUnityGameObject((int)args.parameters["target" + i]);
                    Vector3 pos = target.transform.position;
                    // Rotated 180 degrees about Y when the view speed factor for the player's team
                    // is negative; otherwise it uses no rotation.
                    GameObject instance = Instantiate(data.groundEffect, pos,
                        Common.GameUtils.ViewSpeedFactor(model, GameManager.Instance.GetPlayerTeam()) >= 0
                            ? Quaternion.identity
                            : Quaternion.AngleAxis(180, Vector3.up)) as GameObject;
                    instance.name = gameObject.name + "'s " + data.groundEffect.name.Replace("(Clone)", string.Empty);
                    instance.transform.parent = target.transform;
                    groundEffects.Add(instance);
                }
            }
            else
            {
                // Default is the lane position from the event; Self and BestTarget override it
                // below.
                Vector3 pos = GameUtils.GetPosition(GameManager.Instance.Globals, args.position, args.lane);
                GameObject target = null;
            
                switch (data.spawnGroundEffectPosition)
                {
                    case AttackData.GroundEffectPosition.Position: break;
                    case AttackData.GroundEffectPosition.Self:
                        pos = transform.position;
                        target = gameObject;
                        break;
                    case AttackData.GroundEffectPosition.BestTarget:
                        if (args.target != null)
                        {
                            target = GameUtils.FindUnityGameObject(args.target.gameObjectId);
                        }
                        if (target)
                        {
                            pos = target.transform.position;
                        }
                        else
                        {
                            // With no target found, the event's lane x is kept but the depth (z)
                            // is taken from this unit.
                            pos.z = transform.position.z;
                        }
                        break;
                }
            
                GameObject instance = Instantiate(data.groundEffect, pos,
                    Common.GameUtils.ViewSpeedFactor(model, GameManager.Instance.GetPlayerTeam()) >= 0
                        ? Quaternion.identity
                        : Quaternion.AngleAxis(180, Vector3.up)) as GameObject;
                instance.name = gameObject.name + "'s " + data.groundEffect.name.Replace("(Clone)", string.Empty);
                // The effect is parented to its target only for active powers that have a target
                // and a positive elasticTarget parameter; otherwise it stays where it was spawned.
                if (args.powerType == Common.PowerType.Active && target != null && args.parameters["elasticTarget"] > 0)
                    instance.transform.parent = target.transform;
                groundEffects.Add(instance);
            }
        }
    }

    public void OnViewDeploy(Common.ViewEventArgs args)
    {
        hitTargetsFx.Clear();
        groundEffects.Clear();
    }

    public void OnViewCharge(Common.ViewEventArgs args)
    {
        // On the first charge of a new attack, old AnimBridge attack FX and tracked hit particles
        // are cleared.
        if (StartAttacking)
        {
            if (animBridge)
                animBridge.ClearAttackFX();
            hitParticles.Clear();
        }
        // Depth defaults to 0 when the event has no parameters or no depth key.
        int depth = args.parameters == null || !args.parameters.Keys.Contains("depth")
            ? 0
            : (int)args.parameters["depth"];
        AttackData data = GetAttackData(args.powerType, depth);
        if (data.spawnProjectileOnCharge)
        {
            // Charge-time projectiles are only for powers, not regular attacks, and need
            // projectile parameters in the unit's stats; the instance waits in chargedProjectile
            // for OnViewProjectile.
            if (args.powerType != PowerType.None && model.Stats.projectile_params != null)
            {
                SpawnProjectile(data, args);
            }
        }
        DoGroundEffect(data, args);
        if (!string.IsNullOrEmpty(data.chargeEffect))
        {
            EffectName = data.chargeEffect;
        }
        // Only the player's own team spotlights the unit, and only for active powers.
        if (model != null && model.team == GameUtils.GetPlayerTeam() && args.powerType == PowerType.Active)
        {
            GameObject unitObject = GameUtils.FindUnityGameObject(model.gameObjectId);
            
            HintViewer.EnableSpotlight(unitObject, spotlightColor);
        }
    }

    private AttackData GetAttackData(PowerType type, int depth=0)
    {
        if (type == PowerType.Automatic)
            return automatic;
        else if (type == PowerType.Active)
        {
            // Depth is clamped to 0..chainPowerup1.Count, so depth 0 uses powerup1 and depth d
            // uses chainPowerup1[d-1]. With three chain entries, depth 5 clamps to 3 and picks
            // chainPowerup1[2].
            depth = Math.Max(Math.Min(chainPowerup1.Count, depth), 0);
            return depth == 0 ? powerup1 : chainPowerup1[depth-1];
        }
        else if (type == PowerType.None)
            return regular;
        // Any other power type value gets no attack data.
        return null;
    }

    public void OnViewAttack(Common.ViewEventArgs args)
    {
        // Depth is resolved the same way as in OnViewCharge, so charge and hit use the same
        // AttackData.
        int depth = args.parameters == null || !args.parameters.Keys.Contains("depth")
            ? 0
            : (int)args.parameters["depth"];
        AttackData data = GetAttackData(args.powerType, depth);
        DoHit(data, args);
    }

    public void OnViewAttackIdle(Common.ViewEventArgs args)
    {
        // The interrupt flag counts only when it is present and non-zero.
        bool interrupt = args.parameters != null && args.parameters.ContainsKey("interrupt") && args.parameters["interrupt"] != 0;
        if (interrupt)
        {
            if (animBridge)
                animBridge.StopAttackFX();
            // Hit particles are combined with every particle system under each ground effect
            // (inactive children and the root's own included); Union removes duplicates.
            foreach (ParticleSystem particle in hitParticles.Union(groundEffects.SelectMany(fx => fx.GetComponentsInChildren<ParticleSystem>(true))).Union(groundEffects.SelectMany(fx => fx.GetComponents<ParticleSystem>())))
            {
                if (particle != null)
                {
                    // Looping is turned off and emission stopped. For a long particle, playback is
                    // sped up so its remaining duration plays out in about
                    // timeToCancelLongParticles seconds: duration 6, time 2 and a cancel time of 1
                    // give a speed of at least 4.
                    particle.loop = false;
                    particle.Stop();
                    if (timeToCancelLongParticles > 0 && particle.duration > longParticleThreshold)
                    {
                        particle.playbackSpeed = Math.Max(particle.playbackSpeed, ((particle.duration - particle.time) / timeToCancelLongParticles));
                    }
                }
            }
            hitParticles.Clear();
            groundEffects.Clear();
            if (!string.IsNullOrEmpty(currentHitEffect))
            {
                // The last applied hit effect is pulled from each target that got it; targets
                // destroyed since then compare equal to null and are skipped.
                foreach (var fx in hitTargetsFx.Where(fx => fx != null))
                {
                    fx.viewEffect.Remove(currentHitEffect);
                }
            }
        }
        // When an attack ends normally, only the tracking list and the AnimBridge attack FX are
        // cleared, and the particles are left to finish.
        if (StopAttacking)
        {
            hitParticles.Clear();
            if (animBridge)
                animBridge.ClearAttackFX();
        }
        CleanProjectile();
    }

    private void CleanProjectile()
    {
        // A held projectile is destroyed only once its ProjectileController is disabled; an
        // enabled one is left in place.
        if (chargedProjectile && !chargedProjectile.GetComponent<ProjectileController>().enabled)
        {
            DestroyProjectile();
        }
    }

    private void DoHit(AttackData data, Common.ViewEventArgs args)
    {
        GameObject target = GameUtils.FindUnityGameObject(args.target.gameObjectId);
        // Nothing happens when the target has no scene object.
        if (target == null)
            return;
            
        CharacterEffects targetFx = target.GetComponent<CharacterEffects>();

        if (data.hit != null)
        {
            // The target's named anchor is used when the target has CharacterEffects. Otherwise,
            // or when that anchor is missing, its root transform is used, raised 4 units on Y.
            Transform anchor = targetFx ? targetFx.GetAnchor(data.hitAnchor) : target.transform;
            if (anchor == null)
                anchor = target.transform;
            Vector3 pos = anchor.position;
            if (anchor == target.transform)
                pos += Vector3.up * 4;
            GameObject particle = Instantiate(data.hit, pos, Quaternion.identity) as GameObject;
            particle.transform.parent = anchor.transform;
            // The hit copies the anchor's local scale only when hitUseScale is set.
            particle.transform.localScale = data.hitUseScale? anchor.transform.localScale : Vector3.one;
            particle.name = "FX-Hit - " + data.hit;
            hitParticles.AddRange(particle.GetComponentsInChildren<ParticleSystem>(true));

            // Rotation-independent hits are unparented and get a Follow component pointed at the
            // anchor, so they no longer inherit its rotation through the hierarchy.
            if (data.hitRotationIndependent)
            {
                particle.transform.SetParent(null);
                NGUITools.AddMissingComponent<Follow>(particle).follow = anchor;
            }
        }
        if (data.hitSound != null)
        {
            // Plays nothing when the sound level is zero.
            if (SoundSettings.GetSoundLevel() > 0.0f)
            {
                audioSource.PlayOneShot(data.hitSound);
            }
        }
        // Reset first, so a hit on a target without live CharacterEffects leaves nothing for an
        // interrupt to remove.
        currentHitEffect = string.Empty;
        if (targetFx && !targetFx.isDestroyed)
        {
            // Falls back to the generic "hit" effect when the attack data names none.
            currentHitEffect = !string.IsNullOrEmpty(data.HitEffect) ? data.HitEffect : "hit";
            targetFx.AddHitEffect(currentHitEffect, args.powerId);
            hitTargetsFx.Add(targetFx);
        }
    }

    public void OnViewDestroyed(Common.ViewEventArgs args)
    {
        isDestroyed = true;
        // The 1f is passed to viewEffect.KillFx; afterwards every particle system, inactive ones
        // included, is stopped.
        viewEffect.KillFx(1f);
        foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>(true))
        {
            system.Stop();
        }
        // Clears the local player's hero HUD stun and shove icons, as OnViewStart does.
        if (model != null && model.type == GameObjectType.Unit && model.owner == GameManager.Instance.GetPlayerInvoker().owner)
        {
            Hud_HeroDeploy heroButton = Hud_HeroDeploy.Get(model.unitType);
            if (heroButton != null)
            {
                heroButton.setStunEffect(string.Empty, 0);
                heroButton.setShoveEffect(string.Empty, 0);
            }
        }
        
        EffectName = deathFx;
        
        // Any projectile still held in charge is destroyed together with the unit.
        DestroyProjectile();
    }

    public void OnViewStunnedBegin(Common.ViewEventArgs args)
    {
        // Shows a stun or shove icon with its duration on the local player's hero button. The HUD
        // key comes from the component on args.target and defaults to "shove" or "stun".
        if (model.type == GameObjectType.Unit && model.owner == GameManager.Instance.GetPlayerInvoker().owner)
        {
            Hud_HeroDeploy heroButton = Hud_HeroDeploy.Get(model.unitType);
            if (heroButton == null)
                return;

            GameObject target = GameUtils.FindUnityGameObject(args.target.gameObjectId);
            if (target == null)
                return;
                
            CharacterEffects targetFx = target.GetComponent<CharacterEffects>();
            if (targetFx == null)
                return;

            // A shove parameter above 0 selects the shove icon; time is the icon's duration.
            bool shove = args.parameters["shove"] > 0;
            float time = args.parameters["time"];
            if (shove)
            {
                string shoveHUD = !string.IsNullOrEmpty(targetFx.shoveHUDEffect)
                    ? targetFx.shoveHUDEffect
                    : "shove";
                heroButton.setShoveEffect(shoveHUD, time);
            }
            else
            {
                string stunHUD = !string.IsNullOrEmpty(targetFx.stunHUDEffect)
                    ? targetFx.stunHUDEffect
                    : "stun";
                heroButton.setStunEffect(stunHUD, time);
            }
        }
    }

    public void OnViewStunnedEnd(Common.ViewEventArgs args)
    {
        // Ending a stun clears both icons, whichever one was shown.
        if (model.type == GameObjectType.Unit && model.owner == GameManager.Instance.GetPlayerInvoker().owner)
        {
            Hud_HeroDeploy heroButton = Hud_HeroDeploy.Get(model.unitType);
            if (heroButton == null)
                return;
            heroButton.setStunEffect(string.Empty, 0);
            heroButton.setShoveEffect(string.Empty, 0);
        }
    }

    public void OnViewShovedBegin(Common.ViewEventArgs args)
    {
        if (shoveEffect != null)
        {
            // Spawned at the hit anchor and parented there, or, with no anchor, at this unit's x
            // and z with y fixed at 4; destroyed after the time parameter in seconds.
            GameObject effect = Instantiate(shoveEffect, anchorTargetHit != null
                    ? anchorTargetHit.transform.position
                    : new Vector3(transform.position.x, 4.0f, transform.position.z), Quaternion.identity) as GameObject;
            if (anchorTargetHit != null)
                effect.transform.SetParent(anchorTargetHit.transform);
            Destroy(effect, args.parameters["time"]);
        }
    }

    public void OnViewShovedEnd(Common.ViewEventArgs args)
    {

    }

    public void OnViewProjectile(Common.ViewEventArgs args)
    {
        int depth = args.parameters == null || !args.parameters.Keys.Contains("depth")
            ? 0
            : (int) args.parameters["depth"];
        AttackData data = GetAttackData(args.powerType, depth);
        DeployProjectile(data, args);
        // After deploying, a projectile whose controller is already disabled is cleaned up.
        CleanProjectile();
    }

    private void DeployProjectile(AttackData attackData, Common.ViewEventArgs args)
    {
        if (attackData.projectile == null) return;
        // Rewind playback spawns no projectiles.
        if (GameManager.Instance && GameManager.Instance.IsRewind())
            return;
        GameObject target = args.target == null
            ? null
            : GameUtils.FindUnityGameObject(args.target.gameObjectId);

        // Spawns a projectile unless one is already charged; either way chargedProjectile is the
        // instance configured below.
        SpawnProjectile(attackData, args, target);
        
        bool chain = args.parameters != null && args.parameters.ContainsKey("chain") &&
                     args.parameters["chain"] > 0;
        bool last = args.parameters != null && args.parameters.ContainsKey("last") &&
                    args.parameters["last"] > 0;
        // Without a scene target, the projectile aims at the event's lane and position instead.
        ProjectileData projectileData = target == null
            ? new ProjectileData(args, gameObject, args.lane, args.position)
            : new ProjectileData(args, gameObject, target, args.target);
        ProjectileController ctrl = chargedProjectile.GetComponent<ProjectileController>();
        ctrl.Setup(projectileData);
        // Outside a chain the reference is dropped and the controller keeps the projectile. Inside
        // a chain it is kept until the last step, so each step sets up the same instance again,
        // because SpawnProjectile returns early while it is held.
        if (!chain || (chain && last))
            chargedProjectile = null;
        // The last step resets alternation, so the next volley starts from the main anchor.
        if (last)
            spawnedProjectiles = 0;
    }

    void SpawnProjectile(AttackData attackData, ViewEventArgs args, GameObject target=null)
    {
        if (attackData.projectile == null) return;
        if (chargedProjectile != null) return;
        // Odd spawn counts use anchorAlt when it is set, then anchor, then this transform. Spawns
        // 0, 1, 2 therefore come from main, alt, main.
        Vector3 spawnPosition = (spawnedProjectiles % 2) == 1 && attackData.anchorAlt != null
            ? attackData.anchorAlt.position
            : attackData.anchor != null
                ? attackData.anchor.position
                : transform.position;
        spawnedProjectiles++;

        chargedProjectile =
            Instantiate(attackData.projectile, spawnPosition,
                transform.rotation) as GameObject;
        chargedProjectile.name = "Projectile " + attackData.projectile.name + " (" + gameObject.name + ")";
        chargedProjectile.AddComponent<ProjectileController>();

        if(target != null)
        {
            // MoveLocalPosition movers are capped at 0.8 of the x travel time: a distance of 10 at
            // speed 5 gives 0.8 × 10 / 5 = 1.6 seconds.
            float duration = 0.8f * Math.Abs(chargedProjectile.transform.position.x - target.transform.position.x)/args.parameters["speed"];
            foreach (MoveLocalPosition mover in chargedProjectile.GetComponentsInChildren<MoveLocalPosition>())
            {
                mover.duration = Mathf.Min(mover.duration, duration);
            }
        }
    }

    void DestroyProjectile()
    {
        if (chargedProjectile != null)
        {
            // The reference is cleared so SpawnProjectile can create a new one.
            Destroy(chargedProjectile);
            chargedProjectile = null;
        }
    }
    public void OnViewRideEnd(Common.ViewEventArgs args)
    {
        
    }
    public void OnViewEvadeBegin(Common.ViewEventArgs args)
    {
    }

    public void OnViewEvadeEnd(Common.ViewEventArgs args)
    {
    }

    public void OnViewBonusActivate(Common.ViewEventArgs args)
    {
    }

    public void OnRemoved()
    {
    }

    /// <summary>
    /// True when a model is bound and either its attack or its powerup component reports attacking;
    /// FixedUpdate samples it.
    /// </summary>
    public bool Attacking
    {
        get
        {
            return model != null
                   && ((model.AttackComponent != null &&
                        model.AttackComponent.Attacking) ||
                       (model.PowerupComponent != null &&
                        model.PowerupComponent.Attacking));
        }
    }
}
