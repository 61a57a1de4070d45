/// <summary>
/// Two dragon variants, Left with value 0 and Right with value 1.
/// </summary>
internal enum DragonType
{
	Left,
	Right
}
