/*
 * Lists six action kinds, numbered zero to five in declaration order.
 */
namespace Common
{
    public enum ActionType { GenericPowerup, Projectile, ModifyStats, Teleport, Spawn, PlaceTrap }
}
