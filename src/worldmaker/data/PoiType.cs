/*
 * Point-of-interest kinds from NONE at zero to FACILITY_OBJ at 23, so an unset PoiType field reads
 * as NONE.
 */
namespace com.drarezo.worldmaker.data {
	public enum PoiType {
		NONE, 
		BANK, 
		BRIDGE, 
		BORDER_ROAD, 
		BUILDING, 
		COASTLINE, 
		CONSTRUCTION,
		FIRE_STATION, 
		HOSPITAL, 
		PARK, 
		POLICE_STATION,
		RAIL_CROSSING, 
		RESTAURANT, 
		ROAD, 
		SCHOOL, 
		DAUGHTER_SCHOOL,
		TALL_BUILDING, 
		AIRPORT, 
		WATER_COAST, 
		WATER_DEEP, 
		WATER_SEA, 
		PORT, 
		BEACH,
		FACILITY_OBJ
	}
}
