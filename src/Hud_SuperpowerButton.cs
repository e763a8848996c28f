/*
 * Drives the invoker's superpower button. Fills show super charge against the powerup cost and
 * cooldown against its maximum, and a ready object appears once charge covers the cost. A click
 * deploys the invoker's powerup after attaching the hit effect chosen when the button was enabled.
 */
using UnityEngine;
using Common;
using CoreGame;
using System;

public class Hud_SuperpowerButton : MonoBehaviour 
{
	[Tooltip("This game object will be anabled only when the supwer power button is ready.")]
	public UnityEngine.GameObject readyGameObject;
	public UISprite icon;
	public UIBasicSprite chargeFill;
	public UIBasicSprite cooldownFill;
	public string[] icons = new[] { "icon_pickup_mana", "icon_pickup_shield", "icon_pickup_damage" };
	public string[] hitEffects;
	string hitEffect;

	/// <summary>
	/// Maps the pickup id to an index, with unknown ids giving 0, and clamps it to the last hit
	/// effect. For example, Pickup_Damage with two effects picks the second; an empty array leaves
	/// hitEffect unchanged.
	/// </summary>
	void SetPower(string pickupId)
	{
		int i = 0;

		switch (pickupId)
		{
			case "Pickup_Mana":
				i = 0;
				break;
			case "Pickup_Invincible":
				i = 1;
				break;
			case "Pickup_Damage":
				i = 2;
				break;
		}

		if (hitEffects.Length > 0) {
			hitEffect = hitEffects[Math.Min (hitEffects.Length - 1, i)];
		}
	}

	void OnEnable()
	{
		if (!SROptions.Current.SuperPower)
		{
			gameObject.SetActive(false);
		}

		Common.GameObject invoker = GameManager.Instance.GetPlayerInvoker();

		if (invoker != null) {
			SetPower (invoker.PowerupComponent.GetActivePowerup ().id);
		}
	}
		
	void Update() 
	{
		Common.GameObject invoker = GameManager.Instance.GetPlayerInvoker();
		ManaComponent manaComponent = invoker == null ? null : invoker.ManaComponent;

		if (manaComponent != null) 
		{
			float cooldown = GameManager.GetPowerupCooldown(invoker);
			float maxCooldown = GameManager.GetActivePowerup(invoker).cooldown;
			float charge = manaComponent.SuperCharge;
			float powerupCost = GameManager.GetPowerupCost(invoker);

			if (cooldownFill)
			{
				// A maximum cooldown of 0 shows an empty fill instead of dividing by zero.
				cooldownFill.fillAmount = maxCooldown != 0.0f ? cooldown / maxCooldown : 0.0f;
			}

			if (chargeFill)
			{
				chargeFill.fillAmount = charge / powerupCost;
			}

			readyGameObject.SetActive(charge >= powerupCost);
		}
	}

	void OnClick()
	{
        if (this.enabled && UICamera.currentTouchID != -2)
	    {
			// HACK attach the relevant hit effect prefab to the relevant powerup.
			 
			GameManager gm = GameManager.Instance;
		    Common.GameObject invoker = gm.GetPlayerInvoker ();
			CharacterEffects invokerEffects = invoker.gameObjectId.FindUnityGameObject().GetComponent<CharacterEffects>();
			// Set before DeployPowerup so the deployed powerup carries this effect.
			invokerEffects.powerup1.HitEffect = hitEffect;
			gm.DeployPowerup (UnitType.Invoker);
	    }
	}
}
