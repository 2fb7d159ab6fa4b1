using SoldeRia.Customization;

namespace CustomizationDll
{
    /// <summary>
    /// The names of the Security Shield build, as the launcher shows them ("SoldeRia Security
    /// Shield"), and the handlers that ControllerClient assigns.
    /// </summary>
    public class Customization : ICustomization
    {
        public string BrandName
        {
            get { return "Security Shield"; }
        }

        public string CompanyName
        {
            get { return "SoldeRia"; }
        }

        public string ApplicationName
        {
            get { return "Security Shield"; }
        }

        public ErrorHandler ErrorHandler { get; set; }

        public MessageHandler MessageHandler { get; set; }
    }
}
