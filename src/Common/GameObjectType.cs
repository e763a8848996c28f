/*
 * Gives bit flags for object kinds. Bonus, 0x70, combines Pickup, ControlBonus and BreakBonus.
 */
using System;

namespace Common
{
    [System.Flags] public enum GameObjectType { None = 0, Invoker = 1, Unit = 2, Minion = 4, Tower = 8, All = 0x4f, Pickup = 0x10, ControlBonus = 0x20, BreakBonus = 0x40, Bonus = 0x70 }
}
