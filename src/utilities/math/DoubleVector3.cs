namespace com.drarezo.utilities.math
{
	/// <summary>
	/// A vector in double precision, for directions and offsets that must not lose digits.
	/// </summary>
	public struct DoubleVector3
	{
		public double x, y, z;

		public DoubleVector3(double x, double y, double z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}
	}
}
