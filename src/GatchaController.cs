/*
 * Runs the magic-box (gacha) screen. Dragging a box calls EnterUnlocking, which removes the first
 * box from the local profile and sends "GachaThrow" to the server. OnMessage takes the matching
 * "GachaAnswer", applies every reward to the profile and starts the opening animation. The rewards
 * are then shown one at a time: ShowNextReward picks an asset for each bundle, addChildPrize puts
 * it on screen, and each tap goes through BoxTapCallBack. When the last reward has been shown,
 * EndRewardsProcess resets the screen. A hero unlock leaves the normal flow for a hero panel and
 * sets isPendingReward, so the next tap, or re-enabling the screen, picks up the remaining
 * rewards.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using Common;
using InGame.Utils ;
using Lanes;
using ServiceMessages;
using GameObject = UnityEngine.GameObject;

public class GatchaController : MonoBehaviour {
	
	/// <summary>
	/// Screen state machine; EmptyVoidEnter fires its "VoidEnter" trigger, and GetSM hands it out
	/// through a static cache.
	/// </summary>
	public Animator SM;
	/// <summary>
	/// Animator of the 3D box, driven by the "isPlaying", "isOpening" and "restart" triggers and
	/// the "isPlaying" bool.
	/// </summary>
	public Animator gatcha3d;
	public GameObject prizeContainer;
	public GameObject unitContainer;
	public GameObject[] boxes;
	public UILabel title;
	public UILabel boxesNum;
	public GameObject slots;
	public GameObject arrow;
	public GameObject slotPrefab;
	public GameObject dragToOpen;
	public GameObject boxesUI;
	public GameObject dragDropRoot;
	public GameObject menuGlobal;

	public GatchaBoxDragDropItem gatchaBoxDragDrop;
	public GatchaSlotCenter slotCenter;

	private GameObject prize;
	private GameObject newUnitUnlocked;
	
	/// <summary>
	/// Server answer for the current throw. It is null before the answer arrives and after
	/// EndRewardsProcess, and BoxTapCallBack ignores taps while it is null.
	/// </summary>
	private ServiceMessages.GachaAnswer gachaAnswer;
	
	/// <summary>
	/// Hashes of the full-path state names computed in Start, compared with fullPathHash in the
	/// drag enter and exit handlers.
	/// </summary>
	private int emptyStateHash;
	private int emptyOverStateHash;
	
	private static Animator _SM;
	
	/// <summary>
	/// Index of the next reward to show, which is also the count already shown. EnterLoop resets it
	/// to 0 and ShowNextReward increments it.
	/// </summary>
	private int current_reward;
	private GameObject currentRewardObj;

	/// <summary>
	/// True from sending "GachaThrow" until its answer is handled, so OnMessage processes one
	/// "GachaAnswer" per throw.
	/// </summary>
	private bool bClicked = false;

	#region Rewards container

	public UILabel label_reward_description;
	public UILabel label_reward_num;

	public UILabel label_current_reward;
	public UILabel label_total_rewards;

	public UILabel label_item;
	public UILabel label_use_this;
	public UILabel value_total;

	public GameObject rewards_container;
	public GameObject container_units;
	public GameObject tap_to_continue;

	public UI2DSprite[] array_units;

	#endregion

	public  UILabel label_box_descr;

	public GameObject	gatcha_box;
	public GameObject    panelGatcha;

	public UIAtlas atlas_tokens;

	private string 	box_name;

	/// <summary>
	/// Static flag set while a throw is being revealed, and cleared by EndRewardsProcess and
	/// OnDisable.
	/// </summary>
	public static bool isPlaying = false;

	private string last_box_id;

	public Collider endpos_collider;

	private string newHeroUnlocked;
	private bool isNewHeroUnlocked = false;
	public GameObject panelNewHeroUnlocked;

	/// <summary>
	/// Set when a hero unlock interrupts the reward sequence. The next tap, or the next OnEnable,
	/// resumes through showPendingReward.
	/// </summary>
	private bool isPendingReward;

	#region Awakes

	/// <summary>
	/// Lazily caches the SM animator of the first GatchaController found in the scene. The Unity
	/// bool check also refreshes the cache once the cached animator has been destroyed. It expects
	/// a GatchaController to exist when the cache is empty.
	/// </summary>
	public static Animator GetSM(){
		if( !_SM ){
			GatchaController controller = GameObject.FindObjectOfType<GatchaController>();
			_SM = controller.SM;
		}
		return _SM;
	}
    private void Awake() {
        isPendingReward = false;
    }
    /// <summary>
    /// Runs as a coroutine. Listeners and the initial box display are set up at once. Subscribing
    /// to server messages waits, one frame at a time, until the client session reports it is
    /// connected, so answers cannot be received before then.
    /// </summary>
    private IEnumerator Start() {

		arrow.SetActive( false );
		
		emptyStateHash = Animator.StringToHash("Base Layer.empty");
		emptyOverStateHash = Animator.StringToHash("Base Layer.empty_over");
		
		Messenger.AddListener( MessengerEventsEnum.GATCHA_BOX_TAP, BoxTapCallBack );
		Messenger.AddListener( MessengerEventsEnum.GATCHA_BOX_READY, EmptyVoidEnter );
		
		InitGatcha();
		UpdateThrows();
		
		while( !Lanes.ClientSession.IsConnected ) { yield return null; }
		Lanes.ClientSession.instance.OnMessage+= OnMessage;
		
		label_reward_description.enabled = false;
		label_reward_num.enabled = false;
		rewards_container.SetActive(false);
		tap_to_continue.SetActive(false);

	}

    #endregion

    #region enable-disable
    /// <summary>
    /// Inventory notifications are suppressed while this screen is open. If the user left during a
    /// hero unlock, the reveal resumes instead of the box view being reset.
    /// </summary>
    private void OnEnable() {
        Messenger<bool>.Broadcast(MessengerEventsEnum.UPDATE_INVENTORY_NOTIFICATIONS, false);
        if (isPendingReward) {
            isPlaying = true;
            StartCoroutine(waitToShowPendingRewards());
        } else {
            UpdateThrows();
            ShowHideRewards(false);
            ChangeBoxMesh();
            slots.GetComponent<UIWidget>().alpha = 0;
        }
	}

    /// <summary>
    /// Waits one frame end before simulating a tap, so the reward is shown only after the screen
    /// has finished enabling.
    /// </summary>
    private IEnumerator waitToShowPendingRewards() {
        yield return new WaitForEndOfFrame();
        BoxTapCallBack();
    }

    private void OnDisable() {
		isPlaying = false;
        Messenger<bool>.Broadcast(MessengerEventsEnum.UPDATE_INVENTORY_NOTIFICATIONS, true);
    }
    #endregion

    #region critical methods

    /// <summary>
    /// The profile is updated with each reward here, before anything is displayed. Totals shown
    /// later (value_total) therefore already include the reward. Clearing bClicked makes a repeated
    /// answer a no-op until the next throw.
    /// </summary>
    private void OnMessage( ServiceMessages.Message m ) {
		
        if( m.Type == "GachaAnswer" && bClicked ) {
			
            gachaAnswer = new ServiceMessages.GachaAnswer();
            gachaAnswer.ParseFromMessage( m );

            ServiceMessages.Bundle totalReward = new ServiceMessages.Bundle();
            gachaAnswer.rewards.ForEach(x => {
                totalReward.AddAssign(x);
                Model.Profile.Reward(x, PlayerProfile.Instance.data, Lanes.Content.Parser);

                // A hero-unlock bundle also sends a tracking event carrying the hero's category
                // and the player's level and spender status.
                if (!string.IsNullOrEmpty(x.heroUnlock)) {
                    TrackingClient.trackCustomEvent("unlock_character",
                            Tracking.Parameters(
                                "user_level", Model.Profile.GetLevel(PlayerProfile.Instance.data, Lanes.Content.Parser).ToString(),
                                "character_id", x.heroUnlock,
                                "character_type", Lanes.Content.UnitsData[x.heroUnlock].category.ToString(),
                                "is_spender", PlayerProfile.Instance.data.has_purchased ? bool.TrueString : bool.FalseString
                            )
                        );
                }
            });
            bClicked = false;

            // Opening animation starts only once the answer is known.
            gatcha3d.SetTrigger("isOpening");
            TrackingClient.trackReward(totalReward, "gacha_throw", last_box_id);

            TrackingClient.trackCustomEvent("open_box",
                new Dictionary<string, string> {
                    {"box_type", last_box_id},
                    {"user_level", Model.Profile.GetLevel(PlayerProfile.Instance.data, Lanes.Content.Parser).ToString()}
                });            
        }
	}

	private void OnDestroy() {
		Messenger.RemoveListener( MessengerEventsEnum.GATCHA_BOX_TAP, BoxTapCallBack );
		Messenger.RemoveListener( MessengerEventsEnum.GATCHA_BOX_READY, EmptyVoidEnter );
		Lanes.ClientSession.instance.OnMessage -= OnMessage;
	}

    #endregion

    #region states
    /// <summary>
    /// Idle state of the screen: the arrow is visible and the box animation runs at normal speed.
    /// </summary>
    public void InitGatcha() {
		
		arrow.SetActive(true);
		gatcha3d.speed = 1;
		title.text = LocUtils.Localize("TID_GATCHA_DRAG_MAGICBOX");
    }

	/// <summary>
	/// Starts the throw: the loop animation plays, the request goes to the server and the reward
	/// index is reset. bClicked must be set here, because OnMessage ignores any answer that arrives
	/// without it.
	/// </summary>
	public void EnterLoop () {
		arrow.SetActive(false);
		gatcha3d.speed = 1;
		gatcha3d.SetTrigger("isPlaying" );
		title.text = LocUtils.Localize("TID_GATCHA_UNLOCKING");
		Lanes.ClientSession.instance.Send( "GachaThrow", 1 );	
		bClicked = true;
		current_reward = 0;
		
		isPlaying = true ;
		
		TweenAlpha.Begin(slots, 1, 1);

        Messenger.Broadcast(MessengerEventsEnum.GATCHA_BOX_UPDATE_COUNTER);
		
		Messenger<Common.Parameters>.Broadcast(MessengerEventsEnum.TUTORIAL_GACHA_THROW, new Common.Parameters());

        Messenger<bool>.Broadcast(MessengerEventsEnum.UPDATE_INVENTORY_NOTIFICATIONS, false);

    }

	private void EmptyVoidEnter () {
		title.text = LocUtils.Localize("TID_GATCHA_UNLOCKED");
		SM.SetTrigger("VoidEnter");
	}

	/// <summary>
	/// Returns while there is no answer, or before the first reward is shown (current_reward 0).
	/// With 3 rewards: the first is shown, so current_reward is 1; taps show indices 1 and 2, and
	/// the tap at 3 ends the process.
	/// </summary>
	private void BoxTapCallBack () {
		if (gachaAnswer == null || current_reward <= 0)
			return;
		
		if (current_reward < gachaAnswer.rewards.Count ){
            // After a hero panel, resume with the remaining rewards through showPendingReward,
            // which first restores the prize layout.
            if (isPendingReward) showPendingReward();
            else ShowNextReward() ;
        } else {
			EndRewardsProcess();
			
		}
	}
    /// <summary>
    /// Replaces the prize view with the hero-unlock panel and loads the hero's altar object. The
    /// object is loaded with an invoker flag, taken from the hero's unit category.
    /// </summary>
    private void showNewHero() {

        if (currentRewardObj != null)
            NGUITools.Destroy(currentRewardObj);

        prizeContainer.SetActive(false);
        unitContainer.SetActive(true);
        panelNewHeroUnlocked.SetActive(true);
        tap_to_continue.SetActive(false);
        label_use_this.gameObject.SetActive(false);
        label_reward_description.gameObject.SetActive(false);
        rewards_container.SetActive(false);

        // Throws if the unlocked hero id is missing from UnitsData.
        bool isInvoker = Lanes.Content.UnitsData[newHeroUnlocked].category == Common.Category.Invoker;

        MainMenuCamera.instance.LoadNewUnlockedHeroAltarObj(newHeroUnlocked, isInvoker);

        // isPendingReward is left set, so the following tap continues through showPendingReward.
        isNewHeroUnlocked = false;

        Messenger<bool>.Broadcast(MessengerEventsEnum.UPDATE_INVENTORY_NOTIFICATIONS, true);
    }

    /// <summary>
    /// Undoes the notification broadcast from showNewHero, then continues as if the box were
    /// tapped.
    /// </summary>
    public void newHeroViewLater() {
        Messenger<bool>.Broadcast(MessengerEventsEnum.UPDATE_INVENTORY_NOTIFICATIONS, false);
        panelNewHeroUnlocked.SetActive(false);
        BoxTapCallBack();
    }

    /// <summary>
    /// If the hero was the last reward, the reveal is closed first, so the hero view opens on a
    /// reset gacha screen. Otherwise isPendingReward stays set and OnEnable resumes the remaining
    /// rewards when the screen returns.
    /// </summary>
    public void newHeroViewNow() {
        if (current_reward >= gachaAnswer.rewards.Count)
            EndRewardsProcess();
        PanelHeaderManager.instance.HeroButtonClicked(newHeroUnlocked, true, false);
        panelNewHeroUnlocked.SetActive(false);
        unitContainer.SetActive(false);
    }

    #endregion

    #region exit toUnlocking

    /// <summary>
    /// Restores the idle screen after the last reward. Clearing gachaAnswer and isPendingReward
    /// stops further taps from reaching the reward flow. Then the box count and mesh are redrawn
    /// from the local profile, and a fresh profile is requested from the server.
    /// </summary>
    private void EndRewardsProcess () {
        prizeContainer.SetActive(true);
        unitContainer.SetActive(false);
        panelNewHeroUnlocked.SetActive(false);
        title.text = string.Empty;

        TweenAlpha.Begin( arrow, 1, 1 );
        
        gatcha3d.SetTrigger("restart");
        ShowHideRewards(false);
        ShowHideElements(true);
        slotCenter.Restart();
        
        Destroy( prize );
        Destroy( newUnitUnlocked );
        gachaAnswer = null;
        isPendingReward = false;
        label_reward_description.enabled = false;
        label_reward_num.enabled = false;
		
        UpdateThrows();
        rewards_container.SetActive(false);
        ChangeBoxMesh();
        isPlaying = false;
        tap_to_continue.SetActive(false);

        LabelsManager.instance.UpdateHeader();

        Messenger.Broadcast(MessengerEventsEnum.REWARD_OBTAINED);
		Lanes.ClientSession.instance.Send( "ProfileRequest" );

        Messenger<bool>.Broadcast(MessengerEventsEnum.UPDATE_INVENTORY_NOTIFICATIONS, true);
    }
	/// <summary>
	/// Toggles only the reward description label; the count label is enabled separately.
	/// </summary>
	private void ShowHideRewards ( bool value ){
		label_reward_description.gameObject.SetActive( value );
	}

	private void ShowHideElements ( bool value ) {
		dragToOpen.SetActive( value );
		boxesUI.SetActive( value );
	}
	
	
	/// <summary>
	/// Does nothing until a server answer is stored. Otherwise it fades out the slots while the
	/// slot center stops, and shows the first reward after the fade.
	/// </summary>
	private void ExitUnlocking () {
		if (gachaAnswer == null)
			return;
		title.text = string.Empty;
		StartCoroutine(WaitForStopPlaying());
		slotCenter.StopWithResult();
	}

	/// <summary>
	/// The one-second wait matches the one-second alpha tween, so the first reward appears only
	/// once the slots are invisible.
	/// </summary>
	private IEnumerator WaitForStopPlaying () {
		TweenAlpha.Begin(slots, 1, 0);
		yield return new WaitForSeconds(1);
		ShowNextReward();
	}

	private void StopPlaying () {
		gatcha3d.SetBool( "isPlaying" , false );
		ShowNextReward();
	}

    /// <summary>
    /// Picks the asset path and texts for the bundle at current_reward, then advances the index.
    /// Types are checked in order: hero unlock, materials, tokens, gems. A material or token with
    /// id "None" is skipped. The counter labels and the multi-reward container depend on the
    /// answer's reward count, e.g. "1" / "3".
    /// </summary>
    private void ShowNextReward() {

        // The reward counter is shown only when the answer holds more than one reward.
        rewards_container.SetActive(gachaAnswer.rewards.Count > 1);
        container_units.SetActive(false);

        label_current_reward.text = (current_reward + 1).ToString();
        label_total_rewards.text = gachaAnswer.rewards.Count.ToString();

        ServiceMessages.Bundle bundle = gachaAnswer.rewards[current_reward];
        current_reward += 1;

        string sprite = string.Empty;

        if (!string.IsNullOrEmpty(bundle.heroUnlock)) {
            isNewHeroUnlocked = true;
            newHeroUnlocked = bundle.heroUnlock;
        } else if (bundle.materials.Count > 0 && bundle.materials[0].id != "None") {

            sprite = "Gatcha/GatchaMaterials/" + bundle.materials[0].id;
            label_item.text = LocUtils.Localize("TID_MATERIALS");
            ChangeMaterialDesc(bundle.materials[0].id);
            label_use_this.gameObject.SetActive(true);

            // Reads the owned quantity after OnMessage has already added this reward.
            ServiceMessages.Material material = PlayerProfile.Instance.data.materials.Find(o => o.id == bundle.materials[0].id);
            value_total.text = material.quantity.ToString();

        } else if (bundle.tokens.Count > 0 && bundle.tokens[0].id != "None") {

            // Token rarity is looked up by the token id as a UnitsData key. Rarity.None uses the
            // common token art.
            Common.Rarity rarity = Lanes.Content.UnitsData[bundle.tokens[0].id].rarity;

            switch (rarity) {
                case Rarity.None:
                case Rarity.Common:
                    sprite = "Gatcha/Tokens/Token_common";
                    label_item.text = LocUtils.Localize("TID_TOKEN_COMMON");
                    break;
                case Rarity.Rare:
                    sprite = "Gatcha/Tokens/Token_Rare";
                    label_item.text = LocUtils.Localize("TID_TOKEN_RARE");
                    break;
                case Rarity.Epic:
                    sprite = "Gatcha/Tokens/Token_Epic";
                    label_item.text = LocUtils.Localize("TID_TOKEN_EPIC");
                    break;
                default: break;
            }

            label_use_this.text = LocUtils.Localize("TID_USE_TOKENS_FOR");
            label_use_this.gameObject.SetActive(true);

        } else if (bundle.gems > 0) {

            sprite = "Gatcha/Gems/Gem";
            label_item.text = LocUtils.Localize("TID_GEMS");
            label_use_this.gameObject.SetActive(false);
            value_total.text = PlayerProfile.Instance.data.gems.ToString();
        }
        
        // A hero unlock shows the hero panel instead of a prize and marks the sequence as pending.
        if(isNewHeroUnlocked) {
            isPendingReward = true;
            showNewHero();
        }
        else addChildPrize(bundle, sprite);
    }

    /// <summary>
    /// Clears the pending flag first, so the next ShowNextReward starts a normal reward. Then it
    /// restores the prize layout that showNewHero hid.
    /// </summary>
    private void showPendingReward() {
        isPendingReward = false;

        prizeContainer.SetActive(true);
        unitContainer.SetActive(false);
        panelNewHeroUnlocked.SetActive(false);

        label_use_this.gameObject.SetActive(true);
        label_reward_description.gameObject.SetActive(true);
        rewards_container.SetActive(true);

        ShowNextReward();
    }

    /// <summary>
    /// Swaps the displayed prize for a new instance of the asset, then animates and labels it. The
    /// touch block stops the same tap from skipping the prize. The steps after the "token" child
    /// lookup run only if the prefab has that child with a MeshRenderer.
    /// </summary>
    private void addChildPrize (ServiceMessages.Bundle singleReward, string asset) {

		if (currentRewardObj != null)
			NGUITools.Destroy( currentRewardObj );
		
		prize = NGUITools.AddChild(prizeContainer, Resources.Load<GameObject>(asset));
        prizeContainer.GetComponent<Animator>().SetTrigger("do_scale");
        StartCoroutine(BlockTouches());

        // The container is set to a fixed 90-degree Y rotation for each new prize.
        prizeContainer.transform.eulerAngles = new Vector3(0, 90, 0);
		currentRewardObj = prize;
		SetLabels(singleReward);
		ShowHideRewards(true);
       
		Transform token;
		
		if( (token = prize.transform.FindChild("token")) == null )
			return;
		
		var tokenRenderer = token.GetComponent<MeshRenderer>();
		
		if( tokenRenderer == null )
			return;
		
		if (singleReward.tokens.Count > 0) {
			
			// Finds the unit whose token_name equals the reward id and uses that name for the
			// token face and the owned-token lookup.
			string tokenName = Lanes.Content.UnitsData.FirstOrDefault(o => o.Value.token_name == singleReward.tokens[0].id).Value.token_name;
            ChangeUVtoken(tokenRenderer, tokenName);

			//Update quantity
			ServiceMessages.Token ownedToken = PlayerProfile.Instance.data.tokens.Find(o => o.id == tokenName);
			value_total.text = ownedToken.quantity.ToString();

			FillContainerHeroes(singleReward.tokens[0].id);
		}

    }

    /// <summary>
    /// Disables the end-position collider and the tap hint for half a second, so a tap right after
    /// a prize appears does not advance to the next one.
    /// </summary>
    private IEnumerator BlockTouches () {
        endpos_collider.enabled = false;
        tap_to_continue.SetActive(false);
        yield return new WaitForSeconds(0.5f);
        endpos_collider.enabled = true;
        tap_to_continue.SetActive(true);
    }

    /// <summary>
    /// Only the three element materials have a description here; any other id keeps the label's
    /// previous text.
    /// </summary>
    private void ChangeMaterialDesc(string mat_id) {

        if (mat_id == "FireMat")
            label_use_this.text = LocUtils.Localize("TID_ELEMENT_FIRE_DESC");
        else if (mat_id == "WaterMat")
            label_use_this.text = LocUtils.Localize("TID_ELEMENT_WATER_DESC");
        else if (mat_id == "NatureMat")
            label_use_this.text = LocUtils.Localize("TID_ELEMENT_NATURE_DESC");
    }

	/// <summary>
	/// Hides every hero frame, then fills one frame per unit sharing the token, in UnitsData order.
	/// array_units must have at least as many entries as there are matching units.
	/// </summary>
	private void FillContainerHeroes(string token_name) {
		
		foreach (UI2DSprite sprite in array_units)
			sprite.transform.parent.gameObject.SetActive(false);

		container_units.SetActive(true);

        var heroesWithToken = Lanes.Content.UnitsData.ToList().FindAll(o => o.Value.token_name == token_name);
        int unitIndex = 0;
        foreach( var hero in heroesWithToken) {
            var heroProfile = Model.Unit.FindUnit(hero.Value.id, PlayerProfile.Instance.data, false);
            array_units[unitIndex].sprite2D = heroProfile.GetAvatarS(Lanes.Avatar.Button);
            array_units[unitIndex].transform.parent.gameObject.SetActive(true);
            var element = Inventory.CardController.GetElement(hero.Value.id);
            SetColorElement( array_units[unitIndex].transform, element);
            unitIndex++; 
        }
    }

    /// <summary>
    /// Shows the one background whose name matches the element: "water" gives blue, "fire" red,
    /// "nature" green. Other values hide all three.
    /// </summary>
    private void SetColorElement( Transform unitFrame, string element ) {
	    Transform BlueParent  = unitFrame.FindChild("bg_Blue");
		Transform GreenParent = unitFrame.FindChild("bg_Green");
		Transform RedParent   = unitFrame.FindChild("bg_Red");

		BlueParent.gameObject.SetActive( element == "water");
		RedParent.gameObject.SetActive( element == "fire");
		GreenParent.gameObject.SetActive( element == "nature");
	}

	/// <summary>
	/// Maps the avatar sprite's rectangle within its atlas texture to material UVs. For a 1024x1024
	/// texture and a rect at (256, 512) of size 128x128, the scale is (0.125, 0.125) and the offset
	/// is (0.25, 0.5).
	/// </summary>
	private void ChangeUVtoken( Renderer renderer, string heroName ){
		
		var sprite = heroName.GetUnitAvatar(Lanes.Avatar.Circle);
		
		float width = sprite.texture.width;
		float height = sprite.texture.height;
		
		renderer.material.SetTexture("_MainTex", sprite.texture);

		float w, h, x, y;
		w = sprite.rect.width/width;
		h = sprite.rect.height/height;
		x = sprite.rect.x/width;
		y = sprite.rect.y/height;

		renderer.material.SetTextureScale("_MainTex", new Vector2(w, h));
		renderer.material.SetTextureOffset("_MainTex", new Vector2(x, y));
	}

	/// <summary>
	/// Tokens are checked before materials here. Gems show only the count, with the description
	/// label disabled.
	/// </summary>
	private void SetLabels( ServiceMessages.Bundle bundle ){
		label_reward_description.enabled = true;
		label_reward_num.enabled = true;
		
		if (bundle.tokens.Count > 0 && bundle.tokens[0].id != "None") {
			label_reward_description.text = LocUtils.Localize( Lanes.Content.Tokens[ bundle.tokens[ 0 ].id ].name );
			label_reward_num.text = "x" + bundle.tokens[ 0 ].quantity; 
		}else if (bundle.materials.Count > 0 && bundle.materials[0].id != "None") {
			label_reward_description.text = LocUtils.Localize( Lanes.Content.Materials[ bundle.materials[ 0 ].id ].tid_name );
			label_reward_num.text = "x" + bundle.materials[ 0 ].quantity; 
		}else if (bundle.gems > 0) {
			label_reward_num.text = "x" + bundle.gems; 
			label_reward_description.enabled = false;
		}
		
	}
	
	/// <summary>
	/// Switches between the empty and empty-over states instantly, at the current normalized time,
	/// so the box animation continues from the same point. It acts only when the layer is in the
	/// matching state.
	/// </summary>
	private void EnterWait_drag_inside () {
		AnimatorStateInfo state = gatcha3d.GetCurrentAnimatorStateInfo(0); 

		if (state.fullPathHash == emptyStateHash) {
			gatcha3d.CrossFade(emptyOverStateHash, 0, 0, state.normalizedTime);
		}
	}

	private void ExitWait_drag_inside() {
		AnimatorStateInfo state = gatcha3d.GetCurrentAnimatorStateInfo(0); 
		
		if (state.fullPathHash == emptyOverStateHash) {
			gatcha3d.CrossFade(emptyStateHash, 0, 0, state.normalizedTime);
		}
	}
	
	/// <summary>
	/// Records the first box's id for tracking and removes that box from the local profile before
	/// the server answers. The server copy is refreshed by the "ProfileRequest" sent from
	/// EndRewardsProcess.
	/// </summary>
	private void EnterUnlocking() {

		ShowHideElements( false );
		gatchaBoxDragDrop.interactable = false;
		newHeroUnlocked = string.Empty ;

		last_box_id = Lanes.Content.Boxes[ PlayerProfile.Instance.data.gachas[ 0 ].type ].id;
		
		PlayerProfile.Instance.data.gachas.RemoveAt(0);
		TweenAlpha.Begin( arrow, 1, 0 );
		EnterLoop();
    }
    #endregion

    #region UpdatInfo
    /// <summary>
    /// Redraws the box stack from the local profile. The drag arrow and the drag-drop box are
    /// enabled only while at least one box remains. It does nothing before the profile is loaded.
    /// </summary>
    public void UpdateThrows () {
		if( PlayerProfile.Instance == null || PlayerProfile.Instance.data == null )
			return;
		
		var throws = PlayerProfile.Instance.data.gachas.Count;
		
		ChangeBoxesImages( throws );
		arrow.SetActive( throws > 0 );
		
		title.text = throws <= 0 ? LocUtils.Localize("TID_GATCHA_NO_MAGIC_BOXES") : LocUtils.Localize("TID_GATCHA_DRAG_MAGICBOX");
		gatchaBoxDragDrop.interactable = throws > 0;
	}
	
	/// <summary>
	/// Assumes boxes has at least three entries. Stack box i is visible when i &lt; throws minus
	/// the children of dragDropRoot: with 3 throws and 1 child, boxes 0 and 1 show. Only the first
	/// two slots get the guaranteed-token overlay.
	/// </summary>
	private void ChangeBoxesImages(int throws) {
		for( int i = 0 ; i < 3 ; i ++ ){
			boxes[ i ].SetActive( i <= throws - dragDropRoot.transform.childCount - 1); 
			
			if( throws > i ){
				Lanes.Box boxData = Lanes.Content.Boxes[PlayerProfile.Instance.data.gachas[i].type];
				boxes[ i ].GetComponent<UISprite>().spriteName = boxData.image ;
				if (i < 2)
					ChangeTokenGuaranteed(PlayerProfile.Instance.data.gachas[i].type, i);
			}
		}

		if (throws > 0) {
			Lanes.Box firstBox = Lanes.Content.Boxes[PlayerProfile.Instance.data.gachas[0].type.ToString()];
			label_box_descr.text = LocUtils.Localize(firstBox.description);
		}

		boxesUI.SetActive(throws > 0);
		boxesNum.text = throws != 0 ? "x" + throws : string.Empty ;
	}

	/// <summary>
	/// Shows the token overlay only for "Guaranteed" boxes, using the token of that box's
	/// guaranteed_id plus the "_token2d" suffix.
	/// </summary>
	private void ChangeTokenGuaranteed(string box_type, int i) {
		Transform token_sprite = boxes[ i ].transform.FindChild( "token" );


		if (box_type == "Guaranteed") {

			var sprite = Lanes.Content.GuaranteedBoxes[PlayerProfile.Instance.data.gachas[i].guaranteed_id.ToString()].token + "_token2d";
			token_sprite.GetComponent<UISprite>().spriteName = sprite;
			token_sprite.gameObject.SetActive(true);

		} else {
			token_sprite.gameObject.SetActive(false);
		}

	}

	/// <summary>
	/// Replaces the 3D "box" child with the prefab for the first box's image. The new one is
	/// renamed "box" so the next call finds it. A guaranteed box also gets its token texture on the
	/// "Box/token" mesh. It does nothing when no boxes remain.
	/// </summary>
	private void ChangeBoxMesh () {
		
		if (PlayerProfile.Instance.data.gachas.Count > 0) {
			box_name = Lanes.Content.Boxes[PlayerProfile.Instance.data.gachas[0].type].image;
			GameObject old_box = gatcha_box.transform.FindChild( "box" ).gameObject;
			
			GameObject new_box = Instantiate( Resources.Load<GameObject>( "Gatcha/Boxes/" + box_name ));
			new_box.name = "box";
			new_box.transform.parent = old_box.transform.parent;
			new_box.transform.localPosition = Vector3.zero;

			Destroy(old_box);
			
			if (PlayerProfile.Instance.data.gachas[0].type == "Guaranteed") {

				var mesh = new_box.transform.FindChild("Box/token").GetComponent<MeshRenderer>();
				var token = Lanes.Content.GuaranteedBoxes[PlayerProfile.Instance.data.gachas[0].guaranteed_id.ToString()].token;
				ChangeUVtoken(mesh, token);
			}
		}

	}
    #endregion

    #region btn callbacks
    /// <summary>
    /// Reopens the global menu and registers panelGatcha, together with this object, as the current
    /// header panel.
    /// </summary>
    private void GoToGatcha() {
        menuGlobal.SetActive(true);
        PanelHeaderManager.instance.SetCurrentPanel(panelGatcha, gameObject);
    }

    public void OnButtonContinuePressed() {
        UpdateThrows();
    }
    #endregion

}
