/*
 * Shows power hints for the local player's unit. On Start, a unit owned by the player invoker's
 * owner instantiates one hint visual per HintData entry, and only the viewer made current by
 * StartHint updates them in LateUpdate. Each frame takes either the charging power's deploy
 * targets or a predicted set, picks a color from mana progress, then places, sizes and turns each
 * hint by its base type, springing toward the new pose unless just enabled. Hints flagged for
 * closest targets are paired greedily by distance, and targeted minions or towers are marked
 * through SetTargetState until RestoreTargets clears them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class HintViewer : MonoBehaviour {
	/// <summary>
	/// Lifts hint positions and look-at points in world y; added in the Self branch, SetupArea,
	/// TargetPosition and LookAtFrom.
	/// </summary>
	private const float VERTICAL_OFFSET = 0.3f;
	/// <summary>
	/// Strength passed to NGUIMath.SpringLerp for hint positions; higher values close more of the
	/// gap each frame.
	/// </summary>
	private const float LERP_STRENGTH = 20f;
	private const float LERP_ROTATE_STRENGTH = 20f;

	/// <summary>
	/// At most one viewer drives hints at a time: StartHint sets it, EndHint and DisableAnyHint
	/// clear it, and LateUpdate on any other instance returns at once.
	/// </summary>
	private static HintViewer currentHintViewer;
	/// <summary>
	/// Shared by all viewers; EnableSpotlight and DisableAnyHint reach it through its
	/// SpotlightController and do nothing if either is missing.
	/// </summary>
	private static Projector spotlightProjector;

	/// <summary>
	/// Expects a non-null projector, since it is disabled right away.
	/// </summary>
	public static void SetSpotlight(Projector projector) {
		spotlightProjector = projector;
		spotlightProjector.enabled = false;
	}

	public static void EnableSpotlight(GameObject targetObj, Color color) {
		if (spotlightProjector) {
			var controller = spotlightProjector.GetComponent<SpotlightController>();
			if (controller) {
				controller.EnableSpotlight(targetObj, color);
			}
		}
	}

	/// <summary>
	/// Ending the current hint also clears that viewer's target marks before the spotlight is
	/// turned off.
	/// </summary>
	public static void DisableAnyHint() {
		if (currentHintViewer) {
			currentHintViewer.EndHint();
		}
		if (spotlightProjector) {
			var controller = spotlightProjector.GetComponent<SpotlightController>();
			if (controller) {
				controller.DisableSpotlight();
			}
		}

		currentHintViewer = null;
	}

	/// <summary>
	/// Chooses which branch of LateUpdate places, sizes and turns a hint.
	/// </summary>
	public enum HintBaseType {
		Self,
		Area,
		AreaInOtherLane,
		BestTarget,
		BestTargetAndProjectileArea,
		Destination
	}

	/// <summary>
	/// Runtime state of one instantiated hint visual, with its flags copied from the HintData it
	/// was built from.
	/// </summary>
	private class HintBase {
		public HintSvgController svgController;
		public Projector projector;
		public GameObject visualObj;
		public HintBaseType hintBaseType;
		public bool lookAtTarget;
		public bool correctZ;
		public bool useManaColor;
		public bool freezeDuringPowerup;
		public bool closestMultipleBestTarget;
		public float defaultRadius;
		/// <summary>
		/// The prefab projector's orthographicSize, or 1 without a projector. Radii are divided by
		/// it, so a prefab size of 2 and a defaultRadius of 3 give a size of 1.5.
		/// </summary>
		public float originalRadius;

		public HintBase (GameObject visualObj, HintBaseType hintBaseType, Common.UnitType unitType, HintData data) {
			this.visualObj = visualObj;
			this.hintBaseType = hintBaseType;
			this.lookAtTarget = data.lookAtTarget;
			this.correctZ = data.correctZIfNoTarget;
			this.defaultRadius = data.defaultRadius;
			this.useManaColor = data.useManaColor;
			this.freezeDuringPowerup = data.freezeDuringPowerup;
			this.closestMultipleBestTarget = data.closestMultipleBestTarget;

			var projectors = visualObj.GetComponentsInChildren<Projector> (true);
			// First projector among children, inactive ones included, or null. The sizing code
			// writes projector.orthographicSize without a null check, so every hint type that gets
			// sized needs a projector in its prefab.
			projector = projectors.Count() > 0 ? projectors [0] : null;
			if (projector) {
				projector.material = UnityEngine.Object.Instantiate (projector.material) as Material; //we copy the material of the prefab so we can change its color
				originalRadius = projector.orthographicSize;
			} else {
				originalRadius = 1f;
			}

			// The SVG controller is optional; when present it is told the unit type and recolored
			// each frame.
			svgController = visualObj.GetComponent<HintSvgController> ();
			if (svgController) {
				svgController.unitType = unitType;
			}
		}
	}

	/// <summary>
	/// Inspector settings for one hint; Start builds one HintBase from each entry in hintsTypes.
	/// </summary>
	[System.Serializable]
	public class HintData {
		public string imageName;
		public HintBaseType type;
		/// <summary>
		/// A positive value takes precedence over the power's radius in every sizing branch.
		/// </summary>
		[Tooltip("Radius of the hint (0 = use area of attack or keep prefab defaults)")]
		public float defaultRadius;
		public bool lookAtTarget = true;
		[Tooltip("When not locked in a target, and in same lane, set z to unit's z")]
		public bool correctZIfNoTarget = true;
		[Tooltip("Use mana charge color")]
		public bool useManaColor = true;
		[Tooltip("Do not update position while powerup is deploying")]
		public bool freezeDuringPowerup = true;
		[Tooltip("Make multiple BestTarget or BestTargetProjectile go to their closest target instead of their order")]
		public bool closestMultipleBestTarget = true;
	}

	/// <summary>
	/// Selects which objects LateUpdate marks as targets when ShowTargets is set.
	/// </summary>
	public enum HintTargetBehavior {
		None,
		Targets,
		ProjectileTargets,
		Self,
		TargetsOnDestination,
		BestTarget,
		WorstTarget
	}


	// Variables
	private ModelConnection modelConnection;	// Owner of the view
	/// <summary>
	/// Read from ModelConnection in Start; SetModel can replace it afterwards.
	/// </summary>
	private Common.GameObject model;					// Model

	// Public
	[Tooltip("Set a minimum hint radius for when this unit is targetted")]
	public float minimumTargettedRadius;
	public HintData[] hintsTypes;				// All the hint types
	public HintTargetBehavior hintTargetBehavior = HintTargetBehavior.Targets;

	//states
	Color hintColor;
	/// <summary>
	/// Set by OnEnable and StartHint. While true, hints snap to their new position and rotation
	/// instead of springing; it is cleared once per frame after placement, only on frames past the
	/// early return.
	/// </summary>
	bool justEnabled = false;
	/// <summary>
	/// Filled once in Start and destroyed in OnDestroy.
	/// </summary>
	List<HintBase> hint0 = new List<HintBase>(); //hint0 lane hints
	/// <summary>
	/// Objects currently marked, kept so their marks can be disabled once they drop out of the
	/// target set.
	/// </summary>
	List<Common.GameObject> curTargets = new List<Common.GameObject>();

	/// <summary>
	/// Hints are built only when the model is a Unit owned by the player invoker's owner. Otherwise
	/// hint0 stays empty and LateUpdate places nothing. CreateHint reads model.unitType, so model
	/// must be set first.
	/// </summary>
	private void Start () {
		modelConnection = GetComponentInChildren<ModelConnection>();
		model = modelConnection.model;
		if (model!=null && model.type == Common.GameObjectType.Unit && model.owner == GameManager.Instance.GetPlayerInvoker().owner){
			if (hintsTypes!=null) {
				foreach(var data in hintsTypes) {
					var hint = CreateHint (data, "selected");
					if (hint!=null) {
						hint0.Add(hint);
					}
				}
			}
		}
	}

	public void SetModel(Common.GameObject model) {
		this.model = model;
	}

	/// <summary>
	/// Hint visuals are instantiated without a parent, so they would outlive this object unless
	/// destroyed here.
	/// </summary>
	void OnDestroy () {
		foreach (var hint in hint0) {
			Destroy (hint.visualObj);
		}
	}

	void OnEnable(){
		justEnabled = true;
	}

	void LateUpdate() {
		// Disable if it is not the current hint
		if (currentHintViewer != this) {
			return;
		}

		var gameManager = GameManager.Instance;

		// Powerup check
		var playerMana = gameManager.GetPlayerMana();
		// Mana needed for this unit type's power; compared with the player's mana to choose the
		// hint color.
		var playerPowerupMana = gameManager.GetPowerupMana(model.unitType);

		// Update targets
		var powerupComponent = model.PowerupComponent;
		var powerup = powerupComponent.GetActivePowerup();

		IEnumerable<Common.GameObject> targets;
		// While charging, the component's real deploy targets are used. Otherwise the targets are
		// predicted from the unit's current position, lane and speed.
		if (powerupComponent.Charging) {
			// Charging - Get real targets from powerup component
			targets = powerupComponent.GetDeployTargets();
		} else {
			// Not charging - Predict what the next powerup will have for targets
			targets = powerupComponent.PredictDeployTargets(Common.PowerType.Active, 
				model.posx, model.lane, model.Stats.speed);
		}

		// No targets gives the no-target color. Otherwise, with 30 mana out of 60 needed, the
		// charging gradient is evaluated at 0.5; with enough mana, the charged color is used.
		hintColor = !targets.Any() ? ViewEffectsData.ColorData.HintNoTargetsColor : (playerMana < playerPowerupMana) ?
			ViewEffectsData.ColorData.HintChargingColor.Evaluate(playerMana / playerPowerupMana) :
			ViewEffectsData.ColorData.HintChargedColor;

		// Setup hints
		int targetNum = 0;
		// Hints flagged closestMultipleBestTarget are collected here and placed together after the
		// loop, rather than each taking its own target by index.
		List<MultipleBestTarget> multipleBestTargets = new List<MultipleBestTarget>();
		foreach (var hint in hint0) { //default to hint0 because palette-swapped textures
			var color = hint.useManaColor ? hintColor : ViewEffectsData.ColorData.HintDefaultColor;

			if (hint.svgController) {
				hint.svgController.SetColor(color);
			}
			if (hint.projector) {
				hint.projector.material.color = color;
			}

			// With an elastic target, hints keep updating while the power launches.
			bool elasticTarget = (powerup.influence.flags & Common.InfluenceFlags.ElasticTarget) != 0;
			// Freezes a hint only while the active power halts the unit, unless it is elastic and
			// launching. The continue skips placement, but color has already been applied.
			if (hint.freezeDuringPowerup && powerupComponent.Halting && 
				(!elasticTarget || !powerupComponent.Launching) &&
				powerupComponent.CurrentPowerup == Common.PowerType.Active) {
				// Do not update
				continue;
			}

			switch (hint.hintBaseType) {
			// Sits on the unit, raised by the vertical offset, and faces the first target when
			// lookAtTarget is set.
			case HintBaseType.Self:
				var position = transform.position;
				position.y += VERTICAL_OFFSET;
				hint.visualObj.transform.position = position;
				if (hint.defaultRadius > 0) {
					hint.projector.orthographicSize = hint.defaultRadius / hint.originalRadius;
				} else {
					// With no defaultRadius, the size is set to originalRadius itself rather than
					// to a ratio.
					hint.projector.orthographicSize = hint.originalRadius;
				}

				var target = targets != null && targets.Any() ? targets.First () : null;
				var targetGO = target != null ? CoreGame.GameUtils.FindUnityGameObject(target.gameObjectId) : null;
				// A null origin makes LookAtFrom face along x from this transform, ignoring any
				// target.
				var rot = LookAtFrom (hint.lookAtTarget ? gameObject : null, targetGO);
				hint.visualObj.transform.rotation = justEnabled ? rot : InterpolatedAngleRotation (hint, rot);
				hint.visualObj.transform.position = position;
				break;
			case HintBaseType.Area:
				SetupArea (hint, model.lane, powerup, powerupComponent, targets, elasticTarget);
				break;
			case HintBaseType.AreaInOtherLane:
				// With lanes 0 and 1, this places the area in the lane the unit is not in.
				SetupArea (hint, (model.lane + 1) % 2, powerup, powerupComponent, targets, elasticTarget);
				break;
			case HintBaseType.BestTarget:
				float targetPos;
				int targetLane;
				UnityEngine.GameObject targetGO2;
				bool found;
				// targetNum picks the nth target, so the first such hint takes the first target,
				// the second takes the second, and so on.
				var newPos = TargetPosition (hint, targetNum, powerup, targets, out targetPos, out targetLane, out targetGO2, out found);
				float radius = powerup.influence.radius;
				if (!hint.closestMultipleBestTarget) {
					MoveHint (hint, targetGO2, newPos, radius);
				} else {
					multipleBestTargets.Add (new MultipleBestTarget (hint, targetGO2, newPos, radius, found));
				}

				// The index is shared with BestTargetAndProjectileArea hints, so both types draw
				// from one sequence of targets.
				++targetNum;
				break;
			case HintBaseType.BestTargetAndProjectileArea:
				float targetPos2;
				int targetLane2;
				UnityEngine.GameObject targetGO3;
				bool found2;
				var pos2 = TargetPosition (hint, targetNum, powerup, targets, out targetPos2, out targetLane2, out targetGO3, out found2);
				// Both values fall back to 0 without a projectile influence; a radius of 0 lets
				// MoveHint use its other sizing rules.
				float influenceDist = powerup.projectile_influence != null ? powerup.projectile_influence.distance : 0;
				float influenceRad = powerup.projectile_influence != null ? powerup.projectile_influence.radius : 0;

				// For a target at posx 10 and a distance of 2, a speed factor of 1 gives posx 12
				// and a factor of -1 gives 8.
				if ((powerup.projectile_influence != null) && (influenceDist != 0))
				{
					// Only the x-axis is considered affected by the change in distance - don't touch y & z axis
					Vector3 mod = gameManager.Globals.GetPosition( (targetPos2 + Common.GameUtils.SpeedFactor(model) * influenceDist), targetLane2);
					pos2.x = mod.x;
				}

				if (!hint.closestMultipleBestTarget) {
					MoveHint (hint, targetGO3, pos2, influenceRad);
				} else {
					multipleBestTargets.Add (new MultipleBestTarget (hint, targetGO3, pos2, influenceRad, found2));
				}

				++targetNum;
				break;
			case HintBaseType.Destination:
				// The destination is computed from the power's parameters. The hint sits at the
				// influence distance beyond it, in the destination's lane.
				var parameters = Common.ContentParser.ParseDestinationParameters(powerup.parameters);
				var destination = Common.DestinationUtils.CalculateDestination(gameManager.Globals, parameters, model);

				float destDistance = powerup.influence.distance;
				var destPos = gameManager.Globals.GetPosition(
					destination.posx + Common.GameUtils.SpeedFactor(model) * destDistance, destination.lane);

				// In the unit's own lane, z follows the unit instead of the lane's z.
				if (destination.lane == model.lane && hint.correctZ) {
					destPos.z = transform.position.z;
				}

				float destRadius = powerup.influence.radius;
				if (hint.defaultRadius > 0) {
					hint.projector.orthographicSize = hint.defaultRadius / hint.originalRadius;
				} else if(destRadius>0) {
					hint.projector.orthographicSize = destRadius / hint.originalRadius;
				} else {
					hint.projector.orthographicSize = hint.originalRadius;
				}
				// Snaps on the first frame and springs afterwards; rotation is left unchanged for
				// this type.
				hint.visualObj.transform.position = justEnabled ? destPos :
					NGUIMath.SpringLerp (hint.visualObj.transform.position, destPos, LERP_STRENGTH, Time.deltaTime);
				break;
			}
		}

		//sort multipleBestTargets
		if (multipleBestTargets.Count > 0) {
			// MoveMultipleBestTargets removes every paired entry from this list and resets found,
			// so the entries left here are hints that got no target, and they are hidden.
			if (multipleBestTargets.Any (m => m.found)) {
				MoveMultipleBestTargets (multipleBestTargets);
				foreach (var mbt in multipleBestTargets.Where (m => !m.found)) {
					mbt.hint.visualObj.SetActive (false);
				}
			} else { // Nothing found, just lerp to default positions
				// When no hint found a target, only the first stays visible and the rest are
				// hidden. None of them is moved in this branch.
				bool setActive = true;
				foreach (var mbt in multipleBestTargets.Where (m => !m.found)) {
					mbt.hint.visualObj.SetActive (setActive);
					setActive = false;
				}
			}
		}

		// Cleared only here, so a viewer that returns early keeps snapping on its first frame as
		// current.
		justEnabled = false;

		// When ShowTargets is false, any marks left from earlier frames are cleared every frame.
		if (ShowTargets) {
			switch (hintTargetBehavior) {
			case HintTargetBehavior.None:
				RestoreTargets ();
				break;
			case HintTargetBehavior.Targets:
				UpdateTargets (targets);
				break;
			case HintTargetBehavior.ProjectileTargets:
				// Predicts from the first target's position. The unit's speed is given the sign of
				// the direction toward that target, so a target at posx 12 and a unit at 5 give
				// +speed.
				var firstTarget = targets.FirstOrDefault ();
				if (firstTarget != null) {
					var newTargets = powerupComponent.PredictDeployTargets (Common.PowerType.Active,
						                 firstTarget.posx, firstTarget.lane, 
						                 System.Math.Sign (firstTarget.posx - model.posx) * model.Stats.speed,
						                 true);
					UpdateTargets (newTargets);
				} else {
					RestoreTargets ();
				}
				break;
			case HintTargetBehavior.Self:
				UpdateTargets (new [] { model });
				break;
			// Marks what the power would hit if deployed at its computed destination.
			case HintTargetBehavior.TargetsOnDestination:
				var destination = Common.DestinationUtils.CalculateDestination (gameManager.Globals,
					                  Common.ContentParser.ParseDestinationParameters (powerup.parameters), model);
				var newTargets2 = powerupComponent.PredictDeployTargets(Common.PowerType.Active,
					                  destination.posx, destination.lane,
					                  model.Stats.speed);
				UpdateTargets (newTargets2);
				break;
			case HintTargetBehavior.BestTarget:
				// Marks only the first target, or clears all marks when there is none.
				var target = targets.FirstOrDefault ();
				UpdateTargets (target == null? new Common.GameObject[]{ } : new [] {target});
				break;
			case HintTargetBehavior.WorstTarget:
				// Marks only the last target in the sequence.
				var worstTarget = targets.LastOrDefault ();
				UpdateTargets (worstTarget == null? new Common.GameObject[]{ } : new [] {worstTarget});
				break;
			}
		} else {
			RestoreTargets ();
		}
	}

	/// <summary>
	/// Position on the ground plane (x, z), used by FindClosest to measure squared distances.
	/// </summary>
	internal interface WithPosition2D {
		Vector2 Position2D { get; }
	}

	private class MultipleBestTarget : WithPosition2D {
		internal HintBase hint;
		internal GameObject targetGO;
		internal Vector3 newPos;
		internal float radius;
		internal bool found;

		internal MultipleBestTarget (HintBase hint, GameObject targetGO, Vector3 newPos, float radius, bool found) {
			this.hint = hint;
			this.targetGO = targetGO;
			this.newPos = newPos;
			this.radius = radius;
			this.found = found;
		}

		/// <summary>
		/// Measured from where the hint visual is now, not from newPos, so pairing favors short
		/// moves.
		/// </summary>
		public Vector2 Position2D {
			get {
				var pos = hint.visualObj.transform.position;
				return new Vector2 (pos.x, hint.visualObj.transform.position.z);
			}
		}
	}
	private class Target : WithPosition2D {
		internal Vector3 newPos;
		internal GameObject targetGO;

		internal Target (Vector3 newPos, GameObject targetGO) {
			this.newPos = newPos;
			this.targetGO = targetGO;
		}

		/// <summary>
		/// Measured from the target's hint position.
		/// </summary>
		public Vector2 Position2D {
			get {
				return new Vector2 (newPos.x, newPos.z);
			}
		}
	}

	/// <summary>
	/// One proposed pairing of a hint and a target, ranked by squared distance.
	/// </summary>
	private struct DesireMove {
		internal MultipleBestTarget hint;
		internal Target target;
		internal float sqrMagnitude;

		internal DesireMove(MultipleBestTarget hint, Target target, float sqrMagnitude) {
			this.hint = hint;
			this.target = target;
			this.sqrMagnitude = sqrMagnitude;
		}
	}

	/// <summary>
	/// Greedy matching. In each round, every target proposes its nearest hint and every hint its
	/// nearest target; proposals are taken shortest first, skipping any whose hint or target is
	/// already paired. Each round pairs at least one, so the loop ends. With hints at x 0 and 10
	/// and targets at 1 and 9, the pairs are 0 with 1 and 10 with 9. Paired hints are removed from
	/// the caller's list.
	/// </summary>
	void MoveMultipleBestTargets(List<MultipleBestTarget> multipleBestTargets) {
		var targets = multipleBestTargets.Where (m => m.found).Select (m => new Target (m.newPos, m.targetGO)).ToList ();
		var desires = new List<DesireMove> ();

		//mark all as not found again
		multipleBestTargets.ForEach (m => m.found = false);

		while (targets.Count > 0 && multipleBestTargets.Count > 0) {
			// First found the closest pairs possible to have desires
			desires.Clear ();
			// Proposals are made in both directions so that a one-sided nearest choice can still
			// win.
			FindClosest<Target, MultipleBestTarget> (targets, multipleBestTargets, desires, (t,h,d) => new DesireMove(h, t, d));
			FindClosest<MultipleBestTarget, Target> (multipleBestTargets, targets, desires, (h,t,d) => new DesireMove(h, t, d));

			// Actually resolve movements of the ones that most want to be together, leaving the rest to have to search again on next while() loop iteration
			foreach (var desire in desires.OrderBy (d => d.sqrMagnitude)) {
				//do not move if one of the two has already been moved
				if (!targets.Contains (desire.target) || !multipleBestTargets.Contains (desire.hint)) {
					continue;
				}
				// The hint is moved to the chosen target and both are taken out of the next round.
				desire.hint.found = true;
				MoveHint (desire.hint.hint, desire.target.targetGO, desire.target.newPos, desire.hint.radius);
				// No longer need to check for these gameobjects
				targets.Remove (desire.target);
				multipleBestTargets.Remove (desire.hint);

				if (targets.Count == 0 || multipleBestTargets.Count == 0) {
					break;
				}
			}
		}

		// Return back to found = false so the rest of the code can handle it properly
		multipleBestTargets.ForEach (m => m.found = false);
	}

	/// <summary>
	/// Requires a non-empty bList; the caller's loop guarantees it. Because the comparison is
	/// strict, ties keep the earlier element.
	/// </summary>
	static void FindClosest<A,B>(List<A> aList, List<B> bList, List<DesireMove> desires, System.Func<A,B,float,DesireMove> constructor) where A:WithPosition2D where B:WithPosition2D {
		foreach (var a in aList) {
			//find closest
			var closestB = bList [0];
			float closestSqrMagnitude = (a.Position2D - closestB.Position2D).sqrMagnitude;
			foreach (var b in bList) {
				float newClosestSqrMagnitude = (a.Position2D - b.Position2D).sqrMagnitude;
				if (newClosestSqrMagnitude < closestSqrMagnitude) {
					closestB = b;
					closestSqrMagnitude = newClosestSqrMagnitude;
				}
			}
			//add to desires
			desires.Add( constructor(a, closestB, closestSqrMagnitude) );
		}
	}

	// Returns final position (or desired format position)
	Vector3 MoveHint (HintBase hint, GameObject targetGO, Vector3 newPos, float radius) {
		// Shows the hint and sizes it from defaultRadius, then the given radius, then
		// originalRadius. A targeted object's minimumTargettedRadius can only enlarge the result;
		// it is compared with the size directly, so a size of 1.5 and a minimum of 2 give 2.
		hint.visualObj.gameObject.SetActive(true);

		if(hint.defaultRadius > 0) {
			hint.projector.orthographicSize = hint.defaultRadius / hint.originalRadius;
		} else if (radius > 0) {
			hint.projector.orthographicSize = radius / hint.originalRadius;
		} else {
			hint.projector.orthographicSize = hint.originalRadius;
		}

		//increase size if targettting a unity object that wants a bigger hint
		if (targetGO != null) {
			var hintViewer = targetGO.GetComponent<HintViewer> ();
			if (hintViewer != null && hintViewer.minimumTargettedRadius > 0) {
				hint.projector.orthographicSize = Mathf.Max (hint.projector.orthographicSize, hintViewer.minimumTargettedRadius);
			}
		}

		var rot = LookAtFrom (hint.lookAtTarget ? gameObject : null, targetGO);
		hint.visualObj.transform.rotation = justEnabled ? rot : InterpolatedAngleRotation (hint, rot);
		hint.visualObj.transform.position = justEnabled ? newPos : NGUIMath.SpringLerp (hint.visualObj.transform.position, newPos, LERP_STRENGTH, Time.deltaTime);

		return newPos;
	}

	/// <summary>
	/// Springs only the yaw. The result is a pure rotation about the up axis, so any pitch from
	/// LookAtFrom is dropped after the first frame. Angles are unwrapped to take the short way:
	/// from 350 to 10, a becomes -10 and the spring runs from -10 to 10.
	/// </summary>
	static Quaternion InterpolatedAngleRotation (HintBase hint, Quaternion rot) {
		var targetRot = hint.visualObj.transform.rotation;

		var eulerAngles = targetRot.eulerAngles;
		float a = Mathf.Clamp (eulerAngles.y, 0f, 360f);
		float b = Mathf.Clamp (rot.eulerAngles.y, 0f, 360f);
		if (Mathf.Abs (a - b) > 180f) {
			if (a > b) {
				a -= 360f;	
			} else {
				b -= 360f;
			}
		}

		float value = NGUIMath.SpringLerp (a, b, LERP_ROTATE_STRENGTH, Time.deltaTime);
		return Quaternion.AngleAxis (value, Vector3.up);
	}

	/// <summary>
	/// With no origin, looks from this transform along x scaled by the view speed factor. With an
	/// origin and a target at a different position, it faces the target; otherwise it faces along x
	/// from the origin. The raised look-at point gives the rotation a slight pitch.
	/// </summary>
	Quaternion LookAtFrom(GameObject from, GameObject to) {
        int speedFactor = Common.GameUtils.ViewSpeedFactor(model, GameManager.Instance.GetPlayerTeam());
		var lookAt = from != null ? (to != null && from.transform.position != to.transform.position ?
			to.transform.position : from.transform.position + Vector3.right * speedFactor) : transform.position + Vector3.right * speedFactor;
		
		lookAt.y += VERTICAL_OFFSET;
		return from == null ? Quaternion.LookRotation (lookAt - transform.position, Vector3.up) :
			Quaternion.LookRotation (lookAt - from.transform.position, Vector3.up);
	}

	/// <summary>
	/// Places an area hint at the unit's posx plus the speed factor times the influence distance,
	/// in the given lane. With an elastic target and a first target that has a view object, the
	/// hint follows that object instead. Returns the same hint it was given.
	/// </summary>
	HintBase SetupArea (HintBase hint, int lane, Messages.UnitPower powerup, Common.PowerupComponent powerupComp, 
		IEnumerable<Common.GameObject> targets, bool elasticTarget) {

		var gameManager = GameManager.Instance;
		var globals = gameManager.Globals;

		var distance = powerup.influence.distance;
		var radius = powerup.influence.radius;
		if (hint.defaultRadius > 0) {
			hint.projector.orthographicSize = hint.defaultRadius / hint.originalRadius;
		} else if (radius>0) {
			hint.projector.orthographicSize = radius / hint.originalRadius;
		} else {
			hint.projector.orthographicSize = hint.originalRadius;
		}

		Vector3 position;
		if (elasticTarget) {
			var firstTarget = targets.Count () <= 0 ? null : targets.First ();
			if (firstTarget != null) {
				var firstTargetGO = firstTarget != null ? CoreGame.GameUtils.FindUnityGameObject(firstTarget.gameObjectId) : null;

				// A first target without a view object leaves the area at its reach, as with no target.
				position = firstTargetGO != null ? firstTargetGO.transform.position :
					globals.GetPosition(model.posx + Common.GameUtils.SpeedFactor(model) * distance, lane);
				if (firstTargetGO != null) {
					// Get target min radius
					var firstTargetHint = firstTargetGO.GetComponent<HintViewer> ();
					if (firstTargetHint != null && firstTargetHint.minimumTargettedRadius > 0) {
						hint.projector.orthographicSize = Mathf.Max (hint.projector.orthographicSize, firstTargetHint.minimumTargettedRadius);
					}
				}
			} else {
				position = globals.GetPosition(model.posx + Common.GameUtils.SpeedFactor(model) * distance, lane);
				// In the unit's own lane, z follows the unit.
				if (lane == model.lane && hint.correctZ) {
					position.z = transform.position.z; 
				}
			}
		} else {
			position = globals.GetPosition(model.posx + Common.GameUtils.SpeedFactor(model) * distance, lane);
			if (lane == model.lane && hint.correctZ) {
				position.z = transform.position.z;
			}
		}

		position.y += VERTICAL_OFFSET;

		// Without lookAtTarget, the hint keeps whatever rotation it already has.
		if (hint.lookAtTarget) {
			var firstTarget = targets.Count () <= 0 ? null : targets.First ();
			var firstTargetGO = firstTarget != null ? CoreGame.GameUtils.FindUnityGameObject(firstTarget.gameObjectId) : null;
			var rot = LookAtFrom (gameObject, firstTargetGO);
			hint.visualObj.transform.rotation = justEnabled ? rot : InterpolatedAngleRotation (hint, rot);
		}
		hint.visualObj.transform.position = justEnabled ? position : NGUIMath.SpringLerp (hint.visualObj.transform.position, position, LERP_STRENGTH, Time.deltaTime);

		return hint;
	}

	/// <summary>
	/// When targetNum is past the end, the hint goes to maximum reach in the unit's lane: posx 4, a
	/// factor of 1, distance 6 and radius 2 give 12. Otherwise it goes to the nth target's view
	/// position, which must exist because its transform is read directly.
	/// </summary>
	Vector3 TargetPosition (HintBase hint, int targetNum, Messages.UnitPower powerup, 
		IEnumerable<Common.GameObject> targets, out float targetPos, out int targetLane, out GameObject targetGO, out bool found) {
		Vector3 v;
		int count = targets.Count();
		if (count == 0 || targetNum >= count) { // No more targets: go to max range
			var distance = powerup.influence.distance;
			var radius = powerup.influence.radius;
			targetPos = model.posx + Common.GameUtils.SpeedFactor(model) * (distance + radius);
			targetLane = model.lane;
			v = GameManager.Instance.Globals.GetPosition(targetPos, model.lane);
			if (hint.correctZ) {
				v.z = transform.position.z;
			}
			targetGO = null;
			found = false;
		} else {
			var bestTarget = targets.ElementAt(targetNum);
			targetGO = CoreGame.GameUtils.FindUnityGameObject(bestTarget.gameObjectId);
			v = targetGO.transform.position;
			targetPos = bestTarget.posx;
			targetLane = bestTarget.lane;
			found = true;
		}
		v.y += VERTICAL_OFFSET;
		return v;
	}

	/// <summary>
	/// DisableAnyHint clears the static reference, so it must run before this viewer becomes
	/// current.
	/// </summary>
	public void StartHint () {
		justEnabled = true;
		if (currentHintViewer != this) {
			DisableAnyHint ();
		}

		foreach (var hint in hint0) {
			hint.visualObj.SetActive(true);
		}

		currentHintViewer = this;
	}

	/// <summary>
	/// Clears the static reference only if this viewer holds it, leaving another current viewer
	/// untouched.
	/// </summary>
	public void EndHint () {
		foreach (var hint in hint0) {
			hint.visualObj.SetActive(false);
		}

		RestoreTargets ();
		if (currentHintViewer == this) {
			currentHintViewer = null;
		}
	}

	void UpdateTargets (IEnumerable<Common.GameObject> targets) {
		// The state depends on the count, dead objects included: one gives KillTarget and two or
		// more give MultipleTargets. Objects from the last call that are missing now are disabled
		// first. Dead objects are disabled and not tracked.
		var newState = (targets.Count() == 0) ? HintTarget.TargetState.NoTargets : (targets.Count() == 1) ? HintTarget.TargetState.KillTarget : HintTarget.TargetState.MultipleTargets;
		//disable the ceased ones
		foreach (var target in curTargets.Except(targets)) {
			SetTargetState (target, HintTarget.TargetState.Disabled);
		}
		//clear and readd to list the current ones
		curTargets.Clear ();
		//enable the new ones
		foreach (var target in targets) {
			if (target.health > 0) {
				SetTargetState (target, newState);
				curTargets.Add (target);
			} else {
				SetTargetState (target, HintTarget.TargetState.Disabled);
			}
		}
	}

	void RestoreTargets () {
		foreach (var target in curTargets) {
			SetTargetState (target, HintTarget.TargetState.Disabled);
		}
		curTargets.Clear ();
	}

	/// <summary>
	/// Tries a minion view first, then a tower view. Objects without a view are skipped. The
	/// current hintColor is passed, so call this after the color is set for the frame.
	/// </summary>
	void SetTargetState (Common.GameObject target, HintTarget.TargetState state) {
		var targetGO = CoreGame.GameUtils.FindUnityGameObject(target.gameObjectId);
		if (targetGO) {
			var minion = targetGO.GetComponent<MinionView>();
			if (minion) {
				minion.SetHintState(state, hintColor);
			}
			else {
				var tower = targetGO.GetComponent<TowerView>();
				if (tower) {
					tower.SetHintState(state, hintColor);
				}
			}
		}
	}

	/// <summary>
	/// Loads the prefab Hints/new_hints/&lt;imageName&gt;, falling back to defaultGraphic when it
	/// is missing. The instance starts inactive until StartHint and is named after the graphic and
	/// this object.
	/// </summary>
	HintBase CreateHint(HintData data, string defaultGraphic) 
	{
		var graphicName = data.imageName;
		var hintPrefab = Resources.Load ("Hints/new_hints/" + graphicName);
		if (hintPrefab == null) {
			hintPrefab = Resources.Load ("Hints/new_hints/" + defaultGraphic);
			graphicName = defaultGraphic;
		}

		var hintInstance = Instantiate (hintPrefab) as GameObject;
		hintInstance.SetActive (false);
        hintInstance.name = "Hint " + graphicName + " (" + gameObject.name + ")";
		return new HintBase(hintInstance, data.type, model.unitType, data);
	}

	/// <summary>
	/// Set from outside; LateUpdate reads it each frame to decide between marking targets and
	/// clearing marks.
	/// </summary>
	public bool ShowTargets { get; set; }
}
