/// <summary>
/// Hit kind enumeration; as shown it holds one member, NONE.
/// </summary>
internal enum HitType
{
	NONE
}
