/*
 * Lists the callbacks a view implements to follow a game object: start, idle, walk, charge,
 * attack, deploy and destruction. Stun, shove and evade each have a begin and an end event.
 * Projectile, teleport, ride end, bonus activation and stat modifier end are single events. Every
 * callback takes ViewEventArgs except OnRemoved, which takes no arguments.
 */
namespace Common
{
    public interface ViewInterface
    {
        void OnViewStart(ViewEventArgs args);
        void OnViewIdle(ViewEventArgs args);
        void OnViewWalk(ViewEventArgs args);
        void OnViewCharge(ViewEventArgs args);
        void OnViewAttack(ViewEventArgs args);
        void OnViewDeploy(ViewEventArgs args);
    	void OnViewAttackIdle(ViewEventArgs args);
        void OnViewDestroyed(ViewEventArgs args);
        void OnViewStunnedBegin(ViewEventArgs args);
        void OnViewStunnedEnd(ViewEventArgs args);
        void OnViewShovedBegin(ViewEventArgs args);
        void OnViewShovedEnd(ViewEventArgs args);
        void OnViewEvadeBegin(ViewEventArgs args);
        void OnViewEvadeEnd(ViewEventArgs args);
        void OnViewProjectile(ViewEventArgs args);
        void OnViewTeleport(ViewEventArgs args);
        void OnViewRideEnd(ViewEventArgs args);
		void OnViewBonusActivate(ViewEventArgs args);
        void OnViewStatModifierEnd(ViewEventArgs args);
        void OnRemoved();
    }
}
