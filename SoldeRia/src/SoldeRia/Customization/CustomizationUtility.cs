/*
 * Loads an optional plug-in: when CustomizationDll.dll exists in the application directory, it
 * loads that assembly, creates the first type whose simple name is Customization, in any
 * namespace, and returns it as ICustomization.
 */
using System;
using System.IO;
using System.Reflection;


namespace SoldeRia.Customization
{
    public class CustomizationUtility
    {
        private const string libName = "CustomizationDll";
        public static ICustomization LoadCustomizationDll()
        {
            string fileName = string.Format("{0}\\{1}.dll", Utility.GetAppDir(), CustomizationUtility.libName);
            ICustomization cs=null;
            if (File.Exists(fileName))
            {
                try
                {
                    // Loaded by assembly name, not by the path checked above. Any exception from
                    // loading, constructing or casting yields null, as do a missing file and no
                    // matching type.
                    System.Reflection.Assembly assembly = Assembly.Load(libName);
                    Type[] types = assembly.GetTypes();
                    foreach (Type type in types)
                    {
                        if (type.Name.Equals("Customization"))
                        {
                            cs = (SoldeRia.Customization.ICustomization)Activator.CreateInstance(type);
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                    cs=null;	//failure
                }
            }
            return cs;
        }
        
    }

}
