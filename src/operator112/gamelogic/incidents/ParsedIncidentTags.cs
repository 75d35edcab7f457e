/*
 * Turns an incident's text tags into popularity modifiers and applies them to an
 * IncidentPopularities for a given set of condition weights. Each tag has the form name{value}. A
 * name joined with '_' becomes a compound key made of several IncidentTagType flags; any other
 * name becomes a single flag. RecalculatePopularity first applies compound modifiers whose flags
 * are all present in the conditions and suppresses the single modifiers those flags cover, then
 * adds the remaining single modifiers that match. The result is the base popularity plus the mean
 * weighted modifier, floored at 0, or exactly 0 when any applied tag had the value 0.
 */
using System ;
using System.Collections.Generic ;
using System.Globalization ;
using System.Linq ;
using UnityEngine ;

namespace com.drarezo.operator112.gamelogic.incidents
{
    public class ParsedIncidentTags
    {
        private static readonly char[] CONCAT_CHAR = {'_'} ;
        private static readonly char[] SEPARATOR_CHAR = { '{' } ;
        /// <summary>
        /// If this is missing, IndexOf returns -1 and Substring throws, which ParseTag catches and
        /// logs.
        /// </summary>
        private static readonly char END_VALUE_CHAR = '}' ;
        /// <summary>
        /// Every enum value except None, which GetFlags uses to split a combined key back into its
        /// flags.
        /// </summary>
        private static readonly IEnumerable<IncidentTagType> FLAGS = Enum.GetValues(typeof(IncidentTagType)).Cast<IncidentTagType>().Except(new IncidentTagType[] { IncidentTagType.None }) ;

        /// <summary>
        /// Lookups are case-sensitive, so "Hot" is not recognized, and an unknown name throws
        /// KeyNotFoundException.
        /// </summary>
        private static Dictionary<string, IncidentTagType> parseMap = new Dictionary<string, IncidentTagType>()
        {
            { "day", IncidentTagType.Day },
            { "night", IncidentTagType.Night },
            { "hot", IncidentTagType.Hot },
            { "cold", IncidentTagType.Cold },
            { "rain", IncidentTagType.Rain },
            { "snow", IncidentTagType.Snow },
            { "wind", IncidentTagType.Wind }
        } ;
        
        
        /// <summary>
        /// Keyed by one flag; a second tag with the same flag makes Add throw, which is logged, and
        /// the first tag is kept.
        /// </summary>
        private Dictionary<IncidentTagType, TagModifier> singleModifiers ;
        /// <summary>
        /// Keyed by the OR of the flags named in a '_' tag, so "hot_rain" gives Hot | Rain.
        /// </summary>
        private Dictionary<IncidentTagType, TagModifier> concatModifiers ;

        public ParsedIncidentTags(IncidentType incident)
        {
            singleModifiers = new Dictionary<IncidentTagType, TagModifier>() ;
            concatModifiers = new Dictionary<IncidentTagType, TagModifier>() ;
            
            Parse(incident.tag) ;
        }


        /// <summary>
        /// New tags go into the existing dictionaries, so a flag that was already parsed is
        /// rejected. Null or empty entries are skipped, and a null list throws.
        /// </summary>
        public void Parse(List<string> tags)
        {
            foreach (var tag in tags)
            {
                if (String.IsNullOrEmpty(tag))
                {
                    continue ;
                }
                
                ParseTag(tag) ;
            }
        }
        
        /// <summary>
        /// Parses the invariant culture, so "0.5" works in any locale; unlike ParseTag, errors
        /// propagate to the caller.
        /// </summary>
        public static float GetValueOutOfTag(string tag)
        {
            var split = tag.Split(SEPARATOR_CHAR) ;
            var result = split[1].Substring(0, split[1].IndexOf(END_VALUE_CHAR)).Trim() ;
            
            return float.Parse(result, NumberStyles.Float, CultureInfo.InvariantCulture) ;
        }

        public static string GetTagWithoutValue(string tag)
        {
            var split = tag.Split(SEPARATOR_CHAR) ;
            return split[0] ;
        }
        
        private void ParseTag(string tag)
        {
            // Tags with this prefix carry no popularity modifier.
            if (tag.StartsWith("event_"))
            {
                return ;
            }
            
            try
            {
                var split = tag.Split(SEPARATOR_CHAR) ;

                var tagModifier = new TagModifier() ;
                var strVal = split[1].Substring(0, split[1].IndexOf(END_VALUE_CHAR)).Trim() ;
                
                // Only the exact text "0" sets setZero; "0.0" is parsed as an addValue of 0 and
                // does not zero popularity.
                if (strVal == "0")
                {
                    tagModifier.setZero = true ;
                }
                else
                {
                    tagModifier.addValue = float.Parse(strVal, NumberStyles.Float, CultureInfo.InvariantCulture) ;
                }
                
                // Any '_' selects the compound path, even if only one name remains after
                // splitting.
                if (split[0].Contains(CONCAT_CHAR[0]))
                {
                    var tagType = ParseConcatTypes(split[0]) ;
                    concatModifiers.Add(tagType, tagModifier) ;
                }
                else
                {
                    var tagType = ParseSingleTypes(split[0]) ;
                    singleModifiers.Add(tagType, tagModifier) ;
                }
            }
            catch (Exception e)
            {
                // A malformed tag is logged and skipped, and the other tags still parse.
                Debug.LogErrorFormat("Cannot parse incident tag - '{0}' - error: '{1}'", tag, e.Message) ;
                Debug.LogException(e) ;
            }
        }

