/*
 * Every get of LicenseText opens an embedded manifest resource in the executing assembly and
 * returns its whole text as one string, so repeated reads open the stream again.
 */
namespace Torritix.RALTARIO.ViewModels.Base
{
    using Torritix.Obviria.Logger;
    using Torritix.Clarity.MVVM;
    using Torritix.RALTARIO.ViewModels.Interface;
    using System.Reflection;
    using System.IO;

    /// <summary>
    /// ThirdPartyLicensesTab view model base
    /// </summary>
    public class ThirdPartyLicensesTabViewModelBase : ViewModel, IThirdPartyLicensesTabViewModel
    {
        /// <summary>
        /// Gets the third party licenses report
        /// </summary>
        public string LicenseText
        {
            get
            {
                Assembly uiAssembly = Assembly.GetExecutingAssembly();
                // The resource name is built from the namespace of the entry point's declaring
                // type; a namespace A.B gives A.B.Resources.TextFiles.ThirdPartyLicenses.txt.
                string relativePath = uiAssembly.EntryPoint.DeclaringType.Namespace + ".Resources.TextFiles.ThirdPartyLicenses.txt";
                using (Stream stream = uiAssembly.GetManifestResourceStream(relativePath))
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        return (reader.ReadToEnd());
                    }
                }
            }
        }
    }
}
