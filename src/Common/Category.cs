/*
 * Lists ten unit categories; None is zero, so an unset category reads as None.
 */
namespace Common
{
    public enum Category {None, Dps, Support, Tank, TitanDps, TitanSupport, TitanTank, Invoker, Minion, Tower}
}
