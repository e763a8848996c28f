/*
 * Runs a unit's passive power when attacks happen. The constructor turns the power's effect name
 * into a ModifyDamage or ModifyStats effect. OnAttacking hands each attack to the passives of the
 * attacker's team invoker, the attacker and the target. Each passive applies its effect only when
 * its trigger matches the side it is on, OnAttack or OnAttacked. No per-frame or saved state is
 * kept, so Update, GetState and SetState do nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Messages;

namespace Common
{
	
	public class PassiveComponent : Component
	{
		
		PassivePower passive;
		PassiveEffect effect;
		
		public PassiveComponent (GameObject minion, PassivePower passive)
		{
			this.passive = passive;

			// An unknown effect name leaves effect null, after which both trigger handlers return
			// without acting.
			if (passive.effect == "ModifyDamage") {
				effect = new ModifyDamage (passive.parameters);
			} else if (passive.effect == "ModifyStats") {
				effect = new ModifyStats (passive.id, passive.parameters);
			} else {
				Logger.LogWarning ("Passive effect not supported: " + passive.effect);
			}
		}

		public override void Update (float deltaTime)
		{

		}

		#region StateMachine

		public override void SetState (GameObjectState state)
		{
		}

		public override void GetState (GameObjectState s)
		{
		}

		#endregion
		public void OnAttacking (AttackContext context)
		{
			GameObject invoker = null;
			// Look for invokers passives
			if (context.attacker != null) {
				// The first invoker of the attacker's team is used, whoever owns it. Nothing runs
				// when the attacker is null.
				var invokers = context.simulation.GetObjectsByType (GameObjectType.Invoker, context.attacker.team);
				if (invokers.Any ()) {
					invoker = invokers.ElementAt (0);
					PassiveComponent invokerPassive = invoker.PassiveComponent;
					if (invokerPassive != null) {
						// Passives run in the order invoker, attacker, target, so damage factors
						// chain: 100 damage with an invoker factor of 1.5 and a target factor of
						// 0.5 ends at 75.
						invokerPassive.OnAttack (context);
					}
				}

				// Powers from passives affect only the attacker and the target
				PassiveComponent attackerPassive = context.attacker.PassiveComponent;
				if (attackerPassive != null) {
					attackerPassive.OnAttack (context);
				}
				PassiveComponent targetPassive = context.enemy.PassiveComponent;
				if (targetPassive != null) {
					targetPassive.OnAttacked (context);
				}
			}
		}

		void OnAttack (AttackContext context)
		{
			if (effect == null)
				return;
			if ("OnAttack" != passive.trigger)
				return;
			effect.Apply (context);
		}

		void OnAttacked (AttackContext context)
		{
			if (effect == null)
				return;
			if ("OnAttacked" != passive.trigger)
				return;
			effect.Apply (context);
		}

		bool Match (List<string> tags, List<string> passiveTags)
		{
			if (tags.Contains ("any"))
				return true;
			return passiveTags.Any (x => tags.Any (y => y == x));
		}

	}

	class ModifyDamage: PassiveEffect
	{
		float factor;

		public ModifyDamage (List<string> parameters)
		{
			factor = Parameter.ParseFloat (parameters, "factor", 0);
		}

		public void Apply (AttackContext context)
		{
			context.hitParams.damage *= factor;
		}
	}

	class ModifyStats: PassiveEffect
	{

		string powerId;
		List<string> parameters;

		public ModifyStats (string powerId, List<string> parameters)
		{
			this.powerId = powerId;
			this.parameters = parameters;
		}

		public void Apply (AttackContext context)
		{

			Logger.Log ("Frame: " + context.simulation.GetFrame () + ", " + context.attacker.gameObjectId + " -> " + context.enemy.gameObjectId + ", powerId: " + powerId,
				Logger.Level.Medium);
			// Modifiers go to the attacker unless the modifyEnemy parameter parses as true, and
			// they are filed under the passive's id.
			var target = !Parameter.ParseBool (parameters, "modifyEnemy", false) ? context.attacker : context.enemy;
			target.AddModifiers (StatsComponent.ParseModifiers (parameters, true), powerId, false);
		}
	}
}
