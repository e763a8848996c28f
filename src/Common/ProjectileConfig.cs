/*
 * Carries the settings for one projectile launch as a value type.
 */
using System.Collections.Generic;
using Messages;

namespace Common
{

	public struct ProjectileConfig
	{
		public int id;
		public string powerId;
		public ProjectileParams parameters;
		public HitParams hitParams;
		public float startPos;
		public float targetPos;
		public bool shoveToTarget;
		public float shoveTarget;
		public int targetLane;
		public GameObject target;
		public PowerType powerType;
		public List<string> statModifiers;
		public Influence influence;
		public float reach;

		/// <summary>
		/// A set target wins: impact point and lane follow its current position; otherwise
		/// targetPos and targetLane are used.
		/// </summary>
		public float ImpactPosition {
			get {
				return target != null ? target.posx : targetPos;
			}
		}

		public int ImpactLane {
			get {
				return target != null ? target.lane : targetLane;
			}
		}
	}

}
