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
        private Assembly ass;
        private ResourceManager fallback;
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
            ass = Assembly.Load("Localization");
            // A culture name shorter than two characters (the invariant culture) takes the default
            // set; the region part is read only for Chinese and Spanish, and only when there is one.
            string name = CultureInfo.CurrentUICulture.Name.Length >= 2 ? CultureInfo.CurrentUICulture.Name.Substring(0,2).ToUpper() : string.Empty;
            switch(name)
            {
                case "ZH":
                    string chineseRegion = CultureInfo.CurrentUICulture.Name.Length >= 5 ? CultureInfo.CurrentUICulture.Name.Substring(3, 2).ToUpper() : string.Empty;
                    switch (chineseRegion)
                    {
                        case "CN":
                            rm = new ResourceManager("Localization.output.cns", ass);
                            break;
                        case "TW":
                            rm = new ResourceManager("Localization.output.cnt", ass);
                            break;
                        default:
                            rm = new ResourceManager("Localization.output.cns", ass);
                            break;
                    }
                    break;
                case "ES":
                    string spanishRegion = CultureInfo.CurrentUICulture.Name.Length >= 5 ? CultureInfo.CurrentUICulture.Name.Substring(3, 2).ToUpper() : string.Empty;
                    switch (spanishRegion)
                    {
                        case "ES":
                            rm = new ResourceManager("Localization.output.esp", ass);
                            break;
                        case "MX":
                            rm = new ResourceManager("Localization.output.es_MX", ass);
                            break;
                        default:
                            rm = new ResourceManager("Localization.output.esp", ass);
                            break;
                    }
                    break;
                case "KO":
                    rm = new ResourceManager("Localization.output.kr", ass);
                    break;
                case "JA":
                    rm = new ResourceManager("Localization.output.jp", ass);
                    break;
                case "FR":
                    rm = new ResourceManager("Localization.output.fe", ass);
                    break;
                case "IT":
                    rm = new ResourceManager("Localization.output.ita", ass);
                    break;
                case "DE":
                    rm = new ResourceManager("Localization.output.ger", ass);
                    break;
                case "SV":
                    rm = new ResourceManager("Localization.output.swe", ass);
                    break;
                default:
                    rm = new ResourceManager("Localization.output", ass);
                    break;
            }
            // English uses the default set directly, so no fallback manager is needed.
            if (name != "EN")
            {
                fallback = new ResourceManager("Localization.output", ass);
            }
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
