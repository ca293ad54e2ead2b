/*
 * Checks every LanguageConstants member against Language.Text. Each member's text must be present
 * and must not be the missing-translation marker. Its highest numbered placeholder must match the
 * argument count recorded for it, and it must accept that many arguments without throwing. A short
 * list of members whose texts are used as XML node names must also be valid XML names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Xunit;

namespace Tool.Tests.Solvelio
{
    public class LanguageTextsTests
    {
        // The members whose callers pass arguments, with the number they pass; every other member is
        // called without any.
        private static readonly Dictionary<LanguageConstants, int> ArgumentCounts = new Dictionary<LanguageConstants, int>
        {
            { LanguageConstants.AdvancedHTTPMessageSettingsBatchURLMinimumLength, 1 }, { LanguageConstants.CERTIFICATE_EXPIRY_DATE, 2 },
            { LanguageConstants.CERTIFICATE_EXPIRY_WARNING, 1 }, { LanguageConstants.ConfigurationNameExists, 1 },
            { LanguageConstants.constant_name_s_cannot_include_any_special_chars, 1 }, { LanguageConstants.eCERTIFICATE_WARNING_INVALID2, 1 },
            { LanguageConstants.ERROR_NAME_EXISTS, 1 }, { LanguageConstants.ErrorMessageInvalidOperationName, 1 },
            { LanguageConstants.ErrorMessageInvalidOperationParameterName, 1 }, { LanguageConstants.ErrorReadingRemoteLocation, 2 },
            { LanguageConstants.ExportRequiredParameterHasNoValue, 1 }, { LanguageConstants.IDS_WST_NC_CANNOT_GET_WSDL, 1 },
            { LanguageConstants.MessageDeleteMultipleOperation, 1 }, { LanguageConstants.MessageDeleteSingleOperation, 1 },
            { LanguageConstants.MissingRequiredToken, 1 }, { LanguageConstants.MSG_OPERATION_PARAM_NAME, 1 },
            { LanguageConstants.MsgErrorWhereOpNameExistsWhereOpNameCanOnlyContainCharnOrLetters, 1 }, { LanguageConstants.MsgOpNameExists, 1 },
            { LanguageConstants.MultipleHideOpPartOfMultiOps, 2 }, { LanguageConstants.OpenFileDialogCaption, 1 },
            { LanguageConstants.OpenFileDialogSaveCaption, 1 }, { LanguageConstants.operation_s_name_cannot_include_any_special_chars, 1 },
            { LanguageConstants.PARSER_ANALYZING_WSDL, 1 }, { LanguageConstants.PARSER_GENERATING_XSD, 2 },
            { LanguageConstants.PARSER_READING_WDSL, 1 }, { LanguageConstants.ParserOutput, 2 }, { LanguageConstants.ParserReadWsdl, 1 },
            { LanguageConstants.ParsingWebservice, 1 }, { LanguageConstants.SingleHideOpPartOfMultiOp, 2 },
            { LanguageConstants.TestWebServiceConfigurationForm_PleaseEnterRequiredParameter, 1 }, { LanguageConstants.TEXT_SERVICE_PARSE, 1 },
            { LanguageConstants.TEXT_SERVICE_PARSE_PROGRESS, 2 }, { LanguageConstants.TEXT_SERVICE_URL_RETRIEVE, 1 },
            { LanguageConstants.THE_NAME_OF_OPERATION_NAME_IS_INVALID, 1 }, { LanguageConstants.THE_NAME_OF_PARAMETER_OR_CONSTANT_NAME_IS_INVALID, 1 },
            { LanguageConstants.TheOperationIsUsedInMultiOpListSteps, 2 }, { LanguageConstants.TheOperationIsUsedInTaskSteps, 2 },
            { LanguageConstants.TheWebServiceIsUsedInTaskSteps, 1 }, { LanguageConstants.TheWebServiceIsUsedSomeInTaskSteps, 1 },
        };

        [Fact]
        public void EveryMemberHasATextThatFormatsWithItsCallersArgumentsAndXmlNamesAreValid()
        {
            foreach (LanguageConstants member in Enum.GetValues(typeof(LanguageConstants)))
            {
                string text = Language.Text(member);
                // Fails on an empty text or on the marker string for a missing translation, and
                // uses the member name as the failure message.
                Assert.False(string.IsNullOrEmpty(text) || text == "<Translationg Missing>", member.ToString());
                int count;
                // TryGetValue leaves count at 0 for any member not in the table.
                ArgumentCounts.TryGetValue(member, out count);
                // Counts placeholders as the highest index plus one, so texts using {0} and {1},
                // or only {1}, both give 2. A text with none gives 0 through DefaultIfEmpty, and a
                // repeated index counts once. Items with alignment or a format string, such as
                // {0:N}, do not match the pattern.
                int placeholders = Regex.Matches(text, @"\{(\d+)\}").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value) + 1).DefaultIfEmpty(0).Max();
                Assert.True(placeholders == count, member + ": " + text);
                // Calling with exactly count arguments must not throw, so a text that passes the
                // count check still has to format.
                Language.Text(member, Enumerable.Range(0, count).Select(i => (object)"x").ToArray());
            }
            foreach (LanguageConstants member in new[] { LanguageConstants.FIRST_OPERATION_NODE_NAME, LanguageConstants.INPUTDATA_NODE_NAME,
                LanguageConstants.MULTIPLEMESSAGE_INPUTDATA, LanguageConstants.MULTIPLEMESSAGE_ERRORDATA, LanguageConstants.RootNodeNameForMessagesUpper })
            {
                // VerifyName throws XmlException if the text is not a valid XML name, for example
                // one containing a space or starting with a digit.
                XmlConvert.VerifyName(Language.Text(member));
            }
        }
    }
}
