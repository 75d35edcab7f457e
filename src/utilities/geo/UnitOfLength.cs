/*
 * Fixed set of length units, each converting a distance given in miles by its stored factor;
 * Kilometers.ConvertFromMiles(10) gives 16.09344.
 */
namespace com.drarezo.utilities.geo
{
    public class UnitOfLength
    {
        public static UnitOfLength Kilometers = new UnitOfLength(1.609344);
        public static UnitOfLength NauticalMiles = new UnitOfLength(0.8684);
        public static UnitOfLength Miles = new UnitOfLength(1);

        private readonly double _fromMilesFactor;

        private UnitOfLength(double fromMilesFactor) {
            _fromMilesFactor = fromMilesFactor;
        }

        public double ConvertFromMiles(double input) {
            return input * _fromMilesFactor;
        }
    }
}
