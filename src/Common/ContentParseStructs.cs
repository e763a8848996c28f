/*
 * Rarity and Element default to None at zero, but UnitType's None is -1, which makes Unit1 zero.
 */
namespace Common
{
    public enum Rarity { None, Common, Rare, Epic }

    public enum Element { None = 0, Fire, Water, Nature }

    public enum UnitType { None = -1, Unit1, Unit2, Unit3, Unit4, Invoker }
}
