/*
 * Defines the identity of an achievement and the fixed catalogue of all of them. AchievementID
 * pairs a lookup id with a display name and a maximum value. AchievementsConfig holds one static
 * instance per achievement, plus a private array built from those fields. GetById scans that array
 * to turn an id string back into the shared instance, so the same objects are reachable both by
 * field and by lookup.
 */
using System;

using com.drarezo.utilities.achievements;

using UnityEngine;

namespace com.drarezo.utilities.achievements
{
    /// <summary>
    /// Serializable so that it can be stored as a field inside Achievement.
    /// </summary>
    [Serializable]
    public class AchievementID
    {
        /// <summary>
        /// The key used for lookups and by the platform dictionary. It equals steamID when one was
        /// given, otherwise name.
        /// </summary>
        public string id;
        public string name;
        /// <summary>
        /// Zero unless passed in; no catalogue entry sets it.
        /// </summary>
        public int maxValue;

        /// <summary>
        /// Serialization constructor. It chains to the main one, so id and name start empty and
        /// maxValue starts at 0.
        /// </summary>
        public AchievementID() : this(string.Empty, string.Empty, string.Empty, string.Empty, 0)
        {
        }

        /// <summary>
        /// new AchievementID("achiv_field", "achiv_field") gives id and name both equal to
        /// achiv_field. new AchievementID("x") leaves id equal to name because steamID is empty.
        /// </summary>
        public AchievementID(string name, string steamID = "", string androidID = "",
            string iosID = "", int maxValue = 0)
        {
            this.id = name;
            this.name = name;
            this.maxValue = maxValue;

            if (!string.IsNullOrEmpty(steamID))
            {
                id = steamID;
            }
        }

        /// <summary>
        /// Returns id, so the object formats as its key in strings and logs.
        /// </summary>
        public override string ToString()
        {
            return id;
        }
    }
}

/// <summary>
/// Static catalogue of every known achievement. It is declared outside the namespace, so callers
/// reach it without a using directive.
/// </summary>
public class AchievementsConfig
{
    /// <summary>
    /// Linear scan using ordinal, case-sensitive string equality on id. It returns the first match,
    /// or null when the id is unknown; ACHIV_FIELD would not find achiv_field.
    /// </summary>
    public static AchievementID GetById(string achivId)
    {
        foreach (AchievementID id in allAchievements)
        {
            if (id.id == achivId)
            {
                return id;
            }
        }

        return null;
    }

    /// <summary>
    /// Each entry passes the same text as name and steamID, so id and name are identical.
    /// </summary>
    public static AchievementID achievement_achiv_field = new AchievementID("achiv_field", "achiv_field");
    public static AchievementID achievement_achiv_heart = new AchievementID("achiv_heart", "achiv_heart");

    public static AchievementID achievement_achiv_valor = new AchievementID("achiv_valor", "achiv_valor");

    public static AchievementID achievement_achiv_meritorius =
        new AchievementID("achiv_meritorius", "achiv_meritorius");

    public static AchievementID achievement_achiv_community =
        new AchievementID("achiv_community", "achiv_community");

    public static AchievementID achievement_achiv_lifesaving =
        new AchievementID("achiv_lifesaving", "achiv_lifesaving");

    public static AchievementID achievement_achiv_driving =
        new AchievementID("achiv_driving", "achiv_driving");

    public static AchievementID achievement_achiv_tactical =
        new AchievementID("achiv_tactical", "achiv_tactical");

    public static AchievementID achievement_achiv_advanced =
        new AchievementID("achiv_advanced", "achiv_advanced");

    public static AchievementID achievement_achiv_sacrefice =
        new AchievementID("achiv_sacrefice", "achiv_sacrefice");

    public static AchievementID achievement_achiv_honor =
        new AchievementID("achiv_honor", "achiv_honor");

    public static AchievementID achievement_achiv_smile =
        new AchievementID("achiv_smile", "achiv_smile");

    public static AchievementID achievement_achiv_meds =
        new AchievementID("achiv_meds", "achiv_meds");

    public static AchievementID achievement_achiv_fires =
        new AchievementID("achiv_fires", "achiv_fires");

    public static AchievementID achievement_achiv_intern =
        new AchievementID("achiv_intern", "achiv_intern");

    public static AchievementID achievement_achiv_fast =
        new AchievementID("achiv_fast", "achiv_fast");

    public static AchievementID achievement_achiv_heroism =
        new AchievementID("achiv_heroism", "achiv_heroism");

    public static AchievementID achievement_achiv_memorial =
        new AchievementID("achiv_memorial", "achiv_memorial");

    public static AchievementID achievement_achiv_bravery =
        new AchievementID("achiv_bravery", "achiv_bravery");

    public static AchievementID achievement_achiv_lead =
        new AchievementID("achiv_lead", "achiv_lead");

    public static AchievementID achievement_achiv_emmerit =
        new AchievementID("achiv_emmerit", "achiv_emmerit");

    public static AchievementID achievement_achiv_envmerit =
        new AchievementID("achiv_envmerit", "achiv_envmerit");

    public static AchievementID achievement_achiv_virtuti =
        new AchievementID("achiv_virtuti", "achiv_virtuti");
    
    public static AchievementID achievement_achiv_local =
        new AchievementID("achiv_local", "achiv_local");

    public static AchievementID achievement_achiv_form =
        new AchievementID("achiv_form", "achiv_form");
    
