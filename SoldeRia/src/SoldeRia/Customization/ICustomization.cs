using System;
using System.Windows.Forms;

namespace SoldeRia.Customization
{
    /// <summary>
    /// Answer to a message shown through the MessageHandler, with the arguments it was queued with.
    /// </summary>
    public delegate void DialogResultDelegate(DialogResult result, object[] args);
    public delegate void ErrorHandler(object err, string type);
    public delegate void MessageHandler(string body, string caption, MessageBoxButtons buttons,
        DialogResultDelegate resultCallback, params object[] args);

    /// <summary>
    /// Implemented by the class Customization in CustomizationDll.dll: the names of the branded
    /// build, and the handlers through which it shows errors and messages.
    /// </summary>
    public interface ICustomization
    {
        string BrandName { get; }
        string CompanyName { get; }
        string ApplicationName { get; }
        ErrorHandler ErrorHandler { get; set; }
        MessageHandler MessageHandler { get; set; }
    }
}
