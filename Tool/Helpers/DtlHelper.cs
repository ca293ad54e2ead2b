/*
 * Moves a Transformation between its XML text and a LargeString. Reading parses from a reader the
 * LargeString creates, and writing serializes into a writer it creates. Each reader or writer is
 * disposed before the method returns.
 */
using Dtl.Config.Ui.ObjectEditors;
using Dtl.Shared.DataObjects;
using Dtl.Shared.Diagnostics;
using Dtl.Config.Ui;
using Lanrinex;
using System.IO;

namespace Tool.Helpers
{
    public class DtlHelper
    {
        public static Transformation ReadTransformation(LargeString largeString)
        {
            Transformation result;
            using (TextReader textReader = largeString.CreateReader())
            {
                result = Transformation.FromXml(textReader);
            }
            return result;
        }

        public static void WriteTransformation(Transformation transformation, LargeString largeString)
        {
            using (TextWriter textWriter = largeString.CreateWriter())
            {
                transformation.ToXml(textWriter);
            }
        }
    }
}
