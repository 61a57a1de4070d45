internal enum HitType
{
	NONE
}
