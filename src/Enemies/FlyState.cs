/// <summary>
/// States of a flying enemy's attack cycle: resting, raiding, raid over.
/// </summary>
internal enum FlyState
{
	Resting,
	Raiding, // attacking
	RaidEnd // done attacking
}
