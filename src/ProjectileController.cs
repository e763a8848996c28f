/*
 * Moves a projectile each frame toward its target's hit anchor, or toward a fixed lane point for
 * targetless shots. One projectile can fly a chain of legs queued through Setup. If a tracked
 * target dies or disappears mid-flight, the projectile keeps heading to the last known hit point.
 * On arrival, on overshoot, or after a lane's length of travel, it starts the next queued leg or
 * triggers AutoDestroyOnProjectileImpact. The component stays disabled until Setup enables it.
 */
using UnityEngine;
using InGame.View;
using System.Collections.Generic;
using Lanes;
using Messages;

/// <summary>
/// One flight leg. The first constructor tracks a target and snapshots its position; the second
/// aims at a lane point with no target (deliberateOrphan). The sign of speed is ignored because
/// Update uses its absolute value.
/// </summary>
class ProjectileData
{
	public float speed;
	public GameObject origin, target;
	public Common.GameObject gameTarget;
	public int lane;
	public float posx;
	public bool deliberateOrphan;
	public Vector3 targetPos;
	
	public ProjectileData(Common.ViewEventArgs args, GameObject origin, GameObject target, Common.GameObject gameTarget)
	{
		speed = args.parameters["speed"];
		this.origin = origin;
		lane = gameTarget.lane;
		posx = gameTarget.posx;
		this.target = target;
		this.gameTarget = gameTarget;
		deliberateOrphan = false;
		targetPos = target.transform.position;
	}

	public ProjectileData(Common.ViewEventArgs args, GameObject origin, int lane, float posx)
	{	
		this.speed = args.parameters["speed"];
		this.origin = origin;
		this.lane = lane;
		this.posx = posx;
		this.target = null;
		this.gameTarget = null;
		this.deliberateOrphan = true;
	}
}

class ProjectileController : MonoBehaviour
{
	List<ProjectileData> chainData;
	internal ProjectileData data;
	Vector3 initialPos;
	float maxDistance;
	bool started;
	/// <summary>
	/// Last known hit point. It is refreshed every frame while the target lives and followed once
	/// gotoDeadTargetPos latches.
	/// </summary>
	Vector3 deadTargetPos;
	bool gotoDeadTargetPos;

	void Awake()
	{
		// Stays off until Setup supplies data, so Update never runs with null data.
		enabled = false;
	}

	void Start()
	{
		started = true;
	}

	void Update()
	{
		Vector3 targetHitPos = GetTargetHitPos();
		Vector3 delta;
		// Latches on the first frame the target is lost. That frame steps toward the stored point
		// without arrival checks; later frames reach it through GetTargetHitPos.
		if (!gotoDeadTargetPos && !data.deliberateOrphan && IsOrphan())
		{
			gotoDeadTargetPos = true;
			var deltaTarget = deadTargetPos - transform.position;
			delta = deltaTarget.normalized * Mathf.Abs(data.speed) * Time.deltaTime;
		}
		else
		{
			var deltaTarget = targetHitPos - transform.position;
			delta = deltaTarget.normalized * Mathf.Abs(data.speed) * Time.deltaTime;
			
			// Arrival means within sqrt(0.5), about 0.71 units. If the next step would overshoot,
			// it is shortened to land exactly on the target; at speed 20 and 60 fps a step is
			// about 0.33.
			if (deltaTarget.sqrMagnitude < 0.5f)
			{
				StartDestroy ();
			}
			else if (delta.sqrMagnitude > deltaTarget.sqrMagnitude)
			{
				delta = deltaTarget;
				StartDestroy ();
			}
			else
			{
				var travelled = transform.position - initialPos;
				// Range is measured from where the current leg began and is capped at the lane
				// length.
				if (travelled.sqrMagnitude > maxDistance*maxDistance)
				{
					StartDestroy();
				}
			}
		}
		var toDest = transform.position + delta;
		transform.LookAt(toDest);
		if (!IsOrphan())
		{
			// The fallback point is only refreshed while the target still lives.
			deadTargetPos = targetHitPos;
		}
		transform.position = toDest;
	}

	bool IsOrphan()
	{
		return (data.target == null || data.gameTarget.health <= 0);
	}

	void StartDestroy()
	{
		if (chainData != null && chainData.Count > 0)
		{
			// Clearing data first makes Setup treat the next entry as current rather than queueing
			// it again; the next leg tracks its own target, whether or not the last one died.
			data = null;
			gotoDeadTargetPos = false;
			Setup (chainData [0]);
			chainData.RemoveAt (0);
		}
		else
		{
			var autoDestroy = NGUITools.AddMissingComponent<AutoDestroyOnProjectileImpact>(gameObject);
			autoDestroy.OnImpact ();
		}
	}

	Vector3 GetTargetHitPos()
	{
		var globals = GameManager.Instance.Globals;
		if (gotoDeadTargetPos)
			return deadTargetPos;

		if (data.deliberateOrphan)
			return CoreGame.GameUtils.GetPosition(globals, data.posx, data.lane);
		
		if (IsOrphan())
			return transform.position + transform.forward*globals.laneLength;

        CharacterEffects targetEffects = data.target.GetComponent<CharacterEffects>();
        if(targetEffects != null && targetEffects.anchorTargetHit != null)
            return targetEffects.anchorTargetHit.position;

        return data.target.transform.position;
	}

	public void Setup(ProjectileData data)
	{
		// Setup can run before Unity calls Start; the started flag keeps Start from being rerun on
		// later calls.
		if (!started) Start ();

		// The first call sets the current leg, and later calls append to the chain, which
		// StartDestroy consumes oldest first.
		if (this.data == null)
		{
			this.data = data;
		}
		else
		{
			if (chainData == null)
				chainData = new List<ProjectileData>();
			chainData.Add(data);
		}

		// The fallback is seeded from the passed leg: its hit anchor if the target lives,
		// otherwise its lane position.
		if (data.target && data.gameTarget.health > 0)
		{
			CharacterEffects effects = data.target.GetComponent<CharacterEffects>();
			deadTargetPos = effects != null && effects.anchorTargetHit != null ? effects.anchorTargetHit.position : data.target.transform.position;
		}
		else
		{
			deadTargetPos = CoreGame.GameUtils.GetPosition(GameManager.Instance.Globals, data.posx, data.lane);
		}
		
		enabled = true;
		// Reset on every Setup, so each leg's range counts from where that leg starts.
		initialPos = transform.position;
		maxDistance = GameManager.Instance.Globals.laneLength;
	}
}
