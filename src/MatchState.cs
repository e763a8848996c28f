/// <summary>
/// Holds bit states: HasSymbolAndMatch is 3, the flags 1 and 2 combined.
/// </summary>
internal enum MatchState
{
    HasSymbol = 1,
    HasMatch = 2,
    HasSymbolAndMatch = 3,
}
