/*
 * A lookup from two-letter category codes to display names, used as group labels in the
 * script-element tree. The static constructor runs once, before the first use of Mapper, and
 * stores whatever Language.Text returns at that moment, so the names are not looked up again
 * later. Several codes share one name: cc, fp and oc all map to the Color text, and cm, fm and sm
 * all map to Miscellaneous.
 */
using System;
using System.Collections.Generic;

namespace Tool.Controls
{
	static class AbberevationToNameMapper
	{
		/// <summary>
		/// Keys are the codes; values are localized names. Dictionary.Add throws on a repeated key,
		/// so every code listed below must be distinct.
		/// </summary>
		private static Dictionary<string, string> _mapper;
		static AbberevationToNameMapper()
		{
			_mapper = new Dictionary<string, string>();
			_mapper.Add("co", Language.Text(LanguageConstants.VBScriptConstants));
			_mapper.Add("cc", Language.Text(LanguageConstants.Color));
			_mapper.Add("ct", Language.Text(LanguageConstants.String));
			_mapper.Add("cd", Language.Text(LanguageConstants.Date));
			_mapper.Add("cm", Language.Text(LanguageConstants.Miscellaneous));
			_mapper.Add("cb", Language.Text(LanguageConstants.Boolean));
			_mapper.Add("cs", Language.Text(LanguageConstants.System));
			_mapper.Add("cr", Language.Text(LanguageConstants.Rowset));
			_mapper.Add("cv", Language.Text(LanguageConstants.Variant));
			_mapper.Add("fa", Language.Text(LanguageConstants.VBScriptArray));
			_mapper.Add("fc", Language.Text(LanguageConstants.VBScriptConversion));
			_mapper.Add("fp", Language.Text(LanguageConstants.Color));
			_mapper.Add("fs", Language.Text(LanguageConstants.System));
			_mapper.Add("ft", Language.Text(LanguageConstants.String));
			_mapper.Add("fm", Language.Text(LanguageConstants.Miscellaneous));
			_mapper.Add("fo", Language.Text(LanguageConstants.JScriptObject));
			_mapper.Add("fn", Language.Text(LanguageConstants.HTMLControl));
			_mapper.Add("fi", Language.Text(LanguageConstants.WebService));
			_mapper.Add("kw", Language.Text(LanguageConstants.VBScriptKeywords));
			_mapper.Add("mt", Language.Text(LanguageConstants.VBScriptMethods));
			_mapper.Add("oa", Language.Text(LanguageConstants.VBScriptArray));
			_mapper.Add("oc", Language.Text(LanguageConstants.Color));
			_mapper.Add("on", Language.Text(LanguageConstants.OperatorsConcatenation));
			_mapper.Add("ol", Language.Text(LanguageConstants.OperatorsLogical));
			_mapper.Add("pp", Language.Text(LanguageConstants.VBScriptProperties));
			_mapper.Add("sl", Language.Text(LanguageConstants.Loops));
			_mapper.Add("sc", Language.Text(LanguageConstants.Conditionals));
			_mapper.Add("sd", Language.Text(LanguageConstants.Data));
			_mapper.Add("sm", Language.Text(LanguageConstants.Miscellaneous));
			_mapper.Add("jt", Language.Text(LanguageConstants.JScriptObject));
		}

		/// <summary>
		/// Returns the shared instance itself, so a caller that adds or removes entries changes the
		/// mapping for every later caller. Indexing with an unlisted code throws
		/// KeyNotFoundException.
		/// </summary>
		public static Dictionary<string, string> Mapper
		{
			get { return _mapper; }
		}
	}
}
