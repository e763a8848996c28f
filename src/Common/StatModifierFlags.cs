/*
 * Lists combinable modifier flags, each a distinct bit from 0x1 to 0x8.
 */
namespace Common
{
    [System.Flags] public enum StatModifierFlags { None = 0, Stack = 0x1, Override = 0x2, Infect = 0x4, Interruptible = 0x8 }
}