        private IncidentTagType ParseConcatTypes(string tag)
        {
            IncidentTagType result = IncidentTagType.None ;
            // RemoveEmptyEntries means "hot__rain" and "hot_rain" parse the same.
            var subPart = tag.Split(CONCAT_CHAR, StringSplitOptions.RemoveEmptyEntries) ;
            
            foreach (var t in subPart)
            {
                var key = t.Trim() ;
                result |= parseMap[key] ;
            }

            // Reached when the name yields no sub-names, for example a bare "_".
            if (result == IncidentTagType.None)
            {
                throw new Exception("Unable to parse tags") ;
            }
            
            return result ;
        }

        private IncidentTagType ParseSingleTypes(string tag)
        {
            var key = tag.Trim() ;
            return parseMap[key] ;
        }

        public static IEnumerable<IncidentTagType> GetFlags(IncidentTagType incidentTagType)
        {
            foreach (IncidentTagType flag in FLAGS)
            {
                // A flag is yielded only when all its bits are set in the argument, so Hot | Rain
                // yields Hot and Rain.
                if ((flag & incidentTagType) == flag)
                {
                    yield return flag ;
                }
            }
        }
        
        /// <summary>
        /// These scratch lists are shared by all instances and cleared before use, so their
        /// contents are valid only during one RecalculatePopularity call.
        /// </summary>
        private static List<TagModifier> modifiersToApply = new List<TagModifier>() ;
        private static List<float> conditionsModifier = new List<float>() ;

        /// <summary>
        /// Example: base 10, conditions {Hot: 0.5, Rain: 1, Day: 1}, tags "hot{4}", "hot_rain{-2}",
        /// "day{2}". hot_rain matches and its weight is the average 0.75, giving -1.5, while hot{4}
        /// is ignored. Day adds 2 * 1, so the result is 10 + (-1.5 + 2) / 2 = 10.25.
        /// </summary>
        public void RecalculatePopularity(Dictionary<IncidentTagType, float> conditions, IncidentPopularities result)
        {
            modifiersToApply.Clear() ;
            // Ignore flags persist on the modifier objects, so they must be cleared before each
            // recalculation.
            foreach (var single in singleModifiers.Values)
            {
                single.ignore = false ;
            }
            // Starts from the base popularity on every call, so repeated recalculations don't
            // accumulate.
            result.SetRecalculatedPopularity(result.BasePopularity) ;
            
            // Checks compound
            foreach (var modifier in concatModifiers)
            {
                var compoundConditionValid = false ;
                var flags = GetFlags(modifier.Key) ;
                conditionsModifier.Clear() ;
                
                // The first flag missing from conditions invalidates the compound; a key that
                // yields no flags also stays invalid.
                foreach (IncidentTagType flag in flags)
                {
                    if (conditions.ContainsKey(flag))
                    {
                        compoundConditionValid = true ;
                        conditionsModifier.Add(conditions[flag]) ;
                    }
                    else
                    {
                        compoundConditionValid = false ;
                        break ;
                    }
                }

                // remove single modifier
                if (compoundConditionValid)
                {
                    foreach (IncidentTagType flag in flags)
                    {
                        // mark as ignore, to avoid recalculate single popularity
                        // if it has combator modifiers and single modifiers
                        if (singleModifiers.ContainsKey(flag))
                        {
                            singleModifiers[flag].ignore = true ;
                        }
                    }

                    // A compound's weight is the mean of its flags' condition values.
                    modifier.Value.conditionsModifier = conditionsModifier.Average() ;
                    modifiersToApply.Add(modifier.Value) ;
                }
            }
            
            // Checks single modifier if incident popularity isn't changed
            // with compoundConditions modifiers
            var singleModifiersToApply = from modifier in singleModifiers where modifier.Value.ignore == false select modifier ;
            
            foreach (var modifier in singleModifiersToApply)
            {
                // Each single modifier uses its own condition value as its weight.
                if (conditions.ContainsKey(modifier.Key) == true)
                {
                    modifier.Value.conditionsModifier = conditions[modifier.Key] ;
                    modifiersToApply.Add(modifier.Value) ;
                }
            }
            
            // Recalculation phase
            if (modifiersToApply.Count > 0)
            {
                // Any matching zero-valued tag overrides all other modifiers.
                if (modifiersToApply.Any(m => m.setZero))
                {
                    // In case one modifier has values 0, ignore other changes and set popularity to 0
                    // and we are done
                    result.SetRecalculatedPopularity(0f) ;
                }
                else
                {
                    // Add average of a calculated modifier
                    result.SetRecalculatedPopularity(result.RecalculatedPopularity
                                                     + (modifiersToApply.Sum(x => x.addValue * x.conditionsModifier)
                                                        / modifiersToApply.Count)) ;
                    // Popularity cannot be below then 0
                    result.SetRecalculatedPopularity(Mathf.Max(0f, result.RecalculatedPopularity)) ;
                }
            }
        }
    }
    
    /// <summary>
    /// addValue is the signed change, conditionsModifier is the weight set during recalculation,
    /// setZero marks a "0" tag, and ignore suppresses a single modifier that a matching compound
    /// covers.
    /// </summary>
    public class TagModifier
    {
        public float addValue ;
        public float conditionsModifier = 1f ;
        public bool setZero ;
        public bool ignore ;
    }
}
