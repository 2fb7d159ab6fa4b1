/*
 * Chooses one translated resource set from the assembly named Localization by the two-letter
 * prefix of the current UI culture, and reads strings through a single shared instance. The choice
 * is made once, when the static field is first initialised, so a later change of UI culture has no
 * effect. Get looks a key up in the chosen set, then in the default set when one was created, and
 * returns an empty string rather than null.
 */
using System;
using System.Text;
using System.Resources;
using System.Reflection;
using System.Globalization;


namespace SoldeRia.SecurityShield
{
    /// <summary>
    /// Singleton text lookup: picks a translated resource set from the UI culture and falls back to
    /// the default set.
    /// </summary>
    public class Xlation
    {
        private ResourceManager rm;
        private CultureInfo cult;
        private Assembly localization;
        private ResourceManager fallback;
        /// <summary>
        /// Created by the static initialiser; if the constructor throws, for example because the
        /// Localization assembly cannot be loaded, reading Instance raises a
        /// TypeInitializationException.
        /// </summary>
        private static readonly Xlation instance = new Xlation();

        public static Xlation Instance
        {
            get
            {
                return instance;
            }
        }

        private Xlation()
        {
            localization = Assembly.Load("Localization");
            // A culture name shorter than two characters (the invariant culture) takes the default
            // set; the region part is read only for Chinese and Spanish, and only when there is one.
            string name = CultureInfo.CurrentUICulture.Name.Length >= 2 ? CultureInfo.CurrentUICulture.Name.Substring(0,2).ToUpper() : string.Empty;
            switch(name)
            {
                case "ZH":
                    // Characters 3 and 4 of the culture name hold the region: zh-TW gives TW and
                    // selects cnt, while a bare zh or any other region selects cns.
                    string chineseRegion = CultureInfo.CurrentUICulture.Name.Length >= 5 ? CultureInfo.CurrentUICulture.Name.Substring(3, 2).ToUpper() : string.Empty;
                    switch (chineseRegion)
                    {
                        case "CN":
                            rm = new ResourceManager("Localization.output.cns", localization);
                            break;
                        case "TW":
                            rm = new ResourceManager("Localization.output.cnt", localization);
                            break;
                        default:
                            rm = new ResourceManager("Localization.output.cns", localization);
                            break;
                    }
                    break;
                case "ES":
                    // es-MX selects es_MX; es-ES, a bare es and any other region such as es-AR all
                    // select esp.
                    string spanishRegion = CultureInfo.CurrentUICulture.Name.Length >= 5 ? CultureInfo.CurrentUICulture.Name.Substring(3, 2).ToUpper() : string.Empty;
                    switch (spanishRegion)
                    {
                        case "ES":
                            rm = new ResourceManager("Localization.output.esp", localization);
                            break;
                        case "MX":
                            rm = new ResourceManager("Localization.output.es_MX", localization);
                            break;
                        default:
                            rm = new ResourceManager("Localization.output.esp", localization);
                            break;
                    }
                    break;
                case "KO":
                    rm = new ResourceManager("Localization.output.kr", localization);
                    break;
                case "JA":
                    rm = new ResourceManager("Localization.output.jp", localization);
                    break;
                case "FR":
                    rm = new ResourceManager("Localization.output.fe", localization);
                    break;
                case "IT":
                    rm = new ResourceManager("Localization.output.ita", localization);
                    break;
                case "DE":
                    rm = new ResourceManager("Localization.output.ger", localization);
                    break;
                case "SV":
                    rm = new ResourceManager("Localization.output.swe", localization);
                    break;
                // English and every language not listed above land here on the default set; for
                // the unlisted languages, the fallback created below is that same set again.
                default:
                    rm = new ResourceManager("Localization.output", localization);
                    break;
            }
            // English uses the default set directly, so no fallback manager is needed.
            if (name != "EN")
            {
                fallback = new ResourceManager("Localization.output", localization);
            }
            // Lookups use the formatting culture, read once here, and not the UI culture that
            // chose the set.
            cult = System.Globalization.CultureInfo.CurrentCulture;
        }


        public string Get(string key)
        {
            try
            {
                string s = rm.GetString(key, cult);
                // A missing key falls back to the default set, then to an empty string.
                if ((s == null)&&(fallback!=null))
                {
                    s = fallback.GetString(key, cult);
                }
                return s ?? string.Empty;
            }
            catch (Exception)
            {
                // When the primary lookup throws, for example on a null key or a missing resource
                // set, the default set is tried. A null key throws there too and ends in the inner
                // catch, which returns an empty string.
                try
                {
                    if (fallback != null)
                    {
                        return fallback.GetString(key, cult) ?? string.Empty;
                    }
                    else
                    {
                        // If lookup throws and there is no fallback set, the key itself is shown.
                        return key ?? string.Empty;
                    }
                }
                catch (Exception)
                {
                    return key ?? string.Empty;
                }
            }
        }
    }
}
