/// <summary>
/// Four variants numbered 0 to 3: Left, Top, Right, Bottom.
/// </summary>
internal enum FlyType
{
	Left,
	Top,
	Right,
	Bottom
}
