// Stand-in for the game servers' city gazetteer: a few real cities (facts), their districts laid out on map tiles around the centre, the search answers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace WebService
{
    public class City
    {
        public string Name, LocalName, Lang, Country, Iso;
        public long OsmId;
        public double Lat, Lon;
        public int Population;
        /// <summary>District names in campaign-stage order (the first is the start), each at a tile offset from the centre tile (east, south).</summary>
        public (string Name, int Dx, int Dy)[] Districts;

        public long DistrictId(int index) => OsmId * 100 + index + 1;
    }

    public static class Gazetteer
    {
        public static readonly City[] Cities =
        {
            new City { Name = "Warsaw", LocalName = "Warszawa", Lang = "pl", Country = "Poland", Iso = "PL", OsmId = 336075, Lat = 52.2297, Lon = 21.0122, Population = 1861975,
                Districts = new[] { ("Ochota", -1, 1), ("Włochy", -2, 1), ("Wola", -1, 0), ("Mokotów", 0, 1), ("Śródmieście", 0, 0), ("Żoliborz", 0, -1), ("Praga-Północ", 1, -1) } },
            new City { Name = "Berlin", LocalName = "Berlin", Lang = "de", Country = "Germany", Iso = "DE", OsmId = 62422, Lat = 52.5200, Lon = 13.4050, Population = 3755251,
                Districts = new[] { ("Mitte", 0, 0), ("Friedrichshain-Kreuzberg", 1, 0), ("Tempelhof-Schöneberg", 0, 1), ("Neukölln", 1, 1), ("Charlottenburg-Wilmersdorf", -1, 0), ("Pankow", 0, -1), ("Lichtenberg", 2, 0) } },
            new City { Name = "Istanbul", LocalName = "İstanbul", Lang = "tr", Country = "Turkey", Iso = "TR", OsmId = 223474, Lat = 41.0082, Lon = 28.9784, Population = 15655924,
                Districts = new[] { ("Fatih", 0, 0), ("Beyoğlu", 0, -1), ("Şişli", 0, -2), ("Beşiktaş", 1, -1), ("Üsküdar", 1, 0), ("Kadıköy", 1, 1), ("Zeytinburnu", -1, 0) } },
            new City { Name = "London", LocalName = "London", Lang = "en", Country = "United Kingdom", Iso = "GB", OsmId = 65606, Lat = 51.5074, Lon = -0.1278, Population = 8799800,
                Districts = new[] { ("City of Westminster", 0, 0), ("City of London", 1, 0), ("Southwark", 1, 1), ("Lambeth", 0, 1), ("Kensington and Chelsea", -1, 0), ("Camden", 0, -1), ("Islington", 1, -1) } },
            new City { Name = "Madrid", LocalName = "Madrid", Lang = "es", Country = "Spain", Iso = "ES", OsmId = 5326784, Lat = 40.4168, Lon = -3.7038, Population = 3332035,
                Districts = new[] { ("Centro", 0, 0), ("Arganzuela", 0, 1), ("Retiro", 1, 0), ("Salamanca", 1, -1), ("Chamberí", 0, -1), ("Moncloa-Aravaca", -1, 0) } },
            new City { Name = "Moscow", LocalName = "Москва", Lang = "ru", Country = "Russia", Iso = "RU", OsmId = 2555133, Lat = 55.7558, Lon = 37.6173, Population = 13010112,
                Districts = new[] { ("Tverskoy", 0, 0), ("Zamoskvorechye", 0, 1), ("Yakimanka", -1, 1), ("Arbat", -1, 0), ("Presnensky", -1, -1), ("Meshchansky", 0, -1), ("Basmanny", 1, 0), ("Tagansky", 1, 1) } },
            new City { Name = "Paris", LocalName = "Paris", Lang = "fr", Country = "France", Iso = "FR", OsmId = 7444, Lat = 48.8566, Lon = 2.3522, Population = 2133111,
                Districts = new[] { ("1er Arrondissement", 0, 0), ("2e Arrondissement", 0, -1), ("3e Arrondissement", 1, -1), ("4e Arrondissement", 1, 0), ("5e Arrondissement", 1, 1), ("6e Arrondissement", 0, 1), ("7e Arrondissement", -1, 1), ("8e Arrondissement", -1, 0) } },
            new City { Name = "Rome", LocalName = "Roma", Lang = "it", Country = "Italy", Iso = "IT", OsmId = 41485, Lat = 41.9028, Lon = 12.4964, Population = 2749031,
                Districts = new[] { ("Municipio I", 0, 0), ("Municipio II", 0, -1), ("Municipio V", 1, 0), ("Municipio VII", 1, 1), ("Municipio VIII", 0, 1), ("Municipio XII", -1, 1), ("Municipio XIII", -1, 0) } },
            new City { Name = "Prague", LocalName = "Praha", Lang = "cs", Country = "Czechia", Iso = "CZ", OsmId = 435514, Lat = 50.0755, Lon = 14.4378, Population = 1357326,
                Districts = new[] { ("Praha 1", 0, 0), ("Praha 2", 0, 1), ("Praha 3", 1, 0), ("Praha 7", 0, -1), ("Praha 5", -1, 1), ("Praha 6", -1, -1), ("Praha 8", 1, -1) } },
            new City { Name = "Vienna", LocalName = "Wien", Lang = "de", Country = "Austria", Iso = "AT", OsmId = 109166, Lat = 48.2082, Lon = 16.3738, Population = 1982097,
                Districts = new[] { ("Innere Stadt", 0, 0), ("Leopoldstadt", 1, 0), ("Landstraße", 1, 1), ("Wieden", 0, 1), ("Mariahilf", -1, 1), ("Neubau", -1, 0), ("Alsergrund", 0, -1) } },
            new City { Name = "Tokyo", LocalName = "東京都", Lang = "ja", Country = "Japan", Iso = "JP", OsmId = 1543125, Lat = 35.6762, Lon = 139.6503, Population = 14047594,
                Districts = new[] { ("Chiyoda", 0, 0), ("Chūō", 1, 0), ("Minato", 0, 1), ("Shinjuku", -1, 0), ("Bunkyō", 0, -1), ("Taitō", 1, -1) } },
        };

        public static City ByName(string name) =>
            Cities.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(c.LocalName, name, StringComparison.OrdinalIgnoreCase));

        public static City ByOsmId(long osmId) => Cities.FirstOrDefault(c => c.OsmId == osmId);

        /// <summary>Cities whose English or local name contains the query, case aside.</summary>
        public static City[] Search(string query)
        {
            query = (query ?? "").Trim().ToLowerInvariant();
            if (query.Length == 0)
                return new City[0];
            return Cities.Where(c => c.Name.ToLowerInvariant().Contains(query) || c.LocalName.ToLowerInvariant().Contains(query)).ToArray();
        }

        public static City Nearest(double lat, double lon) =>
            Cities.OrderBy(c => Math.Pow(c.Lat - lat, 2) + Math.Pow((c.Lon - lon) * Math.Cos(lat * Math.PI / 180), 2)).First();

        /// <summary>SuggestionList: {status, cities:[CitySuggestion]}; NOT_FOUND when nothing matches.</summary>
        public static object Suggestions(IEnumerable<City> cities, string lang)
        {
            var list = cities.Select(c => Suggestion(c, lang)).ToArray();
            return new { status = list.Length == 0 ? "NOT_FOUND" : "OK", cities = list };
        }

        static object Suggestion(City c, string lang) => new
        {
            id = c.OsmId,
            osmId = c.OsmId,
            name = lang == c.Lang ? c.LocalName : c.Name,
            country = c.Country,
            iso = c.Iso,
            region = c.Country,
            lat = c.Lat,
            lon = c.Lon,
            population = c.Population,
            englishName = c.Name,
            intName = c.LocalName,
            langScore = 0,
            nameTags = new[] { new { lang = "en", name = c.Name }, new { lang = c.Lang, name = c.LocalName } },
        };

        /// <summary>DistrictsData of the city: its districts (the one at firstIndex first), climate and campaign stages.</summary>
        public static object Districts(City c, int firstIndex = 0)
        {
            var order = Enumerable.Range(0, c.Districts.Length).OrderBy(i => i == firstIndex ? 0 : 1).ToArray();
            var centre = CityTiles.TileOf(c.Lat, c.Lon);
            return new
            {
                status = "OK",
                name = c.Name,
                bigCity = c.Population >= 1000000,
                lat = c.Lat,
                lon = c.Lon,
                climate = Climate(c.Lat),
                areas = order.Select(i => District(c, i, centre.tx + c.Districts[i].Dx, centre.ty + c.Districts[i].Dy)).ToArray(),
                stagesDistricts = Enumerable.Range(0, c.Districts.Length).Select(i => new[] { c.DistrictId(i) }).ToArray(),
            };
        }

        /// <summary>A district fills its map tile but a 20 m margin (so that its bounds pick that one tile); its
        /// bbox reaches 5 m past the tile, so that neighbours' boxes overlap. Road length, area and type come
        /// from the tile's own data.</summary>
        static object District(City c, int index, long tx, long ty)
        {
            var (x0, y0, x1, y1) = CityTiles.TileBounds(tx, ty);
            const double margin = 20, reach = 5;
            var bounds = new { id = c.DistrictId(index), x = new[] { x0 + margin, x1 - margin, x1 - margin, x0 + margin }, y = new[] { y0 + margin, y0 + margin, y1 - margin, y1 - margin } };
            var summary = CityTiles.Summary(tx, ty, (x0 + margin, y0 + margin, x1 - margin, y1 - margin));
            double scale = Math.Cos(CityTiles.LatOf((y0 + y1) / 2) * Math.PI / 180);
            return new
            {
                id = c.DistrictId(index),
                name = c.Districts[index].Name,
                intName = c.Districts[index].Name,
                isoCode = c.Iso,
                country = c.Country,
                region = c.Name,
                lat = CityTiles.LatOf((y0 + y1) / 2),
                lon = CityTiles.LonOf((x0 + x1) / 2),
                bounds = new[] { bounds },
                bbox = new { xMin = x0 - reach, xMax = x1 + reach, yMin = y0 - reach, yMax = y1 + reach },
                sqrKm = Math.Round((x1 - x0 - 2 * margin) * (y1 - y0 - 2 * margin) * scale * scale / 1e6, 2),
                roads = (int)(summary.RoadsLengthM * scale),
                percBuisness = summary.PercTall,
                percIndustrial = 0,
                percPark = summary.PercPark,
                percResidential = Math.Round(100 - summary.PercTall - summary.PercPark, 1),
            };
        }

        /// <summary>Twelve months of a plain climate model from the latitude: colder and more seasonal away from
        /// the equator, seasons turned round south of it.</summary>
        static object Climate(double lat)
        {
            double mean = 29 - 0.4 * Math.Abs(lat), swing = Math.Max(2, 0.45 * Math.Abs(lat) - 3);
            float[] Months(Func<double, double> f) => Enumerable.Range(0, 12)
                .Select(m => (float)Math.Round(f(mean - Math.Sign(lat) * swing / 2 * Math.Cos(2 * Math.PI * m / 12)), 1)).ToArray();
            return new
            {
                temperature = new
                {
                    absMax = Months(t => t + 12), avgMax = Months(t => t + 4), avg = Months(t => t),
                    avgMin = Months(t => t - 4), absMin = Months(t => t - 15), dailyAmp = Months(t => 8),
                    frostDays = Months(t => Math.Clamp(15 - 3 * (t - 4), 0, 28)),
                },
                precipitation = new { maxP = Months(t => 5), normP = Months(t => 1.5 + Math.Max(0, t) / 20), minP = Months(t => 0.3), wetDays = Months(t => 11) },
                windSpeed = Months(t => 4.5 - t / 15),
                clouds = Months(t => 70 - t),
            };
        }

        public static double ParseNumber(string s) => double.Parse(s.Replace(',', '.'), CultureInfo.InvariantCulture);
    }
}
