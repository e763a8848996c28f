/*
 * Moves the main menu camera between fixed anchor transforms and spawns display copies of
 * character prefabs at the team lobby slots, the profile stand and the gacha altar.
 * SetCameraPosition sets a target pose and destroys the models the new view does not use, and
 * Update then eases the camera toward that pose each frame. LoadPrefab turns a character prefab
 * into a display model by swapping its effects component, material and animator controller and
 * stripping other components. The lobby keeps a unit name and a spawned object per slot index, so
 * LoadWarLobbyHeroes respawns only the slots that changed.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Model;


public class MainMenuCamera : MonoBehaviour {

    public static MainMenuCamera instance;

    public enum CameraPositions{
	    HERO_PROFILE,
	    WAR_LOBBY,
	    GATCHA,
        NULL
    };

    public enum PrefabLoadContext{
        Lobby,
        HeroProfile,
        GachaUnlock,
        BattleUnlock
    };
	
	public Transform dummyHeroProfile;
	public Transform dummyWarLobby;
    public Transform dummyGatcha;
    public Transform dummyNull;
	
	public Transform placeHolderHero;
	public Transform AltarHeroContainer;
	public Transform[] warLobbyHeroPositions;
	public CameraPositions cameraPosition;

    private GameObject heroProfile;
    private GameObject AltarHeroUnlocked;
    
    /// <summary>
    /// Pose the camera eases toward in Update. Awake seeds it with the current pose, so the camera
    /// holds still until a position is chosen.
    /// </summary>
    private Vector3 targetPosition;
    private Vector3 targetRotation;

    /// <summary>
    /// One spawned display object per lobby slot, index-aligned with warLobbyHeroPositions and
    /// units_list. Awake creates five empty entries.
    /// </summary>
    private List<GameObject> warLobbyObjs;
	
	public ProfileHeroController currentProfileHeroController;
	
	public GameObject upgradeFxPrefab;
	public GameObject skinFxPrefab;
        
    /// <summary>
    /// Unit name shown in each lobby slot. An empty string marks a slot that is loaded on the next
    /// LoadWarLobbyHeroes.
    /// </summary>
    private List<string> units_list;

    /// <summary>
    /// SmoothDamp times in seconds: 0.01 makes a move almost instant, and 0.3 gives a visible
    /// glide. SetCameraPosition resets both to 0.01.
    /// </summary>
    private float smoothTimePos = 0.01f;
    private float smoothTimeRot = 0.01f;
    private Vector3 velPos = Vector3.zero;
    private Vector3 velRot = Vector3.zero;

    private bool bFullScreen = false;
    /// <summary>
    /// Extra yaw in degrees that is added to the profile view outside full screen. It is derived
    /// from the screen aspect once, in Awake.
    /// </summary>
    private float rotation_angle_offset;
	

	private void Awake ()
	{
        instance = this;
        targetPosition = transform.position;
        targetRotation = transform.eulerAngles;
        warLobbyObjs = new List<GameObject>{null,null,null,null,null};
        units_list = new List<string>(){string.Empty,string.Empty,string.Empty,string.Empty,string.Empty};
        GetRotationAngleOffset();
    }

    void OnEnable ()
    {
        Messenger.AddListener (MessengerEventsEnum.UNIT_CHANGED, ChangePosSpeed);
        Messenger.AddListener (MessengerEventsEnum.CHANGE_SPONSORED_UNIT, sponsoredChanged);
    }

    void OnDisable ()
    {
        Messenger.RemoveListener (MessengerEventsEnum.UNIT_CHANGED, ChangePosSpeed);
        Messenger.RemoveListener (MessengerEventsEnum.CHANGE_SPONSORED_UNIT, sponsoredChanged);
    }

    /// <summary>
    /// A unit change makes the next position move glide. The slower speed lasts until
    /// SetCameraPosition resets it.
    /// </summary>
    void ChangePosSpeed ()
    {
        smoothTimePos = 0.3f;
    }

    private void GetRotationAngleOffset ()
    {
        float aspect = (float)Screen.width / (float)Screen.height;
        // Maps the aspect ratio between 4:3 and 16:9 to an offset between 12 and 16 degrees,
        // clamped outside that range. For example, 1920x1080 gives 1.777, so blend is 1 and the
        // offset is 16, while 1024x768 gives 1.333 and an offset of 12.
        float blend = Mathf.InverseLerp (1.333f, 1.777f, aspect);
        rotation_angle_offset = Mathf.Lerp (12f, 16f, blend);
    }
	
	void Update () {
        transform.position = Vector3.SmoothDamp(transform.position,targetPosition,ref velPos, smoothTimePos);

        // Each Euler axis is damped on its own with SmoothDampAngle, so it takes the short way
        // across 0/360. velRot keeps the per-axis velocities between frames.
        Vector3 aux = transform.rotation.eulerAngles;
        aux.x = Mathf.SmoothDampAngle(aux.x,targetRotation.x,ref velRot.x, smoothTimeRot);
        aux.y = Mathf.SmoothDampAngle(aux.y,targetRotation.y,ref velRot.y, smoothTimeRot);
        aux.z = Mathf.SmoothDampAngle(aux.z,targetRotation.z,ref velRot.z, smoothTimeRot);

        transform.rotation = Quaternion.Euler(aux);
    }

	public void SetCameraPosition(CameraPositions m_cam_pos, float y = 2f, float radius = 7f)
	{
		switch (m_cam_pos) {
		case CameraPositions.HERO_PROFILE:
                // Puts the camera behind the anchor along its forward at 2.5 times the radius and
                // at height y. With the default radius of 7, that is 17.5 units back.
                targetPosition = new Vector3(dummyHeroProfile.position.x,y,dummyHeroProfile.position.z) - dummyHeroProfile.forward*radius*2.5f;
                targetRotation = dummyHeroProfile.eulerAngles;
                
                // The yaw offset is only added outside full screen. The full-screen handlers
                // remove it and add it back themselves.
                if (!bFullScreen)
                    targetRotation = new Vector3(targetRotation.x, targetRotation.y + rotation_angle_offset, targetRotation.z);

                DestroyWarLobbyHeroes();
			break;
		case CameraPositions.WAR_LOBBY:
                targetPosition = dummyWarLobby.position;
                targetRotation = dummyWarLobby.eulerAngles;
                // Lobby heroes load in a coroutine after the frame ends, while the profile hero is
                // destroyed at once.
                StartCoroutine(LoadWarLobbyHeroes());
                DestroyHero(heroProfile);
			break;
        case CameraPositions.GATCHA:
                targetPosition = dummyGatcha.transform.position;
                targetRotation = ShortAngles(dummyGatcha.eulerAngles);
                
                DestroyWarLobbyHeroes();            
                DestroyHero(heroProfile);
            break;
        default:
                targetPosition = dummyNull.position;
                targetRotation = dummyNull.eulerAngles;
                
                DestroyWarLobbyHeroes();
                DestroyHero(heroProfile);
            break;
		}
        // Every call snaps quickly. A glide only happens when the smooth times are raised after
        // this call.
        smoothTimeRot = 0.01f;
        smoothTimePos = 0.01f;
    }
    
    /// <summary>
    /// Maps each angle of 180 or more to its negative equivalent, so 270 becomes -90 and 90 stays
    /// 90.
    /// </summary>
    private Vector3 ShortAngles(Vector3 angles)
    {
        Vector3 aux = Vector3.zero;
        aux.x = angles.x < 180 ? angles.x : -(360 - angles.x);
        aux.y = angles.y < 180 ? angles.y : -(360 - angles.y);
        aux.z = angles.z < 180 ? angles.z : -(360 - angles.z);
        return aux;
    }
    
    /// <summary>
    /// Keeps angles above 180 and shifts the rest down by 360, so 90 becomes -270 and 270 stays
    /// 270.
    /// </summary>
    private Vector3 LargeAngles(Vector3 angles)
    {
        Vector3 aux = Vector3.zero;
        aux.x = angles.x > 180 ? angles.x : -(360 - angles.x);
        aux.y = angles.y > 180 ? angles.y : -(360 - angles.y);
        aux.z = angles.z > 180 ? angles.z : -(360 - angles.z);
        return aux;
    }

    private void DestroyHero(GameObject hero)
	{
        if( hero != null)
		{
            Destroy(hero);
            hero = null;
        }
    }


	public void LoadProfileHeroObj(string heroName)
	{
		DestroyHero(heroProfile);

		// The new model is parented under placeHolderHero and posed from it inside LoadPrefab.
		heroProfile = LoadPrefab(heroName,PrefabLoadContext.HeroProfile,placeHolderHero);
        SetLayerRecursively(heroProfile, LayerMask.NameToLayer("warlobby_light_team"));
		currentProfileHeroController = heroProfile.GetComponent<ProfileHeroController>();

        float y,radius;
		// The camera height is the mesh bounds' vertical center plus the placeholder height. The
		// radius is the bounds' half height times the root's local Y scale, and SetCameraPosition
		// uses it for the viewing distance.
		y = heroProfile.GetComponentInChildren<SkinnedMeshRenderer>().bounds.center.y;
		y += placeHolderHero.position.y;
		radius = heroProfile.GetComponentInChildren<SkinnedMeshRenderer>().bounds.extents.y;
		radius *= heroProfile.transform.localScale.y;

		SetCameraPosition(CameraPositions.HERO_PROFILE, y, radius);
	}
	
	public void LoadNewUnlockedHeroAltarObj(string heroName, bool isTotem)
	{
		DestroyHero(AltarHeroUnlocked);
		// Same framing as the profile hero, but the model sits on the altar container with the
		// gacha lighting layer and the Altar effect look.
		AltarHeroUnlocked = LoadPrefab(heroName, PrefabLoadContext.GachaUnlock, AltarHeroContainer);
        SetLayerRecursively(AltarHeroUnlocked, LayerMask.NameToLayer("warlobby_light_gatcha"));
		float y,radius;
		y = AltarHeroUnlocked.GetComponentInChildren<SkinnedMeshRenderer>().bounds.center.y;
		y += AltarHeroContainer.position.y;
		radius = AltarHeroUnlocked.GetComponentInChildren<SkinnedMeshRenderer>().bounds.extents.y;
		radius *= AltarHeroUnlocked.transform.localScale.y;

		SetCameraPosition(CameraPositions.GATCHA, y, radius);
	}

	public void OnNextTeamPressed()
	{
		StartCoroutine(LoadWarLobbyHeroes());
	}
	
	public void OnPrevTeamPressed()
	{
		StartCoroutine(LoadWarLobbyHeroes());
	}

    //SPONSORED
    public void sponsoredChanged()
    {
        StartCoroutine(LoadWarLobbyHeroes());
    }

    public void OnFullScreenProfilePressed()
    {
        // Entering full screen removes the yaw offset and leaving adds it back. The 0.3 second
        // rotation time makes the swing visible.
        targetRotation = new Vector3(targetRotation.x, targetRotation.y - rotation_angle_offset, targetRotation.z);
        bFullScreen = true;
        smoothTimeRot = 0.3f;
    }

    public void OnExitFullScreenProfilePressed()
    {
        targetRotation = new Vector3(targetRotation.x, targetRotation.y + rotation_angle_offset, targetRotation.z);
        bFullScreen = false;
        smoothTimeRot = 0.3f;
    }

    private void DestroyWarLobbyHeroes()
    {
        foreach (GameObject a in warLobbyObjs)
        {
            Destroy(a);
        }
        foreach (Transform t in warLobbyHeroPositions)
        {
            t.FindChild("neon_char_profile").gameObject.SetActive(false);
        }
        // All five slots are emptied, so the next LoadWarLobbyHeroes reloads every slot.
        units_list = new List<string>(){string.Empty, string.Empty, string.Empty, string.Empty, string.Empty};
    }

    public IEnumerator LoadWarLobbyHeroes()
    {
        // Spawning starts only after the current frame has finished rendering.
        yield return new WaitForEndOfFrame();
		
        int i = 0;
        
        // Heroes of the current army fill the slots in order, so the i-th hero goes to slot i.
        foreach (string hero in PlayerProfile.Instance.data.armies[PlayerProfile.Instance.data.currentArmy].heroes)
        {
            // A slot that already shows this hero is left alone. For example, with units_list
            // {A,B,C,D,E} and army {A,X,C,D,E}, only X is loaded, into slot 1.
            if (units_list[i] != null && units_list[i] != hero)
            {
                GameObject goHero = LoadPrefab(hero, PrefabLoadContext.Lobby, warLobbyHeroPositions[i]);
                SetLayerRecursively(goHero, LayerMask.NameToLayer("warlobby_light_team"));
                
                units_list[i] = hero;

                if (warLobbyObjs[i] != null)
                    Destroy(warLobbyObjs[i]);

                warLobbyObjs[i] = goHero;

                // Whenever any slot loads, the neon markers are switched on for every slot.
                foreach(Transform t in warLobbyHeroPositions)
                {
                    t.FindChild("neon_char_profile").gameObject.SetActive(true);
                }

			}
            i++;
		}
    }
    
    /// <summary>
    /// Passing true includes inactive children, so hidden parts also move to the layer. The result
    /// also contains go's own Transform.
    /// </summary>
    public static void SetLayerRecursively(GameObject go, int layerNumber)
    {
        go.layer = layerNumber;
        foreach (Transform trans in go.GetComponentsInChildren<Transform>(true))
        {
            trans.gameObject.layer = layerNumber;
        }
    }
    
    public static GameObject LoadPrefab(string prefabName, PrefabLoadContext context, Transform transform)
    {
        // The model is spawned at x = -200 and moved onto the target transform later in this
        // method.
        GameObject go = Instantiate(Resources.Load("Characters/" + prefabName) as GameObject, new Vector3(-200,0,0), Quaternion.identity);
        go.SetActive(true);
        go.name = go.name.Replace("(Clone)", string.Empty);
        // The unit's category decides the material folder and the model type given to the view
        // proxy.
        var data = Lanes.Content.UnitsData[prefabName];
        
        // Do custom stuff
        Component[] components = go.GetComponents(typeof(Component));

        // Use ViewEffects to View material effects
        var fx = go.GetComponent<CharacterEffects>();
        UseViewEffectsData viewEffects = go.AddComponent<UseViewEffectsData>();
        // Effect settings move from CharacterEffects into the menu-side UseViewEffectsData before
        // the original component is destroyed.
        viewEffects.CopyFrom(fx);
        Destroy(fx);
        
        // Give team and type to view for effects
        var viewProxy = go.AddComponent<FakeModel>();
        viewProxy.model.team = Common.PlayerTeam.Red;
        string folderName;
        switch (data.category)
        {
            case Common.Category.Invoker: 
                folderName = "Invokers";
                viewProxy.model.type = Common.GameObjectType.Invoker;
            break;
            case Common.Category.Minion: 
                folderName = "Minions";
                viewProxy.model.type = Common.GameObjectType.Minion;
            break;
            case Common.Category.Tower: 
                folderName = "Towers";
                viewProxy.model.type = Common.GameObjectType.Tower;
            break;
            case Common.Category.TitanDps: 
            case Common.Category.TitanSupport:
            case Common.Category.TitanTank: 
                folderName = "Titans";
                viewProxy.model.type = Common.GameObjectType.Unit;
            break;
            default: 
                folderName = "Heroes";
                viewProxy.model.type = Common.GameObjectType.Unit;
            break;
        }
        
        // Change material 
        string materialName = string.Format("Materials/Hero profile/{0}/{1}",folderName,prefabName);
        var material = Resources.Load(materialName) as Material;
        // When the material exists, every skinned mesh, including inactive ones, takes it, and the
        // effects component rereads its originals so later effects restore this material.
        if (material)
        {
            foreach (var mesh in go.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                mesh.material = material;
            }
            viewEffects.ResetOriginalMaterials();
        }
        else
        {
            Debug.LogError(string.Format("Couldn't find material {0}", materialName));
        }
        
        System.Type[] componentCull = new[]
        {
            typeof(Transform), typeof(CapsuleCollider), 
            typeof(Animator), typeof(AnimBridge), 
            typeof(ProfileHeroController), typeof(UseViewEffectsData),
        };

        // Every captured component whose exact type is not in componentCull is destroyed. The
        // check compares exact types, so a subclass of a listed type is also removed.
        foreach (var c in from c in components where !componentCull.Contains(c.GetType()) select c)
        {
            Destroy(c);
        }
        
        // Change animation controller
        Animator animator = go.GetComponent<Animator>();
        string newname = prefabName;
        // Names ending in B or C share their base name's controller, so "HeroB" loads
        // "Characters_Menus/Controllers/Hero_profile".
        if(prefabName.EndsWith("B") || prefabName.EndsWith("C")) {
            newname = prefabName.Substring(0, prefabName.Length - 1);
        }
        string controllerName = "Characters_Menus/Controllers/" + newname + "_profile";
        Object objAnimController = Resources.Load(controllerName);
        if (objAnimController != null)
        {
            animator.runtimeAnimatorController = objAnimController as RuntimeAnimatorController;
        }
        else
        {
            Debug.LogError(string.Format("Controller {0} not found", controllerName));
        }
        
        // Set position and rotation
        go.transform.position = transform.position;
        // The world position is set before parenting, so the object keeps the anchor's position,
        // and then it copies the anchor's world rotation.
        go.transform.parent = transform;
        go.transform.eulerAngles = transform.eulerAngles;
        
        
        switch (context)
        {
            // Ui Profile
            case PrefabLoadContext.HeroProfile:
                ProfileHeroController profileHeroController = go.AddComponent<ProfileHeroController>();
                // MinionView was queued for destruction above, but Unity destroys objects at the
                // end of the frame, so it can still be read here.
                profileHeroController.SaveMaterialReferences(go.GetComponent<MinionView>().materials);
                profileHeroController.ChangeAnimation(go.GetComponent<MinionView>().powerupParam);
                var unit = PlayerProfile.Instance.data.units.FirstOrDefault(u => u.name == prefabName);
	            bool isSponsored = Sponsored.IsSponsored(PlayerProfile.Instance.data, Lanes.Content.Parser, prefabName);
                // Units that are unowned or at level 0 get the Sponsored or Locked look. Owned
                // units flagged as new get Unlock, and all others keep the default look.
                if (unit == null || unit.level == 0)
                {
	                if(isSponsored)
						viewEffects.SetupMenu("Sponsored");
		            else
		            	viewEffects.SetupMenu("Locked");
                    viewEffects.UpdateEffects(0);
                }
                else if (unit != null && unit.isNew)
                {
                    viewEffects.SetupMenu("Unlock");
                    viewEffects.UpdateEffects(0);
                }
                break;
            
            // Gacha Unlocked
            case PrefabLoadContext.GachaUnlock:
                viewEffects.SetupMenu("Altar");
                viewEffects.UpdateEffects(0);
                break;
            case PrefabLoadContext.BattleUnlock:
                viewEffects.SetupMenu("ResultScreen");
                viewEffects.UpdateEffects(0);
                break;
        }
        
        return go;
    }
    
    
	/// <summary>
	/// Fires the same animator trigger on the profile model and the altar model, whichever of them
	/// are set.
	/// </summary>
	public void SetTrigger(string trigger)
	{
		if(heroProfile != null)
		{
			Animator animator = heroProfile.GetComponent<Animator>();
			animator.SetTrigger(trigger);
		}
		if(AltarHeroUnlocked != null)
		{
			Animator animator = AltarHeroUnlocked.GetComponent<Animator>();
			animator.SetTrigger(trigger);
		}
	}
}
