/*
 * HUD button that deploys minions through a two-step choice. A click sets the static selected
 * flag, clears any hero selection and shows the lane picker. The next LANE_CLICK message then
 * spawns minions in that lane, selects it and clears the flag. Each LateUpdate mirrors the
 * player's minion spawner pool into animator flags, a count label, a cooldown fill and a pool-full
 * marker. The VisualManager is shared statically and is looked up by whichever instance starts
 * first.
 */
using UnityEngine;
using System.Linq;
using Lanes;
using InGame.Utils;

public class Hud_MinionDeploy : MonoBehaviour
{
	public UI2DSprite icon;
	public UISprite fill;
	public UILabel label;
	[Lanes.Comment("{0} - available\n{1} - pool size")]
	public string labelFormat = "{0}/{1}";
	public GameObject poolFull;

	class AnimParam
	{
		// parameters
		public static int PoolEmpty = Animator.StringToHash ("poolEmpty");
		public static int PoolFull = Animator.StringToHash ("poolFull");
		public static int PoolUp = Animator.StringToHash ("poolUp");
		public static int IsSelected = Animator.StringToHash("isSelected");
		public static int IsInvoked = Animator.StringToHash("isInvoked");
	}

	/// <summary>
	/// Records which parameters the animator really defines, so LateUpdate only sets the ones the
	/// controller has.
	/// </summary>
	struct HasAnimParam
	{
		internal bool PoolEmpty;
		internal bool PoolFull;
		internal bool PoolUp;
		internal bool IsSelected;
		internal bool IsInvoked;

		internal void Set(Animator animator)
		{
            var parameterNames = animator.parameters.Select(p => p.name);
			PoolEmpty = parameterNames.Contains("poolEmpty");
			PoolFull = parameterNames.Contains("poolFull");
			PoolUp = parameterNames.Contains("poolUp");
			IsSelected = parameterNames.Contains("isSelected");
			IsInvoked = parameterNames.Contains("isInvoked");
		}
	}

	Animator animator;
	GameManager gameManager;
	internal static bool selected;
	static VisualManager vm;
	/// <summary>
	/// Seconds left on the isInvoked flag; a spawn sets it to 0.5, and it counts down only while
	/// the animator has isInvoked.
	/// </summary>
	float invoked;
	BoxCollider boxCollider;
	bool colliderEnabled = true;
	HasAnimParam hasAnimParam;
	int prevPoolAmount;

	bool ColliderEnabled
	{
		get
		{
			return colliderEnabled;
		}
		set
		{
			// Touches the collider only when the value actually changes.
			if (value != colliderEnabled)
			{
				boxCollider.enabled = colliderEnabled = value;
			}
		}
	}

	void Awake()
	{
		if (!gameManager)
		{
			gameManager = FindObjectOfType<GameManager>();
		}

		animator = GetComponent<Animator>();
		hasAnimParam.Set(animator);

		NGUITools.AddWidgetCollider (gameObject);
		boxCollider = GetComponent<BoxCollider> ();

		Messenger<int>.AddListener (MessengerEventsEnum.LANE_CLICK, OnLaneClick);
	}

	void OnEnable()
	{
		if (!SROptions.Current.Minions)
		{
			gameObject.SetActive(false);
		}
	}

	void OnDestroy()
	{
		Messenger<int>.RemoveListener(MessengerEventsEnum.LANE_CLICK, OnLaneClick);
	}

	void OnLaneClick(int laneId)
	{
		// Only a lane click that follows OnClick spawns anything; clearing selected stops later
		// lane clicks from spawning again.
		if (selected)
		{
			gameManager.SpawnMinions(laneId);
			vm.laneSelectionController.SelectLane(laneId, true);
			selected = false;
			invoked = 0.5f;
		}
	}

	public void OnClick()
	{
		Hud_HeroDeploy.Unselect();

		selected = true;
		vm.laneSelectionController.Show();
	}

	void Start() 
	{
		if (vm == null)
		{
			vm = FindObjectOfType<VisualManager>();
		}

		icon.sprite2D = gameManager.GetPlayerConfig().minion.GetAvatarS(Lanes.Avatar.Hud);
	}

	void LateUpdate()
	{
		Common.MinionSpawnerComponent spawner = gameManager.GetPlayerInvoker().MinionSpawnerComponent;

		if (hasAnimParam.IsSelected)
		{
			animator.SetBool (AnimParam.IsSelected, selected);
		}
		if (hasAnimParam.IsInvoked)
		{
			animator.SetBool (AnimParam.IsInvoked, (invoked -= Time.deltaTime) > 0);
		}
		if (hasAnimParam.PoolEmpty)
		{
			animator.SetBool (AnimParam.PoolEmpty, spawner.PoolAmount == 0);
		}
		if (hasAnimParam.PoolFull)
		{
			animator.SetBool (AnimParam.PoolFull, spawner.PoolAmount == spawner.Tier.spawnMinionPoolSize);
		}
		if (hasAnimParam.PoolUp)
		{
			// Fires when the pool grew since the previous frame; prevPoolAmount starts at 0, so
			// the first frame with any minions fires it too.
			if (spawner.PoolAmount > prevPoolAmount)
			{
				animator.SetTrigger (AnimParam.PoolUp);
			}
		}

		if (label)
		{
			label.text = string.Format (labelFormat, spawner.PoolAmount, spawner.PoolCap);
		}

		if (fill)
		{
			// Shows cooldown progress: with 3 of 4 seconds left, fill is 0.25.
			fill.fillAmount = 1f - spawner.PoolCooldown / spawner.Tier.spawnMinionPoolCooldown;
		}

		if (poolFull)
		{
			poolFull.SetActive (spawner.PoolAmount >= spawner.Tier.spawnMinionPoolSize);
		}

		prevPoolAmount = spawner.PoolAmount;
	}
}
