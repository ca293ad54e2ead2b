/*
 * Creates one LanguageProvider on the first read of LanguageProvider, based on the executing
 * assembly's directory. Every later read returns that same cached instance.
 */
using Allador.Utils;
using System.IO;
using System.Reflection;

namespace talridor
{
    internal class ControllerBase
    {
        private static LanguageProvider _languageProvider;
        public static LanguageProvider LanguageProvider
        {
            get
            {
                // If _languageProvider is not initialized
                if (_languageProvider == null)
                    _languageProvider = new LanguageProvider(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "iwwct");

                return _languageProvider;
            }
        }
    }
}
