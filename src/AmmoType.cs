/// <summary>
/// Ammo kinds; AmmoAmount equals AmmoLast, the count, and AmmoRC shares AmmoFist's value.
/// </summary>
internal enum AmmoType
{
	AmmoPistol,
	AmmoShotgun,
	AmmoRifle,
	AmmoFrag,
	AmmoDynamite,
	AmmoMine,
	AmmoFist,
	AmmoKnife,
	AmmoTool,
	AmmoLast,
	AmmoAmount = AmmoLast,
	AmmoRC = AmmoFist
}
