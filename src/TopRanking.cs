/*
 * Shows a paged, scrollable season ranking list fed by ClientSession messages, recycling slot
 * objects across three pages. OnEnable asks for the player's rank, OnPlayerRanking then requests a
 * first page, and OnRankingPage fills whichever page is void with the received entries. As slots
 * report themselves hidden through OnHidden, the scroll direction is inferred; near either loaded
 * edge one page is dropped and reused for the next request, so top and bottom follow the loaded
 * range. An optional overlay copy of the player's slot is repositioned every LateUpdate and shown
 * or hidden against the scroll panel's bounds.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Lanes;
using InGame.Utils;

public class TopRanking : MonoBehaviour {

	public GameObject slotPrefab;
	public GameObject panelProfile;
	[Tooltip("Activated before entries are available")]
	public GameObject loading;
	[Tooltip("Activated when entries are available")]
	public GameObject loaded;
	[Tooltip("Activated when nobody is in the rank (for instance, right at the beginning of the season)")]
	public GameObject noEntries;
	[Tooltip("Activated when there are entries, but the player is not among them")]
	public GameObject notRanked;
	public UIScrollView scroll;
	public GameObject overlayedProfileParent;

	public UIGrid grid;

	/// <summary>
	/// Ranks up to this value are not centered on; if the whole list is shorter than this,
	/// scrolling stays disabled.
	/// </summary>
	public int dontCenterFirstNRanks;
	public bool showSlotsLoadingOnEnable = true;
	public PageInit defaultPageInit = PageInit.TopRanks;
	/// <summary>
	/// A player-centered request spans playerRank minus this to playerRank plus this, e.g. 25 gives
	/// 51 ranks.
	/// </summary>
	public int newPageCenteredHalfSize = 25;
	/// <summary>
	/// When a hidden slot is this many ranks or fewer from the loaded top or bottom, OnHidden
	/// requests the adjacent page.
	/// </summary>
	public int nextPageThreshold = 15;
	public int nextPageSize = 25;

	public PlayerRankVariation playerRankVariation = PlayerRankVariation.GoToPlayerRanks;

	public bool useOverlayPlayerProfile = true;
	public int overlayProfileAdjustDepth = 100;

	[Serializable]
	public class RankEvolutionSettings {
		[Tooltip("Use the up arrow")]
		public bool useRankUp = false;
		[Tooltip("Use the equals symbol")]
		public bool useRankSame = false;
		[Tooltip("Use the down arrow")]
		public bool useRankDown = false;
	}
	[NonSerialized] // Not serialized due to an inconvenience with serializer: values were not saved, so edited values on the editor would revert to default on play
	public RankEvolutionSettings rankEvolution = new RankEvolutionSettings();

	public enum PageInit { None = 0, TopRanks = 1, PlayerRanks = 2 }
	public enum PlayerRankVariation {
		DisableButton,
		GoToPlayerRanks
	}

	bool centerOnPlayer = false;

	/// <summary>
	/// Lowest and highest rank loaded or already requested; -1 means nothing is loaded.
	/// </summary>
	long top = -1;
	long bottom = -1;
	/// <summary>
	/// Range of the latest SeasonRanking request; OnRankingPage compares the reply's last rank with
	/// requestedTo to detect the end of the list.
	/// </summary>
	long requestedFrom = 0;
	long requestedTo = 0;

	/// <summary>
	/// Rank passed to the previous OnHidden call, used to infer scroll direction and to anchor grid
	/// repositioning; -1 until the first call.
	/// </summary>
	long lastHidden = -1;

	/// <summary>
	/// A contiguous rank range and its pooled slots. A page counts as void when from or to is not
	/// positive, which is how free pages are found for reuse.
	/// </summary>
	class Page {
		internal long from;
		internal long to;
		internal List<RankingSlot> items;
		internal Page(long from, long to, List<RankingSlot> items) {
			this.from = from;
			this.to = to;
			this.items = items;
		}
		/// <summary>
		/// Clears the slots and sets their ranking to -1, which CheckRealPlayerRankingLife treats
		/// as a dropped slot. With unparent false the slots stay in the grid.
		/// </summary>
		internal void Drop(bool unparent = true) {
			from = -1;
			to = -1;
			foreach(var it in items) {
				it.Clear();
				it.ranking = -1;
				if(unparent) {
					it.transform.parent = null;
					it.gameObject.SetActive(false);
				}
			}
		}
		/// <summary>
		/// Resizes the pool to exactly to - from + 1 slots, e.g. 25 pooled slots for ranks 1..51
		/// keeps 25 and adds 26. Slots get negative rankings (-rank) to mark them as loading
		/// placeholders for the grid sort.
		/// </summary>
		internal void Create(TopRanking mainController, GameObject parent, GameObject slotPrefab, long from, long to) {
			int w;
			// Reuse existing slots
			for(w = 0; w < items.Count && from + w <= to; ++w) {
				RankingSlot rs = items[w];
				rs.mainController = mainController;
				rs.Clear();
				rs.ranking = -(from + w);
				rs.transform.parent = parent.transform;
				rs.transform.localScale = Vector3.one;
				rs.name = slotPrefab.name + "(Loading-" + rs.ranking + ")";
				rs.gameObject.SetActive(true);
			}
			// Destroy excess slots
			for(var i = items.Count - 1; i >= w; --i) {
				UnityEngine.Object.Destroy(items[i].gameObject);
				items.RemoveAt(i);
			}
			// Create some slots
			for(var i = from + w; i <= to; ++i) {
				RankingSlot rs = NGUITools.AddMissingComponent<RankingSlot>(NGUITools.AddChild(parent, slotPrefab));
				rs.transform.localScale = Vector3.one;
				rs.mainController = mainController;
				rs.ranking = -i;
				items.Add(rs);
				rs.name = slotPrefab.name + "(Loading-" + rs.ranking + ")";
				rs.gameObject.SetActive(true);
			}
		}
		public bool isVoid { get { return from <= 0 || to <= 0; } }
		internal void Destroy() {
			from = -1;
			to = -1;
			foreach(var it in items) {
				if(it != null) {
					UnityEngine.Object.Destroy(it.gameObject);
				}
			}
			items.Clear();
		}
	}

	/// <summary>
	/// Three pools; at most three rank ranges are held at once.
	/// </summary>
	Page[] pages = new Page[3];

	PageInit currentPageInit;

	RankingSlot realPlayerRanking = null;
	RankingSlot fakePlayerRanking = null;

	/// <summary>
	/// Total number of ranks, set once a reply ends before the requested range or comes back empty;
	/// null while unknown.
	/// </summary>
	long? nRanks = null;
	/// <summary>
	/// Null when the server reports a rank of zero or below, i.e. the player is unranked.
	/// </summary>
	long? playerRank = null;

	/// <summary>
	/// While true, OnHidden ignores events and the overlay slot is hidden.
	/// </summary>
	bool loadingFirstPage = true;
	bool initFakePlayerProfile = false;

	RankingSlot VisibleRankSlot { get {
		// First slot reporting Visible, in page array order then item order.
		return pages.SelectMany(p => p.items.Where(i => i.Visible)).FirstOrDefault();
	} }

	Page GetPage(long ranking) {
		return pages.FirstOrDefault(p => p.from <= ranking && p.to >= ranking);
	}

	Page VoidPage { get { return pages.Where(p => p.isVoid).FirstOrDefault(); } }
	/// <summary>
	/// Non-void pages ordered by their starting rank; OnHidden recycles the one at the opposite end
	/// of the scroll direction.
	/// </summary>
	Page TopPage { get { return pages.Where(p => !p.isVoid).FirstInOrder(p => p.from); } }
	Page BottomPage { get { return pages.Where(p => !p.isVoid).LastInOrder(p => p.from); } }

	public void Awake() {
		// Removes whatever children the grid has before any pages are built.
		NGUITools.DestroyChildren(grid.transform);
	}

	public void OnEnable() {
		nRanks = null;
		fakePlayerRanking = null;
		realPlayerRanking = null;
		top = -1;
		bottom = -1;
		lastHidden = -1;
		centerOnPlayer = false;
		requestedFrom = 0;
		requestedTo = 0;
		if(centerReference) {
			centerReferencePosition = centerReference.position;
		}
		grid.sorting = UIGrid.Sorting.Custom;
		grid.onCustomSort = SortEntriesVoidDown; // Void entries we create here are expected to go always down
		// The page request is sent only after this reply arrives, since a player-centered page
		// needs playerRank.
		ClientSession.instance.Send("SeasonRankPosition", PlayerProfile.Instance.data.pub.id);
		ClientSession.instance.OnMessage += OnPlayerRanking;
		// Preallocates nextPageSize slots per page, then drops them so they wait unparented and
		// inactive until a page needs them.
		for(int b = 0; b < pages.Length; b++) {
			var p = pages[b] = new Page(-1L, -1L, new List<RankingSlot>());
			p.Create(this, grid.gameObject, slotPrefab, 1, nextPageSize);
			p.Drop();
		}
		if(showSlotsLoadingOnEnable) {
			// Fills the grid with loading placeholders the size of a centered page, e.g. 51 slots
			// for a half size of 25.
			VoidPage.Create(this, grid.gameObject, slotPrefab, 1, (newPageCenteredHalfSize * 2) + 1);
		}
		grid.Reposition();
		scroll.SetDragAmount(0, 0, true);
		if(loading) {
			loading.SetActive(true);
		}
		if(noEntries) {
			noEntries.SetActive(false);
		}
		if(notRanked) {
			notRanked.SetActive(false);
		}
		scroll.enabled = false;
	}

	public void OnDisable() {
		top = -1;
		bottom = -1;
		lastHidden = -1;
		centerOnPlayer = false;
		ClientSession.instance.OnMessage -= OnPlayerRanking;
		// Both handlers are removed because a page request may still be pending when the view
		// closes.
		ClientSession.instance.OnMessage -= OnRankingPage;
		foreach(var p in pages) {
			p.Destroy();
		}
		if(fakePlayerRanking) {
			Destroy(fakePlayerRanking.gameObject);
		}
		NGUITools.DestroyChildren(grid.transform);
	}

	/// <summary>
	/// Orders placeholders (negative ranking) before loaded slots, placeholders by ascending
	/// absolute rank, so a page loading above appears at the top.
	/// </summary>
	int SortEntriesVoidUp(Transform a, Transform b) {
		var ar = a.GetComponent<RankingSlot>().ranking;
		var br = b.GetComponent<RankingSlot>().ranking;
		return ar >= 0 ?
			(br >= 0 ? ar.CompareTo(br) : 1) :
			(br >= 0 ? -1 : br.CompareTo(ar))
			;
	}
	
	/// <summary>
	/// Mirror of SortEntriesVoidUp: loaded slots ascending first, placeholders after them, e.g.
	/// ranks 3, 4 then placeholders -5, -6.
	/// </summary>
	int SortEntriesVoidDown(Transform a, Transform b) {
		var ar = a.GetComponent<RankingSlot>().ranking;
		var br = b.GetComponent<RankingSlot>().ranking;
		return ar >= 0 ?
			(br >= 0 ? ar.CompareTo(br) : -1) :
			(br >= 0 ? 1 : br.CompareTo(ar))
			;
	}

	void OnPlayerRanking(ServiceMessages.Message m) {
		if(m.Type == "SeasonRankPosition") {
			ClientSession.instance.OnMessage -= OnPlayerRanking;
			// The handler unsubscribes itself before use, so it handles a single reply per
			// subscription.
			playerRank = m.GetLong(0);
			if(playerRank <= 0) {
				playerRank = null;
			}
			SetNewPageRequest(defaultPageInit);
			// The overlay is only built when the player has a rank.
			initFakePlayerProfile = playerRank.HasValue && useOverlayPlayerProfile;
		}
	}

	public void GoToTopRanks() {
		WipeRanking();
		SetNewPageRequest(PageInit.TopRanks);
	}

	public void GoToPlayerRanks() {
		// Reloading is skipped when the player's slot is already loaded, visible and within the
		// first dontCenterFirstNRanks ranks.
		if(!realPlayerRanking || !realPlayerRanking.Visible || realPlayerRanking.ranking > dontCenterFirstNRanks) {
			WipeRanking();
			SetNewPageRequest(PageInit.PlayerRanks);
		}
	}

	void WipeRanking() {
		top = -1;
		bottom = -1;
		foreach(var p in pages) {
			p.Drop(true);
			CheckRealPlayerRankingLife();
		}
		grid.Reposition();
		if(loading) {
			loading.SetActive(true);
		}
		if(noEntries) {
			noEntries.SetActive(false);
		}
		if(notRanked) {
			notRanked.SetActive(false);
		}
		scroll.enabled = false;
		lastHidden = -1;
		loadingFirstPage = true;
	}

	void CheckRealPlayerRankingLife() {
		// Drop sets ranking to -1, so a negative value means the slot was recycled and no longer
		// shows the player.
		if(realPlayerRanking && realPlayerRanking.ranking < 0) { // It got destroyed
			realPlayerRanking = null;
		}
	}

	void SetNewPageRequest(PageInit pageInit) {
		currentPageInit = pageInit;
		switch(pageInit) {
			case PageInit.PlayerRanks:
				if(playerRank.HasValue) {
					requestedFrom = playerRank.Value - newPageCenteredHalfSize;
					requestedTo = playerRank.Value + newPageCenteredHalfSize;
					// Near the top the range is clamped, e.g. rank 10 with half size 25 gives
					// -15..35, which becomes 1..35 (at least nextPageSize).
					if(requestedFrom <= 0) {
						requestedFrom = 1;
						requestedTo = Math.Max(nextPageSize, requestedTo);
					}
					centerOnPlayer = true;
				} else {
					SetNewPageRequest(PageInit.TopRanks);
					return;
				}
				break;
			case PageInit.TopRanks:
			default:
				requestedFrom = 1;
				requestedTo = nextPageSize;
				break;
		}
		// Each request subscribes OnRankingPage once, and the handler unsubscribes when its reply
		// arrives.
		ClientSession.instance.Send("SeasonRanking", requestedFrom, requestedTo);
		ClientSession.instance.OnMessage += OnRankingPage;
	}

	void OnRankingPage(ServiceMessages.Message m) {
		if(m.Type == "SeasonRanking") {
			if(loading) {
				loading.SetActive(false);
			}
			if(loaded) {
				loaded.SetActive(true);
			}
			loadingFirstPage = false;
			scroll.enabled = true;

			var rankingList = new ServiceMessages.RankingList();
			ClientSession.instance.OnMessage -= OnRankingPage;
			rankingList.ParseFromMessage(m);

			var playerId = PlayerProfile.Instance != null && PlayerProfile.Instance.data != null && PlayerProfile.Instance.data.pub != null ?
				PlayerProfile.Instance.data.pub.id : null;

			// The reply is written into the first void page; without one the reply is discarded.
			var page = VoidPage;
			if(page == null) {
				return;
			}

			// An empty reply means nothing exists at the requested range: with nothing loaded the
			// no-entries view is shown, otherwise the loaded bottom becomes the total.
			if(rankingList.entries.Count == 0) {
				page.Drop();
				CheckRealPlayerRankingLife();
				if(top == -1 && bottom == -1 && noEntries) {
					noEntries.SetActive(true);
				} else {
					nRanks = bottom;
					if(nRanks.HasValue && nRanks.Value < dontCenterFirstNRanks) {
						scroll.enabled = false;
					}
				}
				return;
			} else {
				if(noEntries) {
					noEntries.SetActive(false);
				}
				if(notRanked) {
					notRanked.SetActive(!playerRank.HasValue);
				}
			}

			var from = rankingList.entries.First().ranking;
			var to = rankingList.entries.Last().ranking;

			// A reply shorter than requested marks the end of the list, e.g. asking for 26..50 and
			// getting up to 42 sets nRanks to 42.
			if(to < requestedTo) {
				nRanks = to;
				if(nRanks.HasValue && nRanks.Value < dontCenterFirstNRanks) {
					scroll.enabled = false;
				}
			}

			page.from = from;
			page.to = to;
			if(from < top || top == -1) {
				top = from;
			}
			if(to > bottom || bottom == -1) {
				bottom = to;
			}

			var count = rankingList.entries.Count;
			// Slot i receives entry i, so slot order follows the reply order.
			page.Create(this, grid.gameObject, slotPrefab, from, to);

			int? nChild = null;
			for(var i = 0; i < count; ++i) {
				var entry = rankingList.entries[i];
				var isMe = playerId != null && entry.pub.id == playerId;
				var child = page.items[i];
				if(isMe) {
					nChild = i;
					realPlayerRanking = child;
				}
				child.InitWithProfile(entry, isMe);
				child.name = slotPrefab.name + entry.ranking;
				child.transform.localScale = Vector3.one;
			}

			RepositionGrid();

			// Only the first page after a request resets the drag position; currentPageInit then
			// becomes None so later pages keep the scroll.
			switch(currentPageInit) {
				case PageInit.TopRanks:
					currentPageInit = PageInit.None;
					scroll.SetDragAmount(0, 0, true);
					break;
				case PageInit.PlayerRanks:
					currentPageInit = PageInit.None;
					scroll.SetDragAmount(0.5f, 0.5f, true);
					break;
			}

			if(centerOnPlayer && nChild.HasValue) {
				centerOnPlayer = false;
				CenterOnChild(nChild.Value);
			}

			if(initFakePlayerProfile && playerRank.HasValue) {
				initFakePlayerProfile = false;
				if(fakePlayerRanking) {
					Destroy(fakePlayerRanking.gameObject);
				}
				// Overlay copy of the player's slot under overlayedProfileParent, built once per
				// initFakePlayerProfile and given raised widget and panel depths so it draws above
				// the list.
				fakePlayerRanking = NGUITools.AddMissingComponent<RankingSlot>(NGUITools.AddChild(overlayedProfileParent, slotPrefab));
				fakePlayerRanking.mainController = this;
				switch(playerRankVariation) {
					case PlayerRankVariation.DisableButton:
						foreach(var c in fakePlayerRanking.transform.GetComponentsInChildren<Collider>()) {
							Destroy(c);
						}
						break;
				}
				fakePlayerRanking.name = "Overlayed Player Slot";
				foreach(var w in fakePlayerRanking.GetComponentsInChildren<UIWidget>(true)) {
					w.depth += overlayProfileAdjustDepth;
				}
				foreach(var panel in fakePlayerRanking.GetComponentsInChildren<UIPanel>(true)) {
					panel.depth += overlayProfileAdjustDepth;
				}

				RepositionFakePlayerRanking();

				var entry = new ServiceMessages.RankingEntry();
				entry.ranking = playerRank.Value;
				entry.last_season_ranking = PlayerProfile.Instance.data.last_season_rank;
				entry.pub = PlayerProfile.Instance.data.pub;
				fakePlayerRanking.InitWithProfile(entry, true);
			}
		}
	}

	void LateUpdate() {
		if(fakePlayerRanking != null) { // If any ranking page was received
			if(!loadingFirstPage) {
				// Repositioned every frame so the overlay follows scrolling.
				RepositionFakePlayerRanking();
			} else {
				fakePlayerRanking.gameObject.SetActive(false);
			}
		}
	}

	void RepositionFakePlayerRanking() {
		// With only rank 1 loaded the overlay is hidden.
		if(top == 1 && bottom == 1) {
			fakePlayerRanking.gameObject.SetActive(false);
		} else {
			if(realPlayerRanking && realPlayerRanking.Visible) {
				fakePlayerRanking.transform.position = realPlayerRanking.gameObject.transform.position;
			} else {
				var vrs = VisibleRankSlot;
				if(vrs) {
					fakePlayerRanking.transform.position = vrs.gameObject.transform.position;
					// The bellow line only works because the ups are below this sorted down grid
					fakePlayerRanking.transform.position += new Vector3(0, playerRank.Value >= vrs.ranking ? -100 : 100, 0);
				}
			}
			var softDelta = scroll.panel.softBorderPadding ? -scroll.panel.clipSoftness : Vector2.zero;
			var constraint = new Vector3(softDelta.y + fakePlayerRanking.widget.width * -2, softDelta.y);
			// The boolean result of the bounds check decides whether the overlay is shown.
			var visible = UnityUtils.ConstrainTargetToBounds(scroll.panel, fakePlayerRanking.transform, true, -constraint, constraint);
			fakePlayerRanking.gameObject.SetActive(visible);
		}
	}

	void CenterOnChild(int nChild) { // Should be called right after a Page Reposition
		// The nth slot among those parented to the grid, in page order, matching the index of the
		// player's entry in the reply.
		var target = pages.SelectMany(p => p.items).Where(s => s.transform.parent == grid.transform).ElementAt(nChild);

		scroll.SetDragAmount(0, 0, true);
		grid.Reposition(); // Reposition again to get consistency in the scrollview panel
		// Centering is skipped only when the target is rank nChild + 1 within the first
		// dontCenterFirstNRanks, e.g. rank 3 at index 2 with a limit of 5 leaves the list at the
		// top.
		if(target.ranking != (nChild + 1) || target.ranking <= 0 || target.ranking > dontCenterFirstNRanks) {
			scroll.MoveAbsolute(centerReferencePosition - target.transform.position);
		}
	}

	internal void OnHidden(long slot) {
		if(loadingFirstPage) {
			return;
		}
		// With no previous hidden slot, reversed (scrolling up) means the hidden rank lies below
		// the first visible one; otherwise it compares with the previous hidden rank.
		var reversed = lastHidden < 0 ? VisibleRankSlot.ranking < slot : lastHidden > slot; // Page up, VS, Page down
		var hardThUp = top - nextPageSize;
		var hardThDown = bottom + nextPageSize;
		var noMoreUp = top <= 1;
		var noMoreDown = nRanks.HasValue ?
			(bottom >= nRanks.Value)
			: false
			;
		// lastHidden is not updated when the list is already at its end in the scroll direction.
		if(!(reversed && noMoreUp || !reversed && noMoreDown)) {
			lastHidden = slot;
		}
		var updateItems = false;
		if(reversed) {
			// E.g. top 26, nextPageSize 25, threshold 15, hidden slot 40: 40 - 26 = 14, so ranks
			// 1..25 are requested and the bottom page is recycled in place.
			if(!noMoreUp && (slot - top) <= nextPageThreshold) {
				requestedFrom = Math.Max(hardThUp, 1);
				requestedTo = top - 1;
				var page = VoidPage ?? BottomPage;
				if(page != null) {
					page.Drop(false);
				}
				CheckRealPlayerRankingLife();
				// Placeholders sort to the top so the loading page appears above the loaded ranks.
				grid.onCustomSort = SortEntriesVoidUp; // Page up, VS down part would be page down
				top = requestedFrom;
				bottom = BottomPage.to;
				updateItems = true;
			}
		} else {
			// E.g. bottom 50, hidden slot 36: 14 is within the threshold, so 51..75 is requested,
			// capped at nRanks when known.
			if(!noMoreDown && (bottom - slot) <= nextPageThreshold) {
				requestedFrom = bottom + 1;
				requestedTo = !nRanks.HasValue ? hardThDown : Math.Min(hardThDown, nRanks.Value);
				var page = VoidPage ?? TopPage;
				if(page != null) {
					page.Drop(false);
				}
				CheckRealPlayerRankingLife();
				CheckRealPlayerRankingLife();
				grid.onCustomSort = SortEntriesVoidDown; // Page down, VS up part would be page up
				top = TopPage.from;
				bottom = requestedTo;
				updateItems = true;
			}
		}
		if(updateItems) {
			ClientSession.instance.Send("SeasonRanking", requestedFrom, requestedTo);
			ClientSession.instance.OnMessage += OnRankingPage;
			// Placeholders are created in the freed page right after the request so the grid
			// reserves space before the reply arrives.
			VoidPage.Create(this, grid.gameObject, slotPrefab, requestedFrom, requestedTo);
			RepositionGrid();
		}
	}

	void RepositionGrid() {
		Transform anchor = null;
		// Anchor is the first slot of the page holding lastHidden; without one no scroll
		// correction happens.
		var firstPage = GetPage(lastHidden);
		var firstChild = firstPage != null ?
			firstPage.items.FirstOrDefault()
			: null;
		anchor = firstChild == null ? null : firstChild.transform;

		var wasSmooth = grid.animateSmoothly;
		grid.animateSmoothly = false;
		var beforeReposition = anchor == null ? Vector3.zero : anchor.position;
		grid.Reposition();
		var afterReposition = anchor == null ? Vector3.zero : anchor.position;
		// Moving the scroll by the anchor's displacement keeps the visible content still while
		// slots are added or removed above it.
		scroll.MoveAbsolute(beforeReposition - afterReposition);
		grid.animateSmoothly = wasSmooth;
	}

	public Transform centerReference;
	/// <summary>
	/// Captured in OnEnable; CenterOnChild scrolls the target slot to this position.
	/// </summary>
	Vector3 centerReferencePosition;
}
