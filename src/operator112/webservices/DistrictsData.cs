/*
 * Serializable data classes for city, district, climate and suggestion data exchanged with web
 * services through FullSerializer. Members marked fsIgnore are computed on read and left out of
 * serialization. Several properties derive values lazily and cache them, so later changes to their
 * inputs are not reflected.
 */
namespace com.drarezo.operator112.webservices {
using com.drarezo.worldmaker.data;
using com.drarezo.operator112.util;
using FullSerializer;
using System;
[Serializable]
public class DistrictsData {
  public string name;
  public bool bigCity;
  [fsIgnore]
  public string LocalizedName {
    get {
      // Looks up a localization key built from name. If the lookup returns null or empty, the raw
      // name is shown instead.
      var locName = LocalizationEditor.LEManager.Get(string.Format("text.descriptions.Text_{0}Btn_Cities_CampaignMenuPanel_Canvas", name));
      return string.IsNullOrEmpty(locName)? name: locName;
    }
  }
  public Bbox bbox;
  public OsmPolygon[] initialBounds;
  public long? initialId;
  public CityClimate climate;
  public float lat;
  public float lon;
  public DistrictBounds[] areas;
  public CountryIncidents[] countryIncidents;
  public bool fake;
  public long[][] stagesDistricts;
  public ResponseStatus status;
  public string error;
}
[Serializable]
public class NameTag {
  public string lang;
  public string name;
}
[Serializable]
public class CitySuggestion {
  public long id;
  public long osmId;
  public string name;
  public string country;
  public string iso;
  public string region;
  public float lat;
  public float lon;
  public int? population;
  [Obsolete]
  public string sysName;
  [Obsolete]
  public string langName;
  public string englishName;
  public string intName;
  public int langScore;
  public NameTag[] nameTags;
}
[Serializable]
public class SuggestionList {
  public string resolvedIp;
  public CitySuggestion[] cities;
  public ResponseStatus status;
  public string error;
}
[Serializable]
public class ClimateTemperature {
  public float[] absMax;
  public float[] avgMax;
  public float[] avg;
  public float[] avgMin;
  public float[] absMin;
  public float[] dailyAmp;
  public float[] frostDays;
}
[Serializable]
public class ClimatePrecipitation  {
  public float[] maxP;
  public float[] normP;
  public float[] minP;
  public float[] wetDays;
}
[Serializable]
public class CityClimate {
  public ClimateTemperature temperature;
  public ClimatePrecipitation precipitation;
  public float[] windSpeed;
  public float[] clouds;
}

[Serializable]
  public class DistrictBounds {
  public long id;
  public string name;
  /// <summary>
  /// The getter prefers intName when it is non-empty, but the setter writes only name. After
  /// assigning, the getter still returns intName if one is present.
  /// </summary>
  public string Name {
    get {
      return string.IsNullOrEmpty(intName) ? name : intName;
    }
    set {
      name = value;
    }
  }
  public string isoCode;
  public string country;
  public string region;
  public float lon;
  public float lat;
  public int? population;
  public string intName;
  public OsmPolygon[] bounds;
  public Bbox bbox;
  public float sqrKm;
  public int roads;
  public float percBuisness, percIndustrial, percPark, percResidential;
  [fsIgnore]
  private int? careerPoints = null;
  public int CareerPoints {
    get {
      if (!careerPoints.HasValue)
        careerPoints = com.drarezo.utilities.geo.CareerPoints.CalculateCost(sqrKm, (float)roads);
      return careerPoints.Value;
    }
    set {
      careerPoints = value;
    }
  }
  /// <summary>
  /// Default split summing to 100, used unless the deserialized data supplies its own values.
  /// </summary>
  public CountryRaces races = new CountryRaces();
  private string districtTypeID;
  [fsIgnore]
  public string DistrictTypeID {
    get {
      if (string.IsNullOrEmpty(districtTypeID)) {
        if (percBuisness >= Singleton<Config>.instance.devConfig.cityGeometry.districtTypes.buisnessThreshold) {
          districtTypeID = "buisness";
        } else if (percIndustrial >= Singleton<Config>.instance.devConfig.cityGeometry.districtTypes.industrialThreshold) {
          districtTypeID = "industrial";
        } else if(percPark >= Singleton<Config>.instance.devConfig.cityGeometry.districtTypes.parkThreshold) {
          districtTypeID = "park";
        } else if (percResidential >= Singleton<Config>.instance.devConfig.cityGeometry.districtTypes.residentialThreshold) {
          districtTypeID = "residential";
        } else {
          districtTypeID = "mixed";
        }
      }
      return districtTypeID;
    }
  }
  [fsIgnore]
  public string DistrictType {
    get {
      // Maps the type ID to localized text. Any ID not listed falls to the mixed text.
      switch (DistrictTypeID) {
        case "buisness":
          return LocalizationEditor.LEManager.Get("text.descriptions.districtTypeBuisness");
        case "industrial":
            return LocalizationEditor.LEManager.Get("text.descriptions.districtTypeIndustrial");
        case "park":
            return LocalizationEditor.LEManager.Get("text.descriptions.districtTypePark");
        case "residential":
            return LocalizationEditor.LEManager.Get("text.descriptions.districtTypeResidential");
        default:
            return LocalizationEditor.LEManager.Get("text.descriptions.districtTypeMixed");
      }
    }
  }
  public IncidentPopularityOverride[] popularities;
}
[Serializable]
public class CountryRaces {
  public float white = 34f;
  public float afam = 33f;
  public float asian = 33f;
}
[Serializable]
public class Bbox {
  public float xMin;
  public float xMax;
  public float yMin;
  public float yMax;
}
[Serializable]
public class CountryIncidents {
  public string isoCode;
  public IncidentPopularityOverride[] incidents;
}
[Serializable]
public class IncidentPopularityOverride {
  public string id;
  public float popularity;
}
[Serializable]
public class CitySnippet {
  public string[] result;
  public int count;
  public string error;
}
}
