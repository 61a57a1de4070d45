/// <summary>
/// Three raid phases numbered 0 to 2: RaidingTo, RaidingCircle, RaidingFrom.
/// </summary>
internal enum RaidState
{
	RaidingTo,
	RaidingCircle,
	RaidingFrom
}
