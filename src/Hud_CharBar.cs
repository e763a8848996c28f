/*
 * Keeps an animated character bar in step with the unit chosen in the deploy panel. Each frame it
 * reads the selected unit type from Hud_HeroDeploy and sets animator flags for selection and for
 * the frozen, stunned and shoved states. It fires a trigger when the selection switches straight
 * from one unit to another. Icon sprites are loaded once from the player config and swapped in by
 * unit type.
 */
using UnityEngine;
using System.Collections.Generic;
using Lanes;
using Messages;

public class Hud_CharBar : MonoBehaviour
{
	#region Fields and Properties

	Animator animator;

	UI2DSprite icon;

    public UISprite baseColor;

    private int paramIsHeroSelected;
    private int paramNewSelected;
    private int paramIsFrozen;
    private int paramIsStunned;
    private int paramIsShoved;

    /// <summary>
    /// Filled by LoadIcons in player-config order and read by casting the selected unit type to
    /// int, so the lookup relies on config order matching the enum values.
    /// </summary>
    Sprite[] icons = new Sprite[4];


    /// <summary>
    /// Last unit type seen as selected. It is reset to None whenever nothing valid is selected, so
    /// the first pick after an empty selection does not fire newSelected.
    /// </summary>
    Common.UnitType oldSelectedUnitType = Common.UnitType.None;

	#endregion

    public Hud_CharBar()
    {

    }

	#region Unity methods

	void Awake()
	{
		animator = GetComponent<Animator>();

		icon = GetComponentInChildren<UI2DSprite>();

        if (!baseColor)
            baseColor = GetComponentInChildren<UISprite>();
	}

    void Start()
    {
        LoadIcons();

        // Hashed once here so that Update can set parameters by int instead of by name every
        // frame.
        paramIsHeroSelected = Animator.StringToHash("isHeroSelected");
        paramNewSelected = Animator.StringToHash("newSelected");
        paramIsFrozen = Animator.StringToHash("isFrozen");
        paramIsStunned = Animator.StringToHash("isStunned");
        paramIsShoved = Animator.StringToHash("isShoved");
    }

    void LoadIcons()
    {
        List<UnitDescription> units = GameManager.Instance.GetPlayerConfig().units;

        int u = 0;
        foreach (UnitDescription unit in units)
        {
            icons[u] = unit.GetAvatarS(Lanes.Avatar.Hud);
            ++u;
        }
    }

	void Update()
	{
        Common.UnitType unitType = Hud_HeroDeploy.UnitSelected;

        if (unitType != Common.UnitType.None && Hud_HeroDeploy.IsActive(unitType))
        {
            animator.SetBool(paramIsHeroSelected, true);

            Hud_HeroDeploy heroDeploy = Hud_HeroDeploy.Get(unitType);

            animator.SetBool(paramIsFrozen, heroDeploy.IsFrozen);
            animator.SetBool(paramIsStunned, heroDeploy.IsStunned);
            animator.SetBool(paramIsShoved, heroDeploy.IsShoved);

            // Fires only on a direct switch, for example A one frame and B the next; going from
            // None to B only sets isHeroSelected.
            if (oldSelectedUnitType != Common.UnitType.None && oldSelectedUnitType != unitType)
            {
                animator.SetTrigger(paramNewSelected);
            }

            icon.sprite2D = icons[(int)unitType];

            oldSelectedUnitType = unitType;
        }
        else
        {
            oldSelectedUnitType = Common.UnitType.None;
            animator.SetBool(paramIsHeroSelected, false);
        }
	}

	#endregion

}
