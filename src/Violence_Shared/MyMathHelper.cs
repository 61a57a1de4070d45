internal class MyMathHelper
{
	internal const double PI = System.Math.PI;
}
