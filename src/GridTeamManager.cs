/*
 * Owns the team slots under this object and answers questions about them: which heroes are placed,
 * whether any slot is empty, and whether the slots differ from the selected army in the profile.
 * Initialize stores the component in the static instance and is guarded, so FillSlot can call it
 * before Awake has run without repeating the setup. A TEAM_SLOT_LOCK listener switches click and
 * drag on one named slot or on every slot.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class GridTeamManager : MonoBehaviour {

    const int maxNumHeroes = 4;

    public static GridTeamManager instance;

    TeamSlotController[] slots;

    bool initialized = false;

    void Awake()
    {
        Initialize();
    }

    private void Initialize()
    {
        if (initialized)
        {
            return;
        }
        instance = this;
        // Slots are gathered once in hierarchy order, and the slot indexes used by FillSlot,
        // TeamHasChanged and GetUpdatedArmy follow that order.
        slots = GetComponentsInChildren<TeamSlotController>();
        Messenger<Common.Parameters>.AddListener(MessengerEventsEnum.TEAM_SLOT_LOCK, OnTeamSlotLock);
        initialized = true;
    }

    void OnDestroy()
    {
        Messenger<Common.Parameters>.RemoveListener(MessengerEventsEnum.TEAM_SLOT_LOCK, OnTeamSlotLock);
    }

    void OnEnable()
    {
        UpdateSlots();
    }

    void UpdateSlots()
    {
        foreach (TeamSlotController slot in slots)
        {
            slot.UpdateSlot();
        }
    }

    void Start()
    {
        ServiceMessages.PlayerProfileData pData = PlayerProfile.Instance.data;
        if (pData == null || pData.armies.Count < 1)
            return;
    }

    public List<string> GetSlotNames()
    {
        List<string> names = new List<string>();
        foreach (var slot in slots)
        {
            if (!slot.isEmpty)
            {
                // Empty slots are skipped, so the list can be shorter than the slot count and its
                // positions need not match slot indexes.
                names.Add(slot.heroName);
            }
        }
        return names;
    }

    public void FillSlot(HeroCardController sender, int slotID)
    {
        Initialize();
        // A slot index at or past the slot count is ignored without error.
        if (slotID < slots.Length)
        {
            slots[slotID].SetHeroIcon(sender.heroName, sender.gameObject);
        }
    }

    public void EmptyAllSlots()
    {
        slots.ToList().ForEach(o => o.RemoveHeroFromSlot());
    }

    public bool AllSlotsFilled()
    {
        // in tutorial, slots count as filled
        if (Tutorial.Instance != null && Tutorial.Instance.enabled){
            return true;
        }

        // normal condition: all filled
        foreach (TeamSlotController slot in slots){
            if (slot.isEmpty){
                return false;
            }
        }
        return true;
    }

    public bool TeamIsFull()
    {
        // Unlike AllSlotsFilled, this ignores the tutorial state and checks only for an empty
        // slot.
        if (slots.ToList().Find(o => o.isEmpty) == null)
        {
            return true;
        }
        return false;
    }

    public bool TeamHasChanged()
    {
        List<string> units = PlayerProfile.Instance.data.armies[PlayerProfile.Instance.data.currentArmy].heroes;

        // Heroes are compared by position. If the army lists A, B, C and slot 1 holds D, the
        // result is true, and swapping two heroes between slots also counts as a change.
        for (int i = 0; i < units.Count; i++ )
        {
            if(slots[i].heroName != units[i])
            {
                return true;
            }
        }
        return false;
    }

    public ServiceMessages.Army GetUpdatedArmy()
    {
        ServiceMessages.Army updatedArmy = new ServiceMessages.Army {};

        for (int i = 0; i < maxNumHeroes + 1; i++)
        {
            if (!slots[i].isEmpty)
            {
                updatedArmy.heroes.Add(slots[i].heroName);
            }
            else
            {
                // Empty slots are written as the literal string "null", so every entry keeps its
                // slot position.
                updatedArmy.heroes.Add("null");
            }
        }

        return updatedArmy;
    }

    private void OnTeamSlotLock(Common.Parameters eventParams)
    {
        string slotName = eventParams.ParseString("name", string.Empty);

        // An empty or missing "name" applies the flags to every slot. Both flags default to true
        // when absent.
        if (slotName != string.Empty)
        {
            var slot = slots.ToList().Find(o => o.name == slotName);
            if (slot)
            {
                slot.ClickEnabled = eventParams.ParseBool("click", true);
                slot.DragEnabled = eventParams.ParseBool("drag", true);
            }
            else
            {
                Debug.LogWarning("GridTeamManager.OnTeamSlotLock : slot not found, name=" + slotName);
            }
        }
        else
        {
            foreach (var slot in slots)
            {
                slot.ClickEnabled = eventParams.ParseBool("click", true);
                slot.DragEnabled = eventParams.ParseBool("drag", true);
            }
        }
    }
}