    /// <summary>
    /// Scenario achievements. Their field order differs from the array order below, which does not
    /// affect GetById because each id is distinct.
    /// </summary>
    public static AchievementID achievement_achiv_sc_earthquake =
        new AchievementID("achiv_sc_earthquake", "achiv_sc_earthquake");        
    public static AchievementID achievement_achiv_sc_blizzard =
        new AchievementID("achiv_sc_blizzard", "achiv_sc_blizzard");        
    public static AchievementID achievement_achiv_sc_frankenstorm =
        new AchievementID("achiv_sc_frankenstorm", "achiv_sc_frankenstorm"); 
    public static AchievementID achievement_achiv_sc_shootout =
        new AchievementID("achiv_sc_shootout", "achiv_sc_shootout");
    public static AchievementID achievement_achiv_sc_planecrash =
        new AchievementID("achiv_sc_planecrash", "achiv_sc_planecrash");
    public static AchievementID achievement_achiv_sc_summit =
        new AchievementID("achiv_sc_summit", "achiv_sc_summit");
    public static AchievementID achievement_achiv_sc_heat =
        new AchievementID("achiv_sc_heat", "achiv_sc_heat");
    public static AchievementID achievement_achiv_sc_areafire_basic =
        new AchievementID("achiv_sc_areafire_basic", "achiv_sc_areafire_basic");
    
    
    /// <summary>
    /// From here the field names carry an extra group tag (fac, wat) that the id lacks. GetById
    /// must therefore be called with the id, for example achiv_sc_areafire, not with the field
    /// name.
    /// </summary>
    public static AchievementID achievement_achiv_fac_sc_areafire =
        new AchievementID("achiv_sc_areafire", "achiv_sc_areafire");      
    public static AchievementID achievement_achiv_fac_sc_concert =
        new AchievementID("achiv_sc_concert", "achiv_sc_concert");
    public static AchievementID achievement_achiv_fac_sc_riot =
        new AchievementID("achiv_sc_riot", "achiv_sc_riot");
    public static AchievementID achievement_achiv_fac_sc_tornado =
        new AchievementID("achiv_sc_tornado", "achiv_sc_tornado");
    public static AchievementID achievement_achiv_wat_sc_concordia =
        new AchievementID("achiv_sc_concordia", "achiv_sc_concordia");
    public static AchievementID achievement_achiv_wat_sc_rain =
        new AchievementID("achiv_sc_rain", "achiv_sc_rain");
    public static AchievementID achievement_achiv_wat_sc_tsunami =
        new AchievementID("achiv_sc_tsunami", "achiv_sc_tsunami");
    public static AchievementID achievement_achiv_wat_sc_water_landing =
        new AchievementID("achiv_sc_water_landing", "achiv_sc_water_landing");
    
    /// <summary>
    /// The pand tag likewise appears only in the field name; the id is achiv_sc_pandemic.
    /// </summary>
    public static AchievementID achievement_achiv_pand_sc_pandemic =
        new AchievementID("achiv_sc_pandemic", "achiv_sc_pandemic");

    /// <summary>
    /// The id is achiv_sc_last_duty, without the last tag of the field name.
    /// </summary>
    public static AchievementID achievement_achiv_last_sc_last_duty =
        new AchievementID("achiv_sc_last_duty", "achiv_sc_last_duty");        
    public static AchievementID achievement_achiv_last_kills =
        new AchievementID("achiv_last_kills", "achiv_last_kills");
    public static AchievementID achievement_achiv_last_zone =
        new AchievementID("achiv_last_zone", "achiv_last_zone");

    /// <summary>
    /// Static fields initialise in textual order, so this array must stay below every field it
    /// lists. If it were declared above them, it would hold nulls and GetById would throw on id.id.
    /// A new achievement must be added here to be found by GetById.
    /// </summary>
    private static AchievementID[] allAchievements = new[]
    {
        achievement_achiv_field,
        achievement_achiv_heart,
        achievement_achiv_valor,
        achievement_achiv_meritorius,
        achievement_achiv_community,
        achievement_achiv_lifesaving,
        achievement_achiv_driving,
        achievement_achiv_tactical,
        achievement_achiv_advanced,
        achievement_achiv_sacrefice,
        achievement_achiv_honor,
        achievement_achiv_smile,
        achievement_achiv_meds,
        achievement_achiv_fires,
        achievement_achiv_intern,
        achievement_achiv_fast,
        achievement_achiv_heroism,
        achievement_achiv_memorial,
        achievement_achiv_bravery,
        achievement_achiv_lead,
        achievement_achiv_emmerit,
        achievement_achiv_envmerit,
        achievement_achiv_virtuti,
        achievement_achiv_local,
        achievement_achiv_form,
        achievement_achiv_sc_blizzard,
        achievement_achiv_sc_earthquake,
        achievement_achiv_sc_frankenstorm,
        achievement_achiv_sc_heat,
        achievement_achiv_sc_planecrash,
        achievement_achiv_sc_shootout,
        achievement_achiv_sc_summit,
        achievement_achiv_sc_areafire_basic,
        achievement_achiv_fac_sc_areafire,
        achievement_achiv_fac_sc_concert,
        achievement_achiv_fac_sc_riot,
        achievement_achiv_fac_sc_tornado,
        achievement_achiv_wat_sc_concordia,
        achievement_achiv_wat_sc_rain,
        achievement_achiv_wat_sc_tsunami,
        achievement_achiv_wat_sc_water_landing,
        achievement_achiv_pand_sc_pandemic,
        achievement_achiv_last_sc_last_duty,
        achievement_achiv_last_kills,
        achievement_achiv_last_zone,
    };
}
