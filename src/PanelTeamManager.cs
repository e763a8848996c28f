/*
 * Builds the unit card grids for the team screen from the player profile, and marks the cards
 * already placed in the current army's slots. Populate runs on enable and on every TEAM_CHANGED
 * message. It sorts owned units by rarity, routes each one to the invokers, titans or heroes grid,
 * and reuses pooled cards keyed by GameObject name, so repeated populates do not duplicate cards.
 * After each populate, a flag makes Update start one pair of delayed relayout coroutines. On
 * disable, a copy of the armies taken on enable is compared slot by slot with the live armies, and
 * per-team change counts are sent to tracking.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Lanes;
using Army = ServiceMessages.Army;
using GameObject = UnityEngine.GameObject;
using ServiceMessages;
using Common;
using Model;
using System.Collections;

/// <summary>
/// Start whit a list of playerProfile units and armies,
/// populate the cards grids (invokers,titans y heroes)
/// and fill the corresponding team slot.
/// </summary>
public class PanelTeamManager : MonoBehaviour
{
	public static PanelTeamManager instance;

	public UIGrid grid_invokers;
	public UIGrid grid_titans;
	public UIGrid grid_heroes;

	public GameObject HeroCardPrefab;
	public UIScrollView scrollView;
	public UITable table;

	private bool bUpdateDone;
	private GridTeamManager gridTeamManager;
	/// <summary>
	/// Cards created so far, found by GameObject name, which is the unit name; later populates
	/// reparent these cards instead of creating new ones.
	/// </summary>
	private List<UnityEngine.GameObject> cardsPool = new List<UnityEngine.GameObject>();
	/// <summary>
	/// Copy of the armies taken in OnEnable, compared with the live armies in TrackTeamChanges.
	/// </summary>
	private List<Army> previousArmies;

	void Awake()
	{
		instance = this;
		gridTeamManager = FindObjectOfType<GridTeamManager>();
		// Registered in Awake and removed in OnDestroy, so team changes repopulate the grids even
		// while the panel is disabled.
		Messenger.AddListener(MessengerEventsEnum.TEAM_CHANGED, Populate);
		NGUITools.DestroyChildren(grid_invokers.transform);
		NGUITools.DestroyChildren(grid_titans.transform);
		NGUITools.DestroyChildren(grid_heroes.transform);
	}

	void OnDestroy()
	{
		Messenger.RemoveListener(MessengerEventsEnum.TEAM_CHANGED, Populate);
	}

	void OnEnable()
	{		
		Populate();
		Messenger.AddListener(MessengerEventsEnum.CHANGE_SPONSORED_UNIT, sponsoredChanged);
		var data = PlayerProfile.Instance.data;
		previousArmies = data.armies.Select((a) => { return a.Copy(); } ).ToList();
	}
	
	void OnDisable()
	{
		Messenger.RemoveListener(MessengerEventsEnum.CHANGE_SPONSORED_UNIT, sponsoredChanged);
		TrackTeamChanges();
	}

	void TrackTeamChanges()
	{
		var currentArmies = PlayerProfile.Instance.data.armies;
		// Slots are compared by position: a previous team [a,b,c] against a current [a,d,e]
		// reports nb_changes 2, and a team with no differing slot sends no event.
		for(int j=0; j<previousArmies.Count; j++)
		{
			int changedSlots = 0;
			for(int i=0; i<previousArmies[j].heroes.Count; i++)
			{				
				if (previousArmies[j].heroes[i] != currentArmies[j].heroes[i]) {
					changedSlots++;
				}
			}
			if (changedSlots > 0)
			{
				var eventName = "team_change";
				var properties = new Dictionary<string, string>();
				properties.Add("team_id", j.ToString());
				properties.Add("nb_changes", changedSlots.ToString());
				TrackingClient.trackCustomEvent(eventName, properties);
			}
		}
	}
	 
	
	void Update()
	{
		if (!bUpdateDone) {
			StartCoroutine(RefreshScroll());
			StartCoroutine(RefreshGrids());
			bUpdateDone = true;
		}
	}

	IEnumerator RefreshScroll()
	{
		yield return new WaitForSeconds(0.1f);
		table.repositionNow = true;
	}

	IEnumerator RefreshGrids()
	{
		yield return new WaitForSeconds(0.1f);
		grid_invokers.Reposition();
		grid_titans.Reposition();
		grid_heroes.Reposition();
	}	
	
	void Populate()
	{		
		// Sorted ascending by the rarity's integer value; units missing from content get
		// Rarity.None for sorting and are then skipped below with a warning.
		var units = PlayerProfile.Instance.data.units.OrderBy(u => Lanes.Content.UnitsData.ContainsKey(u.name) ? (int)Lanes.Content.UnitsData[u.name].rarity : (int)Common.Rarity.None);
		foreach (var serviceUnit in units)			
		{
			Army serviceArmy = PlayerProfile.Instance.data.armies[PlayerProfile.Instance.data.currentArmy];

			//Get the needed data to fill the CardSlotController 
			if (!Lanes.Content.UnitsData.ContainsKey(serviceUnit.name))
			{
				UnityEngine.Debug.LogWarning("Unit not found in CoreContent: " + serviceUnit.name);
				continue;
			}

			// An unavailable unit gets no card update this pass; a pooled card from an earlier
			// pass stays where it was.
			if (!serviceUnit.isAvailable())
			{
				continue;
			}

			Lanes.UnitData dataUnit = Lanes.Content.UnitsData[serviceUnit.name];

			//Determine the correct Grid. (Invokers, Titans or Heroes)
			UIGrid grid;
			switch (dataUnit.category)
			{
				case Category.Invoker:
					grid = grid_invokers;
					break;					
				case Category.TitanDps:
				case Category.TitanSupport:
				case Category.TitanTank:
					grid = grid_titans;
					break;
				default:
					grid = grid_heroes;
					break;
			}
			
			UnityEngine.GameObject heroCard = null;			
			//create and fill cards
			if (!cardsPool.Exists((u) => { return u.name == serviceUnit.name; }))
			{				
						heroCard = NGUITools.AddChild(grid.gameObject, HeroCardPrefab);
						heroCard.name = serviceUnit.name;
						cardsPool.Add(heroCard);
			}
			else //Reuse the cards
			{
						heroCard = cardsPool.Find((u) => { return u.name == serviceUnit.name; });
						heroCard.transform.parent = grid.transform;
			}

					heroCard.GetComponent<HeroCardController>().InitializeHero(serviceUnit);
			// -1 means the unit is in no slot of the current army; otherwise its card fills that
			// slot.
			int indexSlot = serviceArmy.heroes.FindIndex(o => { return o == serviceUnit.name; });
			if (indexSlot != -1) {
				this.gridTeamManager.FillSlot(heroCard.GetComponent<HeroCardController>(), indexSlot);
				heroCard.GetComponent<HeroCardController>().SetAssigned(indexSlot != -1, string.Empty);
			}
		}
		// Lets the next Update schedule one delayed relayout of the table and grids.
		bUpdateDone = false;
	}

	void sponsoredChanged()
	{
		Army serviceArmy = PlayerProfile.Instance.data.armies[PlayerProfile.Instance.data.currentArmy];
		foreach(var card in cardsPool)
		{
			int indexSlot = serviceArmy.heroes.FindIndex(o => { return o == card.name; });
			if (indexSlot != -1) {
				this.gridTeamManager.FillSlot(card.GetComponent<HeroCardController>(), indexSlot);
				card.GetComponent<HeroCardController>().SetAssigned(indexSlot != -1, string.Empty);
			}
		}
	}
}
