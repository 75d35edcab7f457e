/*
 * Describes languages for the localization editor through one abstract culture shape. One
 * implementation wraps a .NET CultureInfo and another supplies fixed Urdu values by hand.
 * LECultureFactory.Get turns a code into one of these and gives null when the lookup fails. The
 * list methods wrap every CultureInfo of a given CultureTypes, and the neutral list also gets the
 * Urdu entry at its front.
 */
using System;
using System.Collections.Generic;
using System.Globalization;


namespace LocalizationEditor
{
    public abstract class LECulture
    {
        public abstract string Name {get;}
        public abstract string NativeName { get; }
        public abstract string DisplayName { get; }
        public abstract string TwoLetterISOLanguageName { get; }
        public abstract bool IsRightToLeft { get; }
    }

    class LEBuiltInCulture : LECulture
    {
        private CultureInfo info;

        public LEBuiltInCulture(string code)
        {
            info = CultureInfo.GetCultureInfo(code);
        }

        public LEBuiltInCulture(CultureInfo cul)
        {
            info = cul;
        }

        public override string Name { get { return info.Name; } }
        public override string NativeName { get { return info.NativeName; } }
        public override string DisplayName { get { return info.DisplayName; } }
        public override string TwoLetterISOLanguageName { get { return info.TwoLetterISOLanguageName; } }
        public override bool IsRightToLeft { get { return info.TextInfo.IsRightToLeft; } }
    }

    class LECultureUrdu : LECulture
    {
        /// <summary>
        /// Name reuses the two-letter code, so this culture's Name is "ur".
        /// </summary>
        public override string Name { get { return TwoLetterISOLanguageName; } }
        public override string NativeName { get { return "اردو"; } }
        public override string DisplayName { get { return "Urdu"; } }
        public override string TwoLetterISOLanguageName { get { return "ur"; } }
        public override bool IsRightToLeft { get { return true; } }
    }

    public static class LECultureFactory
    {
        public static LECulture Get(string code)
        {
            LECulture retVal = null;
            try
            {
                // Only the exact, case-sensitive code "ur" takes the hand-written entry. A null
                // code throws here, and the catch below turns that into a null result.
                if (code.Equals("ur"))
                {
                    retVal = new LECultureUrdu();
                }
                else
                {
                    retVal = new LEBuiltInCulture(code);
                }
            }
            catch
            {
                // Any exception, such as CultureInfo rejecting an unknown code, yields null, so
                // callers must check the result.
                retVal = null;
            }
            return retVal;
        }

        private static List<LECulture> GetAll(CultureTypes type)
        {
            List<LECulture> retVal = new List<LECulture>();
            CultureInfo[] cultures = CultureInfo.GetCultures(type);
            foreach (CultureInfo c in cultures)
            {
                retVal.Add(new LEBuiltInCulture(c));
            }
            return retVal;
        }

        public static List<LECulture> GetAllSpecific()
        {
            return GetAll(CultureTypes.SpecificCultures);
        }

        public static List<LECulture> GetAllNeutral()
        {
            List<LECulture> retVal = GetAll(CultureTypes.NeutralCultures);
            // Urdu is put first, ahead of the runtime's neutral cultures. If the runtime also
            // lists a neutral "ur", the list holds it twice.
            retVal.Insert(0, new LECultureUrdu());
            return retVal;
        }
    }
}
