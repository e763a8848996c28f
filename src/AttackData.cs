/*
 * Serializable set of presentation settings for one attack. It holds charge and hit effects,
 * anchors, sounds, projectile and ground-effect prefabs, and two enums: one picks which anchor a
 * hit attaches to, the other where a ground effect spawns.
 */
using System;
using Lanes;
using UnityEngine;

[Serializable]
public class AttackData
{
	public string chargeEffect;
	public HitAnchor hitAnchor;
	public bool hitUseScale;
	public bool hitRotationIndependent;
	public AudioClip hitSound;

	[ReadOnly]
	[Comment("From metacontent")]
	public string HitEffect;
	public GameObject hit;
	public GameObject projectile; 
	public GameObject groundEffect;
	public bool spawnGroundEffectOnAllTargets;
	public bool spawnProjectileOnCharge = true;
	/// <summary>
	/// New instances place the ground effect at the best target unless the inspector sets another
	/// choice.
	/// </summary>
	public GroundEffectPosition spawnGroundEffectPosition = GroundEffectPosition.BestTarget;
	public Transform anchor;
	public Transform anchorAlt;
	public AudioClip projectileSound;

	public enum HitAnchor
	{
		AnchorHit,
		AnchorFX,
		AnchorHead,
		AnchorExtra
	}

	public enum GroundEffectPosition
	{
		Self,
		Position,
		BestTarget
	}
}
