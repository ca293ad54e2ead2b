/*
 * Passes a version string to AppInfoHelper.SetAppInfoValue under the NSORBISWSTCFG namespace and
 * the NSORBISVERSIONANNOTATION name for the given schema.
 */
using solvelio.Constants;
using System.Xml.Schema;

namespace solvelio
{
    public class WsctAppInfoHelper
    {
        public static void SetCoreVersionAnnotation(XmlSchema schema, string version)
        {
            var appInfoHelper = new AppInfoHelper(schema);
            appInfoHelper.SetAppInfoValue(CodeConstants.NSORBISWSTCFG, CodeConstants.NSORBISVERSIONANNOTATION, version);
        }
    }
}
