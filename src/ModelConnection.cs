using Common;
using UnityEngine;

/// <summary>
/// Binds a scene object to the battle object it shows. Every view event of the battle object is
/// delivered by its method name to all the scripts of this object, so both the ViewInterface
/// scripts and scripts that take only some events (Heal.OnViewDeploy) get them.
/// </summary>
public class ModelConnection : MonoBehaviour, ViewInterface
{
    public Common.GameObject model;

    public void SetModel(Common.GameObject model)
    {
        if (this.model != null)
        {
            this.model.RemoveView(this);
        }
        this.model = model;
        model.AddView(this);
        CoreGame.GameUtils.Bind(model.gameObjectId, this);
    }

    /// <summary>
    /// Takes the view off the battle: it stops getting events and leaves the scene.
    /// </summary>
    public void Remove()
    {
        if (model != null)
        {
            model.RemoveView(this);
        }
        ((ViewInterface)this).OnRemoved();
    }

    private void Deliver(string method, ViewEventArgs args)
    {
        gameObject.SendMessage(method, args, SendMessageOptions.DontRequireReceiver);
    }

    void ViewInterface.OnViewStart(ViewEventArgs args) { Deliver(ViewEventArgs.VIEW_START, args); }
    void ViewInterface.OnViewIdle(ViewEventArgs args) { Deliver(ViewEventArgs.VIEW_IDLE, args); }
    void ViewInterface.OnViewWalk(ViewEventArgs args) { Deliver(ViewEventArgs.VIEW_WALK, args); }
    void ViewInterface.OnViewCharge(ViewEventArgs args) { Deliver(ViewEventArgs.VIEW_CHARGE, args); }
    void ViewInterface.OnViewAttack(ViewEventArgs args) { Deliver(ViewEventArgs.VIEW_ATTACK, args); }
    void ViewInterface.OnViewDeploy(ViewEventArgs args) { Deliver(ViewEventArgs.VIEW_DEPLOY, args); }
    void ViewInterface.OnViewAttackIdle(ViewEventArgs args) { Deliver(ViewEventArgs.VIEW_ATTACK_IDLE, args); }
    void ViewInterface.OnViewDestroyed(ViewEventArgs args) { Deliver(ViewEventArgs.VIEW_DESTROYED, args); }
    void ViewInterface.OnViewStunnedBegin(ViewEventArgs args) { Deliver(ViewEventArgs.VIEW_STUNNED_BEGIN, args); }
    void ViewInterface.OnViewStunnedEnd(ViewEventArgs args) { Deliver(ViewEventArgs.VIEW_STUNNED_END, args); }
    void ViewInterface.OnViewShovedBegin(ViewEventArgs args) { Deliver(ViewEventArgs.VIEW_SHOVED_BEGIN, args); }
    void ViewInterface.OnViewShovedEnd(ViewEventArgs args) { Deliver(ViewEventArgs.VIEW_SHOVED_END, args); }
    void ViewInterface.OnViewEvadeBegin(ViewEventArgs args) { Deliver(ViewEventArgs.VIEW_EVADE_BEGIN, args); }
    void ViewInterface.OnViewEvadeEnd(ViewEventArgs args) { Deliver(ViewEventArgs.VIEW_EVADE_END, args); }
    void ViewInterface.OnViewProjectile(ViewEventArgs args) { Deliver(ViewEventArgs.VIEW_PROJECTILE, args); }
    void ViewInterface.OnViewTeleport(ViewEventArgs args) { Deliver(ViewEventArgs.VIEW_TELEPORT, args); }
    void ViewInterface.OnViewRideEnd(ViewEventArgs args) { Deliver(ViewEventArgs.VIEW_RIDE_END, args); }
    void ViewInterface.OnViewBonusActivate(ViewEventArgs args) { Deliver(ViewEventArgs.VIEW_BONUS_ACTIVATE, args); }
    void ViewInterface.OnViewStatModifierEnd(ViewEventArgs args) { Deliver(ViewEventArgs.VIEW_STAT_MODIFIER_END, args); }

    /// <summary>
    /// The battle object left without dying (a rewind or a restore): the scripts are told, and
    /// the object goes back to the pool.
    /// </summary>
    void ViewInterface.OnRemoved()
    {
        gameObject.SendMessage("OnRemoved", SendMessageOptions.DontRequireReceiver);
        model = null;
        gameObject.SetActive(false);
    }
}
