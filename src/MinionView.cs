/*
 * Drives the on-screen body of one lane unit: game-side view events arrive through the
 * ViewInterface methods and become NavMeshAgent movement, facing and Animator parameters. The
 * State machine decides how the agent is steered on each physics step. Events and FixedUpdate
 * switch it between walking to the model's lane position, sidestepping when a teammate blocks the
 * way, parking in a spot reserved from the shared TicketSystem, teleporting, riding toward a
 * target, and standing still while stunned or dead. Update does per-frame warps for riding and
 * shoves. FixedUpdate sets speed, acceleration, destination and rotation, and samples forward
 * velocity for the Speed animation parameter. OnViewStart has to run before the physics loop
 * matters, since it assigns the model, the radii, the ticket system and the baseline speed that
 * later steps read.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common;
using InGame.View;

public class MinionView : MonoBehaviour, ViewInterface
{
    #region Constant

    /// <summary>
    /// Physics layer used as the bitmask 1 &lt;&lt; 24 for every wall raycast, both when choosing a
    /// dribble side and when clamping a shove.
    /// </summary>
    internal const int WALL_LAYER_INDEX = 24;
    internal const float WALL_RAY_DISTANCE = 25.0f;
    /// <summary>
    /// Distance each shove bound is pulled back toward the ray origin, so the clamped point does
    /// not sit exactly on the wall hit.
    /// </summary>
    internal const float WALL_SEPARATION = 0.01f;

    /// <summary>
    /// Base sideways z offset while dribbling, scaled by the square root of the agent radius. It is
    /// also the first argument of the spawn z randomization in OnViewStart.
    /// </summary>
    internal const float DRIBBLE_AMOUNT = 2.5f;
    /// <summary>
    /// dribbleSkew is drawn uniformly from plus or minus this value. Half of it
    /// (DRIBBLE_SKEW_CONTRIBUTION) is added to the dribble amount.
    /// </summary>
    internal const float DRIBBLE_SKEW_AMPLITUDE = 2.0f;
    internal const float DRIBBLE_SKEW_CONTRIBUTION = 0.5f;
    /// <summary>
    /// When the skew divided by the distance to the wall on the chosen side exceeds this ratio, the
    /// dribble side is flipped.
    /// </summary>
    internal const float DRIBBLE_INVERT = 0.9f;

    /// <summary>
    /// Multiplies the agent radius to give the length of the forward linecast. The first factor
    /// starts dribbling; the SAFE factor decides when dribbling may end.
    /// </summary>
    internal const float OBJECT_DETECTION_FACTOR = 1.0f;
    internal const float OBJECT_DETECTION_FACTOR_SAFE = 1.0f;

    /// <summary>
    /// Fallback lane half-width that gives the shove clamp two z bounds when no wall is hit.
    /// </summary>
    internal const float MAX_LANE_HALFWIDTH = 10.0f;
    /// <summary>
    /// Spawn z offsets are clamped to plus or minus this value.
    /// </summary>
    internal const float SPAWN_Z_RANGE = 5.0f;

    internal const float LOOK_FRONT_ROTATION_FACTOR = 1.5f;

    /// <summary>
    /// Seconds between samples of forward velocity that feed currentSpeed. The START value is the
    /// first delay after OnViewStart.
    /// </summary>
    internal const float RECALCULATE_SPEED_TIME = 0.1f;
    internal const float RECALCULATE_SPEED_TIME_START = 0.1f;
    /// <summary>
    /// Seconds between re-choosing the dribble side and magnitude.
    /// </summary>
    internal const float RECALCULATE_DRIBBLE_TIME = 1.5f;
    internal const float RIDE_ROTATE_FACTOR = 3f;

    /// <summary>
    /// Stiffness passed to NGUIMath.SpringLerp when the Speed animator parameter is smoothed toward
    /// currentSpeed.
    /// </summary>
    internal const float SPEED_CHANGE_STRENGTH = 7f;
    internal const float SPEED_BOOST = 0f;
    internal const float SPEED_BOOST_FACTOR = 1.4f;
    /// <summary>
    /// Catch-up uses hysteresis. It starts when the x gap to the destination exceeds 5 and stops at
    /// 3 or less. In between, the added speed is lerped from 5 to 7 by the gap.
    /// </summary>
    internal const float CATCH_UP_SPEED_BOOST_MAX = 7f;
    internal const float CATCH_UP_SPEED_BOOST_MIN = 5f;
    internal const float CATCH_UP_THRESHOLD = 5f;
    internal const float CATCH_UP_THRESHOLD_STOP = 3f;
    /// <summary>
    /// Rushing back to the lane adds 15 to the model speed. It starts when the relative distance
    /// factor from UpdatePosition exceeds 0.8 and ends once it falls to 0.35 or less.
    /// </summary>
    internal const float RUSH_SPEED_BOOST = 15f;
    internal const float RUSH_END_FACTOR = 0.35f;
    internal const float RUSH_START_FACTOR = 0.8f;
    /// <summary>
    /// An x drift of this size between the model position and the transform ends the Stationary
    /// state. It is also the maximum separation passed to TicketSystem.FindSpot.
    /// </summary>
    internal const float STATIONARY_END_THRESHOLD = 7.5f;
    /// <summary>
    /// While retreating, the destination x is capped this far along the view direction, and the
    /// agent moves at FORCE_RETREAT_SPEED when that cap applies.
    /// </summary>
    internal const float FORCE_RETREAT_TARGETPOS = 1.5f;
    internal const float FORCE_RETREAT_SPEED = 3.0f;

    /// <summary>
    /// Padding added to the agent radius for a reservation. Invokers use the smaller invoker
    /// padding on the obstacle radius.
    /// </summary>
    internal const float TICKET_PADDING = 0.2f;
    internal const float TICKET_PADDING_INVOKER = 0.1f;
    internal const float TICKET_MAX_SEPARATION = STATIONARY_END_THRESHOLD;
    /// <summary>
    /// Multiplied by ViewSpeedFactor to give the step-back distance passed to FindSpot.
    /// </summary>
    internal const float TICKET_STEP_BACK = 1.5f;

    /// <summary>
    /// Agent settings while Stationary: fast acceleration, moderate speed and a small stopping
    /// distance, so the unit settles onto its reserved spot.
    /// </summary>
    internal const float STATIONARY_ACCELERATION = 100f;
    internal const float STATIONARY_SPEED = 10f;
    internal const float STATIONARY_STOPPING_DISTANCE = 0.1f;
    #endregion

    #region Animation

    /// <summary>
    /// Animator parameter name hashes, computed once and shared by all instances.
    /// </summary>
    internal static class AnimParameter
    {
        internal static readonly int Speed = Animator.StringToHash("Speed");
        internal static readonly int Attack = Animator.StringToHash("Attack");
        internal static readonly int AttackSpeed = Animator.StringToHash("AttackSpeed");
        internal static readonly int Auto = Animator.StringToHash("Auto");
        internal static readonly int PowerUp = Animator.StringToHash("PowerUp");
        internal static readonly int PowerUpB = Animator.StringToHash("PowerUpB");
        internal static readonly int PowerUpC = Animator.StringToHash("PowerUpC");
        internal static readonly int Die = Animator.StringToHash("Die");
        internal static readonly int Dead = Animator.StringToHash("Dead");
        internal static readonly int Stun = Animator.StringToHash("Stun");
        internal static readonly int RideOver = Animator.StringToHash("RideOver");
        internal static readonly int Interrupt = Animator.StringToHash("Interrupt");
    }

    /// <summary>
    /// Records which parameters the unit's Animator actually has. Every set or trigger call in this
    /// class is guarded by the matching flag, so models without a parameter are skipped.
    /// </summary>
    internal class AnimHasParameter
    {
        internal bool Speed { get; private set; }
        internal bool Attack { get; private set; }
        internal bool AttackSpeed { get; private set; }
        internal bool Auto { get; private set; }
        internal bool PowerUp { get; private set; }
        internal bool PowerUpB { get; private set; }
        internal bool PowerUpC { get; private set; }
        internal bool Die { get; private set; }
        internal bool Dead { get; private set; }
        internal bool Stun { get; private set; }
        internal bool RideOver { get; private set; }
        internal bool Interrupt { get; private set; }

        /// <summary>
        /// Each flag is true only if animator.parameters contains an entry with the same name hash.
        /// The search is linear per flag. This runs once from Start, after the Animator is found.
        /// </summary>
        internal void Set(Animator animator)
        {
            Speed = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.Speed) != null;
            Attack = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.Attack) != null;
            AttackSpeed = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.AttackSpeed) != null;
            Auto = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.Auto) != null;
            PowerUp = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.PowerUp) != null;
            PowerUpB = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.PowerUpB) != null;
            PowerUpC = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.PowerUpC) != null;
            Die = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.Die) != null;
            Dead = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.Dead) != null;
            Stun = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.Stun) != null;
            RideOver = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.RideOver) != null;
            Interrupt = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.Interrupt) != null;
        }
    }
    #endregion

    #region InnerTypes

    /// <summary>
    /// Chooses which trigger OnViewCharge fires for an Active power. If the chosen trigger is
    /// absent, it falls back to PowerUp.
    /// </summary>
    public enum PowerUpParam
    {
        PowerUp,
        PowerUpB,
        PowerUpC
    }

    /// <summary>
    /// Shove state. time counts down in Update. speed is rescaled in OnViewShovedBegin so that
    /// speed × time equals the distance to targetPos. direction is normalized.
    /// </summary>
    private struct ShoveData
    {
        public float time;
        public float speed;
        public Vector3 direction;
        public Vector3 targetPos;
    }

    /// <summary>
    /// Riding moves toward target's live position when target is not null, otherwise toward the
    /// fixed targetPos.
    /// </summary>
    private struct RideData
    {
        public UnityEngine.GameObject target;
        public Vector3 targetPos;
        public float speed;
    }

    public enum State
    {
        Walking,
        Dribbling,
        Stationary,
        Teleporting,
        Riding,
        Stunned,
        Dead
    }

    #endregion

    #region Public fields

    /// <summary>
    /// Seconds between death and deactivation in RemoveFromScene. A negative value skips the
    /// coroutine, so the body stays in the scene.
    /// </summary>
    public float destroyTime = 3.0f;
    /// <summary>
    /// Degrees per second passed to Quaternion.RotateTowards, multiplied by each call's factor.
    /// </summary>
    public float rotationSpeed;

    /// <summary>
    /// Replacement first material for minions: index 0 for the player's team, index 1 for the other
    /// team.
    /// </summary>
    public Material[] materials;

    #endregion

    #region Private fields

    // Components
    private Animator animator;
    /// <summary>
    /// Game-side object whose posx, lane, team and Stats drive every movement and animation
    /// decision here.
    /// </summary>
    private Common.GameObject model;
    /// <summary>
    /// Object the unit faces while attacking. It is set by charge, attack and projectile events and
    /// cleared by walk, attack-idle and death.
    /// </summary>
    private Common.GameObject target;
    private NavMeshAgent agent;
    private NavMeshObstacle obstacle;

    // Environment
    private TicketSystem ticketSystem;
    /// <summary>
    /// Countdown of physics steps between reservation retries while the model's posx is unchanged.
    /// Random.Range(7, 15) gives 7 to 14.
    /// </summary>
    private int framesInDestination;
    /// <summary>
    /// When set, a unit attacking with an Active (or Automatic) power faces forward instead of
    /// turning toward its target.
    /// </summary>
    public bool lookFrontPowerup, lookFrontAuto;

    // Mechanics
    private HintTarget hintTarget;
    /// <summary>
    /// Random side bias in [-2, 2]. It tips the dribble side choice and changes the dribble amount.
    /// </summary>
    private float dribbleSkew;
    /// <summary>
    /// Model posx seen on the previous physics step. A mismatch means the model moved, which drops
    /// reservations and ends Stationary. Setting it to NaN guarantees a mismatch, because NaN never
    /// compares equal.
    /// </summary>
    private float lastPosx;
    private bool catchingUp;
    /// <summary>
    /// Destination last computed. It is read by CalculateTargetDistance and AskForTicket, so it
    /// must be set before either is called.
    /// </summary>
    private Vector3 targetPosition;
    private RideData rideData;
    private ShoveData shoveData;
    /// <summary>
    /// While true, Update moves the agent by Warp, UpdatePosition returns early, and FixedUpdate
    /// returns before rotation and speed sampling.
    /// </summary>
    private bool shoved;
    /// <summary>
    /// Cleared while riding so FixedUpdate does not overwrite the Speed parameter that Update sets
    /// from the ride speed.
    /// </summary>
    private bool recalculateSpeed = true;

    // Reservations ticket
    private readonly Reservation ticket = new Reservation();
    /// <summary>
    /// A positive radius doubles as the flag that a reservation is held. Every path that gives up a
    /// reservation sets the radius back to 0.
    /// </summary>
    private bool UsingTicket { get { return ticket.radius > 0; } }

    // State
    [Lanes.ReadOnly]
    public State viewState;
    public PowerUpParam powerupParam = PowerUpParam.PowerUp;

    /// <summary>
    /// Wraps viewState so the current state shows as read-only in the inspector.
    /// </summary>
    private State state
    {
        get { return viewState; }
        set { viewState = value; }
    }

    // Local
    private float wallDistance;
    /// <summary>
    /// Counts physics steps without a teammate ahead while dribbling. At 10 the unit returns to
    /// Walking.
    /// </summary>
    private int framesDribbledSafe;
    private float timeDribbled;
    /// <summary>
    /// Decremented each physics step. When it drops to 0 or below, forward speed is resampled and
    /// the remainder is carried over.
    /// </summary>
    internal float recalculateSpeedCooldown;
    /// <summary>
    /// Forward speed from the last sample. The Speed animator parameter is smoothed toward it.
    /// </summary>
    private float currentSpeed;
    private bool started;

    // Animations
    private readonly AnimHasParameter animHasParams = new AnimHasParameter();

    // Accelearation calculation
    private Vector3 prevPos;
    /// <summary>
    /// Running sum of per-step velocities since the last sample. It is reset with velAccCount at
    /// each sample.
    /// </summary>
    private Vector3 velAcc;
    private int velAccCount;
    /// <summary>
    /// Signed z offset added to the destination while dribbling. Its sign is the chosen side.
    /// </summary>
    private float dribble;
    /// <summary>
    /// True while the unit is nearer the other lane's target than its own, per the factor in
    /// UpdatePosition. Its agent then heads straight to its own lane target at boosted speed.
    /// </summary>
    private bool rushBackToLane;
    /// <summary>
    /// Baseline agent speed (absolute model speed) and acceleration captured in OnViewStart.
    /// Walking acceleration scales with the ratio of current speed to this baseline.
    /// </summary>
    private float originalSpeed;
    private float originalAcceleration;

    #endregion

    #region Private properties

    /// <summary>
    /// False when there is no model or no move component.
    /// </summary>
    private bool Retreating { get { return model != null && model.MoveComponent != null && model.MoveComponent.Retreating; } }

    #endregion

    #region MonoBehaviour methods

    /// <summary>
    /// Subscribes to the tutorial highlight messages. OnDestroy removes the same listeners.
    /// </summary>
    private void Awake()
    {
        Messenger<Parameters>.AddListener(MessengerEventsEnum.TUTORIAL_HIGHLIGHT_INVOKER_RED, OnHighlightInvokerRed);
        Messenger<Parameters>.AddListener(MessengerEventsEnum.TUTORIAL_HIGHLIGHT_INVOKER_BLUE, OnHighlightInvokerBlue);
    }

    /// <summary>
    /// Gathers the child Animator, NavMeshAgent and NavMeshObstacle. OnViewStart calls this itself
    /// when started is still false, so the components exist before setup uses them.
    /// </summary>
    private void Start()
    {
        animator = GetComponentInChildren<Animator>();
        animHasParams.Set(animator);

        agent = GetComponentInChildren<NavMeshAgent>();
        obstacle = GetComponentInChildren<NavMeshObstacle>();
        hintTarget = new HintTarget(this.gameObject);

        started = true;
    }

    private void OnDestroy()
    {
        Messenger<Parameters>.RemoveListener(MessengerEventsEnum.TUTORIAL_HIGHLIGHT_INVOKER_RED, OnHighlightInvokerRed);
        Messenger<Parameters>.RemoveListener(MessengerEventsEnum.TUTORIAL_HIGHLIGHT_INVOKER_BLUE, OnHighlightInvokerBlue);
    }

    /// <summary>
    /// Random.value is in [0, 1], so the skew is in [-2, 2]. For example, 0.75 gives 0.25 × 2 × 2 =
    /// 1.
    /// </summary>
    private void CalculateDribbleSkew()
    {
        dribbleSkew = (Random.value - 0.5f) * 2f * DRIBBLE_SKEW_AMPLITUDE;
    }

    /// <summary>
    /// Per-frame movement that bypasses NavMesh pathing. Riding steps straight toward the target,
    /// and a shove slides toward shoveData.targetPos. Every other state leaves movement to the
    /// agent.
    /// </summary>
    private void Update()
    {
        switch(state)
        {
            case State.Riding:
                // The target's current position is read each frame, so a moving target is tracked.
                // Without a target, the fixed point is used.
                var targetPos = rideData.target != null ? rideData.target.transform.position : rideData.targetPos;
                var targetDir = targetPos - transform.position;

                // Advances rideData.speed × deltaTime along the direction. At speed 10 and 0.02 s
                // the agent moves 0.2 units.
                var newPos = agent.transform.position + targetDir.normalized * (rideData.speed * Time.deltaTime);
                agent.Warp(newPos);

                if (animHasParams.Speed)
                {
                    animator.SetFloat(AnimParameter.Speed, rideData.speed);
                }

                recalculateSpeed = false;
                RotateTowards(targetPos, RIDE_ROTATE_FACTOR);
                break;
            default:
                recalculateSpeed = true;
                if (shoved)
                {
                    // The step on which time reaches zero still moves once before the shove stops.
                    shoveData.time -= Time.deltaTime;
                    if(shoveData.time <= 0)
                    {
                        shoved = false;
                    }

                    Vector3 newPosition = agent.transform.position + (shoveData.direction * shoveData.speed * Time.deltaTime);

                    // Stop when it reaches destination (so it doesn't go over)
                    if (Vector3.Dot(shoveData.direction, shoveData.targetPos - newPosition) < 0)
                    {
                        // The dot product turns negative once the step would pass targetPos along
                        // direction, so the position snaps to targetPos.
                        newPosition = shoveData.targetPos;
                    }

                    agent.Warp(newPosition);

                    if (animHasParams.Speed)
                    {
                        // Keeps the walk cycle from playing while the unit is slid by a shove.
                        animator.SetFloat(AnimParameter.Speed, 0f);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Physics-step steering. It configures the agent for the current state, then handles facing,
    /// Speed smoothing and velocity sampling. A shoved unit skips everything after the state
    /// switch.
    /// </summary>
    private void FixedUpdate()
    {
        if (animHasParams.AttackSpeed)
        {
            // Sets the inverse of the model's attack speed factor, so a factor of 2 gives 0.5.
            // Without a model it sets 0.
            animator.SetFloat(AnimParameter.AttackSpeed, model != null ? 1 / GameUtils.GetAttackSpeedFactor(model) : 0);
        }

        switch(state)
        {
            case State.Riding:
            case State.Stunned:
                // Riding and Stunned restore the baseline acceleration and the model speed, and
                // clear rushing.
                agent.acceleration = originalAcceleration;
                agent.speed = Mathf.Abs(model.Stats.speed);
                agent.stoppingDistance = 0;

                rushBackToLane = false;
                break;
            case State.Walking:
            case State.Dribbling:
                // Invokers never steer here; OnViewStart gives them an obstacle instead of an
                // active agent.
                if (model != null && agent != null && agent.enabled && (model.type != GameObjectType.Invoker))
                {
                    bool forceRetreat;
                    UpdatePosition(out forceRetreat);

                    if (model.Stats.speed == 0)
                    {
                        // A model speed of 0 stops the agent at once instead of letting it
                        // decelerate.
                        agent.velocity = Vector3.zero;
                    }

                    // Priority: zero model speed gives 0, then a forced retreat gives 3, rushing
                    // gives |speed| + 15, catching up gives CatchUpSpeed, and otherwise
                    // RegularSpeed applies. With speed 4, regular is 5.6 and rush is 19.
                    agent.speed = (model.Stats.speed != 0 ? (
                        (!forceRetreat) ? (
                            !rushBackToLane ? ((!catchingUp) ? (RegularSpeed()) : (CatchUpSpeed())) : (Mathf.Abs(model.Stats.speed) + RUSH_SPEED_BOOST)
                        ) : (FORCE_RETREAT_SPEED)
                    ) : (0));
                    // Acceleration grows with the speed ratio but never drops below the baseline.
                    // For example, baseline speed 4 and acceleration 8 at speed 19 gives 38.
                    agent.acceleration = Mathf.Max(originalAcceleration, originalAcceleration * agent.speed / originalSpeed);
                    agent.stoppingDistance = 0;
                }

                // Stationary is entered only when the unit is neither catching up nor rushing and
                // the agent reports arrival.
                if (!catchingUp)
                {
                    var reached = ReachedDestination();
                    
                    if (reached && !rushBackToLane)
                    {
                        this.state = State.Stationary;
                    }
                }

                // Stored after UpdatePosition so that it compares against the previous step's
                // posx.
                lastPosx = this.model.posx;
                break;
            case State.Stationary:
                agent.acceleration = STATIONARY_ACCELERATION;
                agent.speed = STATIONARY_SPEED;
                agent.stoppingDistance = STATIONARY_STOPPING_DISTANCE;

                rushBackToLane = false;

                // While Stationary, the model's lane position is compared only in x to decide
                // whether to resume walking.
                var position = CoreGame.GameUtils.GetPosition(Globals, model.posx, model.lane);
                if (agent.enabled)
                {
                    // Leaves Stationary and drops the reservation when the x drift reaches 7.5,
                    // when catching up, or when the model's posx changed since the last step.
                    if (Mathf.Abs(position.x - transform.position.x) >= STATIONARY_END_THRESHOLD || catchingUp || rushBackToLane || lastPosx != model.posx)
                    {
                        this.state = State.Walking;
                        RemoveTicket();
                    } else if (!UsingTicket) {
                        AskForTicket(new Vector2(position.x, position.z));
                        if (UsingTicket)
                        {
                            targetPosition = new Vector3(ticket.position.x, transform.position.y, ticket.position.y);
                        } else
                        {
                            targetPosition = transform.position;
                        }
                        agent.SetDestination(targetPosition);
                    }
                }

                lastPosx = this.model.posx;
                break;
            case State.Teleporting:
                rushBackToLane = false;

                // The warp happens here, on the physics step after OnViewTeleport. The state then
                // becomes Walking whether or not a warp ran.
                if (model != null && agent != null && model.type != GameObjectType.Invoker)
                {
                    Teleport();
                }
                this.state = State.Walking;
                // The NaN makes the next UpdatePosition treat posx as changed and drop any
                // reservation.
                lastPosx = float.NaN; // Force reset
                break;
        }

        if (shoved)
        {
            return;
        }

        // Walking 
        if (this.state != State.Dead)
        {
            // Facing rules: turn toward the target unless lookFront applies. With lookFront, or
            // while Stationary without a target, turn to the front. Otherwise the agent rotates
            // along its path.
            Common.PowerupComponent powerupComponent = model.PowerupComponent;
            bool lookFront = target != null && powerupComponent != null && powerupComponent.Attacking && ((lookFrontPowerup && powerupComponent.CurrentPowerup == PowerType.Active) || (lookFrontAuto && powerupComponent.CurrentPowerup == PowerType.Automatic));
            if (target != null && !lookFront)
            {
                var unityTarget = CoreGame.GameUtils.FindUnityGameObject(target.gameObjectId);
                if (unityTarget != null)
                {
                    RotateTowards(unityTarget.transform);
                }

                agent.updateRotation = false;
            }
            else if (target != null || this.state == State.Stationary)
            {
                RotateToFront();

                agent.updateRotation = false;
            }
            else
            {
                agent.updateRotation = true;
            }
        }
        else
        {
            agent.updateRotation = false;
        }

        if (recalculateSpeed && animHasParams.Speed)
        {
            // Smooths the Speed parameter toward the last sampled forward speed instead of jumping
            // to it.
            animator.SetFloat(AnimParameter.Speed, NGUIMath.SpringLerp(animator.GetFloat(AnimParameter.Speed), currentSpeed, SPEED_CHANGE_STRENGTH, Time.deltaTime));
        }

        velAcc += (agent.transform.position - prevPos) / Time.deltaTime;
        prevPos = agent.transform.position;
        velAccCount++;
        // Adding the period rather than resetting keeps samples on a 0.1 s grid. For example,
        // -0.02 becomes 0.08.
        if ((recalculateSpeedCooldown -= Time.deltaTime) <= 0)
        {
            recalculateSpeedCooldown += RECALCULATE_SPEED_TIME;
            Vector3 actualVelocity = Vector3.Project(agent.velocity, agent.transform.forward); // otherwise his 'speed' will be 0 when he's dribbling instead of going back to lane
            currentSpeed = actualVelocity.magnitude;
            velAcc = Vector3.zero;
            velAccCount = 0;
        }
    }

    /// <summary>
    /// Turns 1.5 times faster toward the x direction given by GameUtils.ViewSpeed for this model
    /// and the player's team. The ray is a debug aid.
    /// </summary>
    private void RotateToFront()
    {
        var front = Vector3.right * GameUtils.ViewSpeed(model, GameManager.Instance.GetPlayerTeam());
        RotateTowards(transform.position + front, LOOK_FRONT_ROTATION_FACTOR);
        Debug.DrawRay(transform.position + new Vector3(0, 3, 0), front, Color.white);
    }

    /// <summary>
    /// Also switches catchingUp on when the x gap exceeds 5. The new speed takes effect on the
    /// following step.
    /// </summary>
    private float RegularSpeed()
    {
        var distance = CalculateTargetDistance();
        catchingUp = distance > CATCH_UP_THRESHOLD;

        return NormalSpeedFormula();
    }

    /// <summary>
    /// Stays in catch-up until the gap is 3 or less. For example, with gap 4, t = 0.5 and boost =
    /// 6, so speed 4 gives 5.6 + 6 = 11.6.
    /// </summary>
    private float CatchUpSpeed()
    {
        var distance = CalculateTargetDistance();
        catchingUp = distance > CATCH_UP_THRESHOLD_STOP;

        var movementSpeed = NormalSpeedFormula();
        var t = Mathf.InverseLerp(CATCH_UP_THRESHOLD_STOP, CATCH_UP_THRESHOLD, distance);
        var speedBoost = Mathf.Lerp(CATCH_UP_SPEED_BOOST_MIN, CATCH_UP_SPEED_BOOST_MAX, t);
        return movementSpeed + speedBoost;
    }

    /// <summary>
    /// Absolute model speed × 1.4, so negative speeds still give a positive agent speed.
    /// </summary>
    private float NormalSpeedFormula()
    {
        return Mathf.Abs(model.Stats.speed) * SPEED_BOOST_FACTOR;
    }

    /// <summary>
    /// Computes the agent destination for Walking and Dribbling: lane target, lateral offset or
    /// dribble, reservation spot, rush back, and retreat cap. It reports through forceRetreat
    /// whether the retreat cap set the destination. Early returns leave the previous destination in
    /// place.
    /// </summary>
    private void UpdatePosition(out bool forceRetreat)
    {
        forceRetreat = false;

        if (shoved)
        {
           return;
        }

        if (state == State.Dead)
        {
            return;
        }

        Common.Globals globals = Globals;
        Vector3 target = CoreGame.GameUtils.GetPosition(globals, model.posx, model.lane);
        Vector3 otherTarget = CoreGame.GameUtils.GetPosition(globals, model.posx, GameUtils.OtherLane(model.lane));

        targetPosition = target;
        // Lane center at the agent's own x, so z is the agent's current sideways offset from its
        // lane.
        Vector3 currentLaneCenter = CoreGame.GameUtils.GetPosition(globals, agent.transform.position.x, model.lane);
        float z = agent.transform.position.z - currentLaneCenter.z;
        var distance = Vector3.Distance(agent.transform.position, target);
        var otherDistance = Vector3.Distance(agent.transform.position, otherTarget);
        // Keeps the sign of the offset but caps its size at half the sum of the distances to both
        // lane targets, minus the radius.
        z = (Mathf.Min(Mathf.Abs(z), (distance + otherDistance) / 2 - agent.radius) * Mathf.Sign(z));
        // 0 at the own lane target and 1 at the other lane's target. Distances 2 and 8 give 0.2;
        // distances 9 and 1 give 0.9, which starts a rush.
        float factor = distance / (distance + otherDistance);

        if (rushBackToLane)
        {
            // Hysteresis: a rush that has started continues until the factor is 0.35 or less.
            rushBackToLane = factor > RUSH_END_FACTOR;
        }

        if (factor <= RUSH_START_FACTOR && !rushBackToLane)
        {
            targetPosition = target;
            switch (state)
            {
                case State.Walking:

                    framesDribbledSafe = 0;
                    timeDribbled = 0;

                    // Only the z line depends on this test. Outside the common zone, or when posx
                    // has the sign tested for the unit's team, the current offset is kept.
                    // Otherwise the unit heads to the lane center.
                    if (!GameUtils.CommonZone(globals, model.posx) || (model.team == PlayerTeam.Red ? (Mathf.Sign(model.posx) < 0) : (Mathf.Sign(model.posx) > 0)))
                    targetPosition.z += z;

                    // A same-team object within one radius ahead along x starts dribbling.
                    if (PhysicCollision(OBJECT_DETECTION_FACTOR * agent.radius))
                    {
                        state = State.Dribbling;
                    }
                    break;

                case State.Dribbling:
                    // The dribble side follows the sign of the random skew plus the current
                    // offset.
                    float skew = dribbleSkew + z;
                    bool leftDribbling = skew > 0;
                    var first = timeDribbled == 0f;

                    timeDribbled += Time.deltaTime;
                    // The side and magnitude are chosen on the first dribbling step and again
                    // after 1.5 s.
                    if (first || timeDribbled > RECALCULATE_DRIBBLE_TIME)
                    {
                        var dir = !leftDribbling ? Vector3.back : Vector3.forward;
                        RaycastHit wallHit;
                        Physics.Raycast(agent.transform.position, dir, out wallHit, WALL_RAY_DISTANCE, 1 << WALL_LAYER_INDEX); // WALL_LAYER_INDEX is Walls
                        Debug.DrawRay(agent.transform.position, dir * WALL_RAY_DISTANCE, Color.yellow, RECALCULATE_DRIBBLE_TIME);
                        // The clearance on the chosen side is the ray hit distance minus the agent
                        // radius.
                        wallDistance = wallHit.distance - agent.radius;

                        if (Mathf.Abs(skew / wallDistance) > DRIBBLE_INVERT)
                        {
                            Debug.DrawRay(agent.transform.position, Vector3.up * RUSH_SPEED_BOOST, Color.yellow);
                            leftDribbling = !leftDribbling;
                        }

                        // Magnitude is (2.5 + skew × 0.5) × sqrt(radius). With skew 1 and radius 4
                        // this gives 3 × 2 = 6, negated for the back side. The skew is then
                        // redrawn.
                        dribble = ((!leftDribbling ? -1 : 1) * (DRIBBLE_AMOUNT + dribbleSkew * DRIBBLE_SKEW_CONTRIBUTION) * Mathf.Sqrt(agent.radius));
                        Debug.DrawRay(agent.transform.position + Vector3.up, Vector3.forward * dribble, Color.blue, RECALCULATE_DRIBBLE_TIME);
                        if (!first)
                        {
                            timeDribbled = 0;
                        }
                        CalculateDribbleSkew();
                    }
                    // With no teammate ahead at the safe distance, the counter rises. At 10 the
                    // unit walks again with a fresh skew, and the break skips adding the dribble
                    // offset.
                    if (!PhysicCollision(OBJECT_DETECTION_FACTOR_SAFE * agent.radius))
                    {
                        if (++framesDribbledSafe >= 10)
                        {
                            state = State.Walking;
                            CalculateDribbleSkew();
                            break;
                        }
                    }
                    targetPosition.z += dribble;
                    break;

                default:
                    framesDribbledSafe = 0;
                    timeDribbled = 0;
                    break;
            }

            // Avoid collision
            bool sameX = model.posx == lastPosx;
            if (sameX && !UsingTicket)
            {
                framesInDestination--;
                if (framesInDestination == 0)
                {
                    framesInDestination = Random.Range(7, 15); // Time to recheck if there's another request available
                    if (ticketSystem != null)
                    {
                        RemoveTicket();

                        AskForTicket(new Vector2(target.x, target.z));
                        if (!UsingTicket)
                        {
                            this.targetPosition = transform.position;
                        }
                    }
                }
            }
            else if (!sameX)
            {
                RemoveTicket();
            }

            // A held reservation overrides the lane destination, keeping the transform's y.
            if (UsingTicket)
            {
                targetPosition = new Vector3(ticket.position.x, transform.position.y, ticket.position.y);
            }

            // Starts catch-up when the final destination is more than 5 away in x.
            var stepDistance = CalculateTargetDistance();

            if (stepDistance > CATCH_UP_THRESHOLD)
            {
                catchingUp = true;
            }
        }
        else
        {
            // Beyond the rush start factor, the destination is the lane target with no offset, and
            // FixedUpdate applies the rush speed.
            rushBackToLane = true;
            targetPosition = target;
        }

        /*
         * Retreat!
         */
        if (Retreating)
        {
            // The retreat cap applies only while the normalized position is strictly between 0 and
            // 1.
            float position = GameUtils.GetNormalizedPositionUnclamped(globals, model.posx);
            if (position > 0 && position < 1)
            {
                var retreatTargetX = transform.position.x + FORCE_RETREAT_TARGETPOS * GameUtils.ViewSpeedFactor(model, GameManager.Instance.GetPlayerTeam());
                // Caps the destination at 1.5 × ViewSpeedFactor from the current x: minimum of the
                // two for a non-negative factor, maximum otherwise.
                targetPosition.x = GameUtils.ViewSpeedFactor(model, GameManager.Instance.GetPlayerTeam(), false) >= 0 ? Mathf.Min(targetPosition.x, retreatTargetX) :
                                                                                   Mathf.Max(targetPosition.x, retreatTargetX);
                // When the cap decides the destination, forceRetreat is true and the current z is
                // kept, so the unit backs straight along x.
                if (forceRetreat = targetPosition.x == retreatTargetX)
                {
                    targetPosition.z = transform.position.z;
                }
            }
        }

        agent.SetDestination(targetPosition);
    }

    /// <summary>
    /// Requests a spot near the current targetPosition from the ticket system, passing the lane
    /// center, the agent's own point, the maximum separation and a step-back scaled by view
    /// direction. Success registers the reservation; failure sets the radius to 0 so UsingTicket
    /// reads false.
    /// </summary>
    private bool AskForTicket(Vector2 laneCenter)
    {
        var position = new Vector2(agent.transform.position.x, agent.transform.position.z);

        ticket.radius = agent.radius + TICKET_PADDING;

        var stepBackDistance = TICKET_STEP_BACK * GameUtils.ViewSpeedFactor(model, GameManager.Instance.GetPlayerTeam());
        bool ticketSuccess;
        ticket.position = ticketSystem.FindSpot(new Vector2(targetPosition.x, targetPosition.z), ticket.radius, model.team, laneCenter, position, STATIONARY_END_THRESHOLD, stepBackDistance, out ticketSuccess);
        if (ticketSuccess)
        {
            ticketSystem.AddReservation(ticket);
        }
        else
        {
            ticket.radius = 0; // Reset
        }

        return ticketSuccess;
    }

    /// <summary>
    /// Does nothing until OnViewStart has assigned the ticket system. Afterwards it always clears
    /// the radius, whether or not a reservation was held.
    /// </summary>
    private void RemoveTicket()
    {
        if (ticketSystem != null)
        {
            ticketSystem.RemoveReservation(ticket);
            ticket.radius = 0;
        }
    }

    /// <summary>
    /// Measures only the x gap, so sideways dribble offsets never trigger catch-up.
    /// </summary>
    private float CalculateTargetDistance()
	{
       return Mathf.Abs((transform.position - targetPosition).x);
	}

    /// <summary>
    /// Drops the reservation before warping, so no spot stays held at the old position.
    /// </summary>
    private void Teleport()
    {
        var target = CoreGame.GameUtils.GetPosition(Globals, model.posx, model.lane);

        RemoveTicket();

        agent.Warp(target);
    }

    #endregion

    #region Other methods

    public State GetState()
    {
        return state;
    }

    public Common.GameObject GetTarget()
    {
        return target;
    }

    /// <summary>
    /// Arrival means no pending path, remaining distance within the stopping distance, and either
    /// no path or zero velocity. While walking, the stopping distance is 0, so the agent must reach
    /// the point.
    /// </summary>
    bool ReachedDestination()
    {       
        return !agent.pathPending
            && agent.remainingDistance <= agent.stoppingDistance
            && (!agent.hasPath || agent.velocity.sqrMagnitude == 0f);            
    }

    /// <summary>
    /// Predicts the position after the given seconds at the current velocity and reports whether a
    /// NavMesh raycast toward it hits an edge. A hit is marked with a red debug ray.
    /// </summary>
    bool WillCollide(float seconds)
    {
        Vector3 newPos = agent.transform.position + agent.velocity * seconds;
        NavMeshHit hit;
        bool collide = NavMesh.Raycast(agent.transform.position, newPos, out hit, NavMesh.AllAreas);
        if (collide)
        {
            Debug.DrawRay(hit.position, Vector3.up, Color.red);
        }
        return collide;
    }

    /// <summary>
    /// Linecasts distance units along x in the view direction, reversed while retreating, against
    /// the layer of the unit's own team. It therefore detects teammates in the way.
    /// </summary>
    bool PhysicCollision(float distance)
    {
        var position = agent.transform.position;
        var forward = Vector3.right * GameUtils.ViewSpeed(model, GameManager.Instance.GetPlayerTeam(), false) * distance;

        if (Retreating) {
            forward = -forward;
        }

        RaycastHit hit;
        int mask = LayerMask.GetMask(model.team != PlayerTeam.Red ? "BlueTeam" : "RedTeam");
        bool collide = Physics.Linecast(position, position + forward, out hit, mask);
        Debug.DrawRay(position + Vector3.up * 2f, forward, collide ? Color.red : Color.green, 0f, false);
        if (collide)
        {
            Debug.DrawRay(hit.point, Vector3.up * 10f, Color.red);
        }
        return collide;
    }

    private void RotateTowards(Transform target, float factor = 1)
    {
        if (state == State.Dead) { return; }
        RotateTowards(target.position, factor);
    }

    /// <summary>
    /// Zeroes the y component so rotation is only about the vertical axis, and skips a zero
    /// direction, for which LookRotation has no defined result. It turns at most rotationSpeed ×
    /// factor degrees per second.
    /// </summary>
    private void RotateTowards(Vector3 lookAt, float factor = 1)
    {
        var targetPos = lookAt - transform.position;
        targetPos.y = 0;

        if (targetPos != Vector3.zero)
        {
            var rotation = Quaternion.LookRotation(targetPos);
            transform.rotation = Quaternion.RotateTowards(transform.rotation, rotation, (Time.deltaTime * this.rotationSpeed) * factor);
        }
    }

    /// <summary>
    /// Relies on hintTarget having been created in Start.
    /// </summary>
    public void SetHintState(HintTarget.TargetState state, Color color)
    {
        hintTarget.SetHintState(state, color);
    }

    #endregion

    #region Accessors

    private Common.Globals Globals { get { return GameManager.Instance.Globals; } }

    #endregion

    #region View methods

    /// <summary>
    /// Binds this view to its model and resets all per-life state. It sets radii, speeds, layer,
    /// spawn position, reservation, facing and materials, then notifies listeners and UI
    /// components.
    /// </summary>
    public void OnViewStart(ViewEventArgs args)
    {
        if (!started)
        {
            Start();
        }

        model = args.target;
        state = State.Stationary;
        this.target = null;

        // Randomized per unit, so reservation retries of different units fall on different steps.
        framesInDestination = Random.Range(7, 15);

        ticketSystem = InGame.View.TicketSystem.Instance;
        var globals = Globals;
        var modelSize = model.Stats.size;
        var scale = modelSize / 2 * CoreGame.GameUtils.GetUnitScale(globals) ;
        // These radii are replaced below by the model size itself, which is the final value for
        // the collider, obstacle and agent.
        obstacle.radius = scale;
        agent.radius = scale;
        agent.speed = Mathf.Abs(model.Stats.speed);
        // Baseline for the acceleration scaling in FixedUpdate.
        originalSpeed = agent.speed;
        originalAcceleration = agent.acceleration;
        catchingUp = false;
        rushBackToLane = false;

        this.ticket.radius = 0;
        this.ticket.gameObject = gameObject;

        var collider = GetComponent<CapsuleCollider>();
        collider.radius = modelSize;
        obstacle.radius = modelSize;
        agent.radius = modelSize;
        // Putting the unit on its team's layer is what lets teammates' PhysicCollision linecasts
        // see it.
        gameObject.layer = LayerMask.NameToLayer(model.team != PlayerTeam.Red ? "BlueTeam" : "RedTeam");

        if (model.type != GameObjectType.Invoker)
        {
            obstacle.enabled = false;
            agent.enabled = true;
            var position = CoreGame.GameUtils.GetPosition(globals, model.posx, model.lane);

            // Spawns at a random z around the lane position, clamped to plus or minus 5. A failed
            // warp is only logged.
            var dribbleValue = InGame.Utils.UnityUtils.RandomNormal(DRIBBLE_AMOUNT, 0);
            if (Mathf.Abs(dribbleValue) > SPAWN_Z_RANGE)
            {
                dribbleValue = SPAWN_Z_RANGE * Mathf.Sign(dribbleValue);
            }

            position.z += dribbleValue;
            if (!agent.Warp(position))
            {
                Debug.LogWarning("Unable to warp minion agent");
            }
        }
        else
        {
            // Invokers stay fixed as obstacles and keep a reservation of the obstacle radius plus
            // 0.1 at their position, so the area stays held in the ticket system.
            agent.enabled = false;
            obstacle.enabled = true;

            this.ticket.gameObject = gameObject;
            this.ticket.position = new Vector2(transform.position.x, transform.position.z);
            this.ticket.radius = obstacle.radius + TICKET_PADDING_INVOKER;
            ticketSystem.AddReservation(ticket);
        }

        currentSpeed = 0;
        recalculateSpeedCooldown = RECALCULATE_SPEED_TIME_START;

        if (animHasParams.Speed)
        {
            animator.SetFloat(AnimParameter.Speed, currentSpeed);
        }
        if (animHasParams.Interrupt)
        {
            animator.SetBool(AnimParameter.Interrupt, false);
        }

        var isOwn = model.team == CoreGame.GameUtils.GetPlayerTeam();

        agent.updateRotation = true;

        // Initial facing is +x for the player's team and -x for the other team, before any
        // rotation logic runs.
        if (isOwn)
        {
            transform.LookAt(transform.position + Vector3.right);
        }
        else
        {
            transform.LookAt(transform.position + Vector3.left);
        }

        gameObject.tag = "Unit";

        var minionColor = 0;
        var isMinion = false;
        if (model.type == GameObjectType.Minion)
        {
            minionColor = isOwn ? 0 : 1;
            isMinion = true;
        }

        var changedMaterial = false;
        if (isMinion)
        {
            // Renderer.materials returns a copy, so only the first slot is replaced in that copy
            // and the array is assigned back.
            var skins = GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach (var skin in skins)
            {
                if (skin != null && materials.Length > minionColor)
                {
                    changedMaterial = true;
                    var materialsCopy = skin.materials;
                    materialsCopy[0] = materials[minionColor];
                    skin.materials = materialsCopy;
                }
            }
        }

        var characterEffects = GetComponent<CharacterEffects>();
        if (characterEffects)
        {
            // CharacterEffects is told to reset original materials only when a minion material was
            // actually swapped.
            characterEffects.resetOriginalMaterialsOnPostStart = isMinion && changedMaterial;
        }

        CalculateDribbleSkew();

        if (model.type == GameObjectType.Unit)
        {
            Common.Parameters parameters = new Common.Parameters();
            parameters.Add("name", gameObject.name);
            parameters.Add("team", model.team.ToString());
            parameters.Add("lane", model.lane.ToString());
            Messenger<Common.Parameters>.Broadcast(MessengerEventsEnum.UNIT_DEPLOYED, parameters);
        }

        GetComponent<CharacterUI>().SetModel(model);

        HintViewer hintViewer = GetComponent<HintViewer>();
        if (hintViewer)
        {
            hintViewer.SetModel(model);
        }
    }

    /// <summary>
    /// Fires the trigger for an attack or power charge and records the charge target. The depth
    /// parameter defaults to 0 when missing and is truncated to an int. Only depth 0 fires a
    /// trigger, and a dead unit or a missing animator ignores the event.
    /// </summary>
    public void OnViewCharge(ViewEventArgs args)
    {
        var type = args.powerType;
        var depth = (int)(args.parameters == null || !args.parameters.Keys.Contains("depth") ? 0f : args.parameters["depth"]);
        
        if (state == State.Dead || animator == null)
        {
            return;
        }

        var id = 0;
        if (depth == 0)
        {
            var shouldSet = false;
            switch (type)
            {
                default:
                case PowerType.None:
                    shouldSet = animHasParams.Attack;
                    id = AnimParameter.Attack;
                    break;
                case PowerType.Active:
                    switch (powerupParam)
                    {
                        default:
                        case PowerUpParam.PowerUp:
                            id = AnimParameter.PowerUp;
                            shouldSet = animHasParams.PowerUp;
                            break;
                        case PowerUpParam.PowerUpB:
                            id = AnimParameter.PowerUpB;
                            shouldSet = animHasParams.PowerUpB;
                            break;
                        case PowerUpParam.PowerUpC:
                            id = AnimParameter.PowerUpC;
                            shouldSet = animHasParams.PowerUpC;
                            break;
                    }

                    // If the selected PowerUpB or PowerUpC trigger is absent from the animator, it
                    // falls back to PowerUp when that exists.
                    if (!shouldSet)
                    {
                        id = AnimParameter.PowerUp;
                        shouldSet = animHasParams.PowerUp;
                    }
                    break;
                case PowerType.Automatic:
                    shouldSet = animHasParams.Auto;
                    id = AnimParameter.Auto;
                    break;
            }
            if (shouldSet)
            {
                animator.SetTrigger(id);
            }
        }

        if (args.target != model && args.target != null)
        {
            target = args.target;
        }
    }

    public void OnViewAttack(ViewEventArgs args)
    {
        // Set target to fix attack on change (for example, different unit appeared between the minion and the start of the attack)
        if (args.target != model && args.target != null)
        {
            target = args.target;
        }
    }

    /// <summary>
    /// Only marks the state. The next FixedUpdate does the warp.
    /// </summary>
    public void OnViewTeleport(ViewEventArgs args)
    {
        if (state != State.Dead)
            state = State.Teleporting;
    }

    public void OnViewIdle(ViewEventArgs args)
    {
    }

    /// <summary>
    /// Clearing the target hands rotation back to the agent unless the unit is Stationary.
    /// </summary>
    public void OnViewWalk(ViewEventArgs args)
    {             
        recalculateSpeed = true;
        target = null;
    }

    /// <summary>
    /// Plays death animations and disables collision so teammates stop dodging this unit. It drops
    /// the reservation, broadcasts the loss, starts screen effects, and schedules deactivation.
    /// Repeated calls after death do nothing.
    /// </summary>
    public void OnViewDestroyed(ViewEventArgs args)
    {
        if (state != State.Dead)
        {
            if (animHasParams.Stun)
            {
                animator.SetBool(AnimParameter.Stun, false);
            }
            if (animHasParams.Dead)
            {
                animator.SetBool(AnimParameter.Dead, true);
            }
            if (animHasParams.Die)
            {
                animator.SetTrigger(AnimParameter.Die);
            }

            // A shoved non-Invoker keeps its agent enabled, because Update goes on warping it
            // through the shove while Dead.
            if (shoved && model.type != GameObjectType.Invoker)
            {
                obstacle.enabled = false;
                agent.enabled = true;
            }
            else
            {
                obstacle.enabled = false;
                agent.enabled = false;
            }

            var collider = GetComponent<Collider>();
            if (collider != null)
            {
                collider.enabled = false;
            }

            state = State.Dead;
            target = null;

            RemoveTicket();

            Common.Parameters parameters = new Common.Parameters();
            parameters.Add("name", gameObject.name);
            parameters.Add("team", model.team.ToString());
            Messenger<Common.Parameters>.Broadcast(MessengerEventsEnum.UNIT_DESTROYED, parameters);

            if (model.unitType != UnitType.Invoker)
            {
                // Get the UI camera
                var uiCamera = NGUITools.FindCameraForLayer(
                    LayerMask.NameToLayer("Ui menus"));

                // Switch to 3D camera 2D
                var cam3d = NGUITools.FindCameraForLayer(gameObject.layer);
                // The unit's position is projected through the camera that renders its layer. The
                // distance for ViewportToWorldPoint on the UI camera is the negated UI camera z.
                var viewportPos = cam3d.WorldToViewportPoint(transform.position);
                viewportPos.z = -uiCamera.transform.position.z;

                // A unit of the other team spawns the SuperPower effect at its screen point. A
                // player Unit spawns the deploy particle instead.
                if (model.team != GameManager.Instance.GetPlayerTeam())
                {
                    var superPower = FindObjectOfType<SuperPower>();
                    if (superPower != null)
                    {
                        superPower.StartAt(uiCamera.ViewportToWorldPoint(viewportPos));
                    }
                }
                else if (model.type == GameObjectType.Unit)
                {
                    var minionSpawnPower = FindObjectOfType<MinionDeployParticle>();
                    if (minionSpawnPower != null)
                    {
                        minionSpawnPower.StartAt(uiCamera.ViewportToWorldPoint(viewportPos));
                    }
                }
            }

            if (model != null && model.type == GameObjectType.Invoker)
            {
                // An Invoker's death makes the camera controller follow its body.
                var cameraController = CameraController.Instance;
                if (cameraController)
                {
                    cameraController.StartFollow(gameObject, true);
                }
            }

            if (destroyTime >= 0)
            {
                StartCoroutine(RemoveFromScene());
            }

            // Only Invoker deaths send the battle_destroy tracking event, carrying mode, battle,
            // object name and model id.
            if (model.type == GameObjectType.Invoker)
            {
                const string eventName = "battle_destroy";

                Dictionary<string, string> eventDetails = new Dictionary<string, string>();
                eventDetails.Add("mode_id", GameManager.NextGameMode.ToString());
                eventDetails.Add("battle_id", GameManager.Instance.BattleId);
                eventDetails.Add("object_id", gameObject.name);
                eventDetails.Add("index", model.gameObjectId.ToString());

                TrackingClient.trackCustomEvent(eventName, eventDetails);
            }
        }
    }

    /// <summary>
    /// Deactivates at once, without the delay or animation reset of RemoveFromScene.
    /// </summary>
    public void OnRemoved()
    {
        agent.enabled = false;
        obstacle.enabled = false;
        gameObject.SetActive(false);
        RemoveTicket();
    }

    public void OnViewStatModifierEnd(ViewEventArgs args)
    {
    }

    /// <summary>
    /// Waits destroyTime seconds, then disables navigation and the GameObject, and clears Interrupt
    /// for reuse.
    /// </summary>
    private IEnumerator RemoveFromScene()
    {
        yield return new WaitForSeconds(destroyTime);

        agent.enabled = false;
        obstacle.enabled = false;
        
        gameObject.SetActive(false);

        if (animHasParams.Interrupt)
        {
            animator.SetBool(AnimParameter.Interrupt, false);
        }
    }

    public void OnViewStunnedBegin(ViewEventArgs args)
    {
        if (state != State.Dead)
        {
            if (animHasParams.Stun)
            {
                animator.SetBool(AnimParameter.Stun, true);
            }

            state = State.Stunned;
        }
    }

    /// <summary>
    /// Returns to Stationary. The next FixedUpdate switches to Walking if the model has drifted or
    /// moved.
    /// </summary>
    public void OnViewStunnedEnd(ViewEventArgs args)
    {
        if (state != State.Dead)
        {
            if (animHasParams.Stun)
            {
                animator.SetBool(AnimParameter.Stun, false);
            }
            if (animHasParams.Interrupt)
            {
                animator.SetBool(AnimParameter.Interrupt, false);
            }

            state = State.Stationary;
        }
    }

    /// <summary>
    /// Sets up a shove toward the lane point given by the event. The destination lies on the line
    /// from the shover through this unit, at the event point's x, clamped in z between walls. Speed
    /// is then rescaled so the slide ends exactly when the shove time runs out.
    /// </summary>
    public void OnViewShovedBegin(ViewEventArgs args)
    {
        shoveData.speed = Mathf.Abs(args.parameters["speed"]);
        shoveData.time = args.parameters["time"];


        var target = CoreGame.GameUtils.FindUnityGameObject(args.target.gameObjectId);
        var targetPosition = CoreGame.GameUtils.GetPosition(Globals, args.position, args.lane);
        var targetPos = new Vector2(targetPosition.x, targetPosition.z);
        var ownPoint = new Vector2(gameObject.transform.position.x, gameObject.transform.position.z);
        var shoverPoint = new Vector2(target.transform.position.x, target.transform.position.z);
        // Crosses the shover-to-self line with the vertical line through the event point in the
        // x-z plane. The result's y component holds a world z.
        var targetPointOrigin = InGame.Utils.MathUtils.LineIntersectionPoint(ownPoint, shoverPoint, targetPos, targetPos + Vector2.down);

        var initRcPos = targetPosition + new Vector3(0, 0.25f, 0);

        RaycastHit wallUpHit;
        RaycastHit wallDownHit;
        bool wallUpDetected = Physics.Raycast(initRcPos, Vector3.forward, out wallUpHit, WALL_RAY_DISTANCE, 1 << WALL_LAYER_INDEX); // WALL_LAYER_INDEX is Walls
        bool wallDownDetected = Physics.Raycast(initRcPos, Vector3.back, out wallDownHit, WALL_RAY_DISTANCE, 1 << WALL_LAYER_INDEX); // WALL_LAYER_INDEX is Walls

        Debug.DrawRay(initRcPos, Vector3.forward * WALL_RAY_DISTANCE, Color.yellow, shoveData.time);
        Debug.DrawRay(initRcPos, Vector3.back * WALL_RAY_DISTANCE, Color.yellow, shoveData.time);

        Debug.DrawRay(wallUpHit.point, Vector2.up * 4, Color.yellow, shoveData.time);
        Debug.DrawRay(wallDownHit.point, Vector2.up * 4, Color.yellow, shoveData.time);
        Debug.DrawRay(initRcPos, Vector2.up * 2, Color.yellow, shoveData.time);

        // With no wall hit, falls back to 20 and 0 (or 0 and -20) from MAX_LANE_HALFWIDTH and the
        // sign of the target z, so clamping still has two bounds on the target's side.
        var upWall = wallUpDetected ? wallUpHit.point.z : MAX_LANE_HALFWIDTH * Mathf.Sign(targetPosition.z) + MAX_LANE_HALFWIDTH;
        var backWall = wallDownDetected ? wallDownHit.point.z : MAX_LANE_HALFWIDTH * Mathf.Sign(targetPosition.z) - MAX_LANE_HALFWIDTH;

        // Pulls each bound 0.01 toward the ray origin.
        upWall -= WALL_SEPARATION * Mathf.Sign(upWall - initRcPos.z);
        backWall -= WALL_SEPARATION * Mathf.Sign(backWall - initRcPos.z);

        // Keeps the agent's radius clear of both bounds, whichever order the walls are in.
        var downClamp = Mathf.Min(upWall, backWall) + agent.radius;
        var upClamp = Mathf.Max(upWall, backWall) - agent.radius;
        targetPointOrigin.y = Mathf.Clamp(targetPointOrigin.y, downClamp, upClamp);
        shoveData.targetPos = new Vector3(targetPointOrigin.x, gameObject.transform.position.y, targetPointOrigin.y);
        shoveData.direction = shoveData.targetPos - gameObject.transform.position;

        var desiredDistance = shoveData.speed * shoveData.time;
        var clampedDistance = shoveData.direction.magnitude;
        // For example, speed 10 and time 0.5 want 5 units. If the clamped distance is 3, the speed
        // becomes 6.
        shoveData.speed *= (clampedDistance / desiredDistance);

        shoveData.direction.Normalize();

        Debug.DrawRay(gameObject.transform.position + new Vector3(0, 0.25f, 0), shoveData.direction * shoveData.speed * shoveData.time, Color.green, shoveData.time);
        Debug.DrawRay(new Vector3(targetPointOrigin.x, 0, targetPointOrigin.y), Vector3.up * 3, Color.green, shoveData.time);

        // Update now warps each frame and FixedUpdate skips steering. The reservation is dropped
        // because the unit leaves its spot.
        shoved = true;
        RemoveTicket();

    }

    public void OnViewShovedEnd(ViewEventArgs args)
    {
    }

    /// <summary>
    /// Records the projectile target. A positive ride parameter puts the unit in Riding toward that
    /// target, or toward the event's lane point when there is none. The agent and obstacle are
    /// disabled, and Update moves the body by warping.
    /// </summary>
    public void OnViewProjectile(ViewEventArgs args)
    {
        if (args.target != model && args.target != null)
        {
            target = args.target;
        }

        if (args.parameters["ride"] > 0 && state != State.Dead)
        {
            rideData.speed = Mathf.Abs(args.parameters["speed"]);

            var target = args.target == null ? null : CoreGame.GameUtils.FindUnityGameObject(args.target.gameObjectId);

            rideData.target = target;
            rideData.targetPos = target != null ? target.transform.position : CoreGame.GameUtils.GetPosition(Globals, args.position, args.lane);

            state = State.Riding;
            obstacle.enabled = false;
            agent.enabled = false;

            RemoveTicket();
        }
    }

    public void OnViewDeploy(ViewEventArgs args)
    {
    }

    /// <summary>
    /// Only a riding unit reacts. It returns to Stationary with the agent re-enabled and clears the
    /// ride data.
    /// </summary>
    public void OnViewRideEnd(ViewEventArgs args)
    {
        if (state == State.Riding && state != State.Dead)
        {
            state = State.Stationary;

            if (animHasParams.RideOver)
            {
                animator.SetTrigger(AnimParameter.RideOver);
            }
            rideData.speed = 0f;
            rideData.target = null;
            rideData.targetPos = Vector3.zero;

            obstacle.enabled = false;
            agent.enabled = true;
        }
    }

    /// <summary>
    /// A nonzero interrupt parameter sets Interrupt. OnViewStart, OnViewStunnedEnd and
    /// RemoveFromScene clear it again.
    /// </summary>
    public void OnViewAttackIdle(ViewEventArgs args)
    {
        target = null;

        if (animHasParams.Interrupt && args.parameters != null && args.parameters.ContainsKey("interrupt") && args.parameters["interrupt"] != 0f)
        {
            animator.SetBool(AnimParameter.Interrupt, true);
        }
    }

    public void OnViewEvadeBegin(ViewEventArgs args)
    {
    }

    public void OnViewEvadeEnd(ViewEventArgs args)
    {
    }

    public void OnViewBonusActivate(ViewEventArgs args)
    {
    }

	/// <summary>
	/// Applies to any unit whose model is on the red team. It sets the CharacterEffects effect name
	/// from the message's shader entry, or an empty string when the entry is absent.
	/// </summary>
	private void OnHighlightInvokerRed(Common.Parameters parameters)
	{
        if (model != null && model.team == PlayerTeam.Red) 
        {
            string shader = parameters.ParseString("shader", string.Empty);
            GetComponent<CharacterEffects>().EffectName = shader;
        }
	}

	/// <summary>
	/// Blue-team counterpart of the red handler: same shader lookup and effect assignment.
	/// </summary>
	private void OnHighlightInvokerBlue(Common.Parameters parameters)
	{
        if (model != null && model.team == PlayerTeam.Blue)
        {
            string shader = parameters.ParseString("shader", string.Empty);
            GetComponent<CharacterEffects>().EffectName = shader;
        }
	}
    #endregion
}
