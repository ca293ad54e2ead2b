/*
 * Exception whose localized message lists each location tried for the WSDL, joined one per line
 * and passed as the text's argument.
 */
using System;
using System.Collections.Generic;

namespace Tool.Parsers.Exceptions
{
	public class CannotReadWsdlException : ApplicationException
	{
		public CannotReadWsdlException(List<string> triedLocations) 
			: base(formatMessage(triedLocations))
		{
		}

        private static string formatMessage(List<string> triedLocations)
        {
            return Language.Text(LanguageConstants.IDS_WST_NC_CANNOT_GET_WSDL, string.Join("\n", triedLocations.ToArray()));
		}
	}
}
