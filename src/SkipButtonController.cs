/*
 * Drives a quest skip button through SetState and Activate. SetState records whether the quest is
 * claimable and affordable, swaps the button colours and the claimable and not-claimable objects,
 * and enables or disables the button according to behaviorOnClaimable. Activate invokes
 * onNotAffordable when the skip is unaffordable and that event has persistent listeners. When the
 * quest is not claimable it invokes action; when it is claimable, it plays the claimable tweens,
 * shows the pointer, or both. Awake must run before Claimable is set, so that the original colours
 * are captured first.
 */
using UnityEngine;
using System;
using UnityEngine.Events;

public class SkipButtonController : MonoBehaviour
{
    public enum BehaviorOnClaimable
    {
        DisableIfClaim,
        PlayTweens,
        ShowPointer,
        PlayTweensAndShowPointer
    }


    /// <summary>
    /// DisableIfClaim disables the button while the quest is claimable; the other three modes keep
    /// it enabled and respond in Activate.
    /// </summary>
    public BehaviorOnClaimable behaviorOnClaimable = BehaviorOnClaimable.PlayTweensAndShowPointer;
    public UnityEvent action;
    public UnityEvent onNotAffordable;
    public UIButton button;

    [Tooltip("Activates when the quest is claimable")]
    public GameObject onClaimable;
    [Tooltip("Activates when the quest is not claimable")]
    public GameObject onNotClaimable;


    public UIPlayTween tweensToPlayWhenSkipping;

    bool _claimable = false;
    /// <summary>
    /// Button colours captured in Awake and restored when Claimable is set to false.
    /// </summary>
    Colors originalColors;

    [Tooltip("Change colors on claimable")]
    public Colors claimableColors;
    /// <summary>
    /// The setter applies each colour only where its use flag is set, taking the claimable colour
    /// when true and the original colour when false.
    /// </summary>
    private bool Claimable
    {
        get { return _claimable; }
        set
        {
            _claimable = value;
            if (button)
            {
                if (claimableColors.useNormal)
                {
                    button.defaultColor = value ? claimableColors.normal : originalColors.normal;
                }
                if (claimableColors.useHover)
                {
                    button.hover = value ? claimableColors.hover : originalColors.hover;
                }
                if (claimableColors.usePressed)
                {
                    button.pressed = value ? claimableColors.pressed : originalColors.pressed;
                }
                if (claimableColors.useDisabled)
                {
                    button.disabledColor = value ? claimableColors.disabled : originalColors.disabled;
                }
            }


            if (onClaimable)
            {
                onClaimable.SetActive(value);
            }

            if (onNotClaimable)
            {
                onNotClaimable.SetActive(!value);
            }
        }
    }

    [Serializable]
    public struct Colors
    {
        public bool useNormal;
        public Color normal;
        public bool useHover;
        public Color hover;
        public bool usePressed;
        public Color pressed;
        public bool useDisabled;
        public Color disabled;
    }

    public UIPlayTween tweensToPlayWhenClaimable;

    public GameObject pointer;



    public void Awake()
    {
        if (tweensToPlayWhenClaimable)
        {
            // Both tween players are kept disabled so that they run only through PlayTweens.
            tweensToPlayWhenClaimable.enabled = false;
        }

        if (tweensToPlayWhenSkipping)
        {
            tweensToPlayWhenSkipping.enabled = false;
        }

        if (button)
        {
            originalColors.normal = button.defaultColor;
            originalColors.hover = button.hover;
            originalColors.pressed = button.pressed;
            originalColors.disabled = button.disabledColor;

            originalColors.useNormal = claimableColors.useNormal;
            originalColors.useHover = claimableColors.useHover;
            originalColors.usePressed = claimableColors.usePressed;
            originalColors.useDisabled = claimableColors.useDisabled;
        }
        else
        {
            // Without a button, every flag is cleared in both structs, so the Claimable setter
            // never touches colours.
            originalColors.useNormal = claimableColors.useNormal = false;
            originalColors.useHover = claimableColors.useHover = false;
            originalColors.usePressed = claimableColors.usePressed = false;
            originalColors.useDisabled = claimableColors.useDisabled = false;
        }

}

    public void Activate()
    {

        // Only listeners assigned in the inspector are counted. Listeners added from code with
        // AddListener do not count, so in that case the flow falls through to the claimable
        // checks.
        if (!Affordable && (onNotAffordable.GetPersistentEventCount() != 0))
        {
            onNotAffordable.Invoke();
        }
        else if (!_claimable)
        {
            action.Invoke();
        }
        else
        {
            // DisableIfClaim has no case here, so activating while claimable in that mode does
            // nothing.
            switch (behaviorOnClaimable)
            {
                case BehaviorOnClaimable.PlayTweens:
                    PlayTweens(tweensToPlayWhenClaimable);
                    break;

                case BehaviorOnClaimable.ShowPointer:
                    ShowPointer();
                    break;

                case BehaviorOnClaimable.PlayTweensAndShowPointer:
                    PlayTweens(tweensToPlayWhenClaimable);
                    ShowPointer();
                    break;

            }
        }


    }

    private void ShowPointer()
    {
        // Requires pointer to be assigned whenever a pointer mode is used.
        pointer.SetActive(true);
    }

    public void playTweensSkipping()
    {
        PlayTweens(tweensToPlayWhenSkipping);
    }


    private static void PlayTweens(UIPlayTween tweensToPlay)
    {
        if (tweensToPlay)
        {
            // Enables the player, plays it forward, then disables it again, leaving it in the
            // state Awake set.
            tweensToPlay.enabled = true;
            tweensToPlay.Play(true);
            tweensToPlay.enabled = false;
        }
    }



    public bool Affordable { get; private set; }

    public void SetState(bool claimable, bool affordable)
    {
        Affordable = affordable;
        Claimable = claimable;

        // Example: an unaffordable skip whose onNotAffordable has a persistent listener still
        // stays enabled, so a click can run that listener.
        bool enabledness = Affordable || (onNotAffordable.GetPersistentEventCount() != 0);

        if (!button)
        {
            return;
        }

        switch (behaviorOnClaimable)
        {
            case BehaviorOnClaimable.DisableIfClaim:
                // In DisableIfClaim mode, a claimable quest disables the button even when the skip
                // is affordable.
                button.isEnabled = claimable ? false : enabledness;
                break;
            case BehaviorOnClaimable.PlayTweens:
            case BehaviorOnClaimable.ShowPointer:
            case BehaviorOnClaimable.PlayTweensAndShowPointer:
                button.isEnabled = (enabledness);
                break;

        }


    }
}
