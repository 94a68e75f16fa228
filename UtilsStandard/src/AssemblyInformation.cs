/*
 * Reads descriptive metadata from one assembly. The constructor sets that assembly to the process
 * entry assembly, and callers may replace it through the Assembly property. Every string property
 * first returns an empty string when no assembly is set, so a null entry assembly gives empty
 * values rather than exceptions. The attribute-based properties read the first matching attribute
 * declared on the assembly and return an empty string when there is none; only the title falls
 * back to the file name. The two version properties read the assembly name instead of attributes.
 */
using System.Linq;
using System.Reflection;
using System.IO;

namespace UtilsStandard
{
    public class AssemblyInformation
    {
        /// <summary>
        /// Assembly that all the properties read; setting it to null makes every one of them return
        /// an empty string.
        /// </summary>
        public Assembly Assembly { get; set; }

        

        public string AssemblyTitle
        {
            get
            {
                if (Assembly == null)
                    return string.Empty;

                var attributes = Assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                if (attributes.Length > 0)
                {
                    // Only the first title attribute is used, and an empty title falls through to
                    // the file-name fallback below.
                    var titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    // First try from the file, if that's not existing, link it to the assembly directly.
                    if (titleAttribute.Title != string.Empty)
                    {
                        return titleAttribute.Title;
                    }
                }
                // Takes the last path segment without its extension, e.g. a code base ending in
                // /Tool.exe gives "Tool".
                return Path.GetFileNameWithoutExtension(Assembly.CodeBase);
            }
        }

        public string AssemblyTrademark
        {
            get
            {
                if (Assembly == null)
                    return string.Empty;

                var attributes = Assembly.GetCustomAttributes(typeof(AssemblyTrademarkAttribute), false);
                if (attributes.Length == 0)
                {
                    return string.Empty;
                }
                return ((AssemblyTrademarkAttribute)attributes[0]).Trademark;
            }
        }

        public string AssemblyVersion
        {
            get
            {
                if (Assembly == null)
                    return string.Empty;
                
                return Assembly.GetName().Version.ToString();
            }
        }

        public string AssemblyVersionDravivik
        {
            get
            {
                if (Assembly == null)
                    return string.Empty;

                System.Version version = Assembly.GetName().Version;
                return string.Format("V{0}.{1:D2}", version.Major, version.Minor);
            }
        }




        public string AssemblyDescription
        {
            get
            {
                if (Assembly == null)
                    return string.Empty;

                var attributes = Assembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                if (attributes.Length == 0)
                {
                    return string.Empty;
                }
                return ((AssemblyDescriptionAttribute)attributes[0]).Description;
            }
        }

        public string AssemblyProduct
        {
            get
            {
                if (Assembly == null)
                    return string.Empty;

                var attributes = Assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length == 0)
                {
                    return string.Empty;
                }
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }

        public string AssemblyCopyright
        {
            get
            {
                if (Assembly == null)
                    return string.Empty;

                var attributes = Assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length == 0)
                {
                    return string.Empty;
                }
                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }

        public string AssemblyCompany
        {
            get
            {
                if (Assembly == null)
                    return string.Empty;

                var attributes = Assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                if (attributes.Length == 0)
                {
                    return string.Empty;
                }
                return ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
        }

        public AssemblyInformation()
        {
            // GetEntryAssembly can return null when the process was not started from a managed
            // executable, and then every property returns an empty string.
            this.Assembly = Assembly.GetEntryAssembly();
        }
    }
}
