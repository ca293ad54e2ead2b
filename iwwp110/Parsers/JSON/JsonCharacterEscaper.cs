namespace Tool.Parsers.JSON
{
    using System.Collections.Generic;

    /// <summary>
    /// This class handles replacement of any illegal character using by ALLADOR business logic.
    /// </summary>
    internal class JsonCharacterEscaper
    {
        /// <summary>
        /// Since this character will be passed in URLs we need to escape it too.
        /// </summary>
        private const string PERCENT_SIGN = "%";

        /// <summary>
        /// Special character (regex) to replace.
        /// </summary>
        private string _specialCharacterReplace;

        /// <summary>
        /// Numbers are forbidden at the beginning of XML element name.
        /// </summary>
        private Dictionary<char, string> _numbers = new Dictionary<char, string>();

        /// <summary>
        /// List of additional characters (besides "-") to be replaced.
        /// </summary>
        private Dictionary<string, string> _additionalCharacters = new Dictionary<string, string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="JsonCharacterEscaper" /> class.
        /// </summary>
        /// <param name="specialCharacterReplace">Special character to replace.</param>
        public JsonCharacterEscaper(string specialCharacterReplace)
        {
            // The replacement setting is kept as given; a null or empty value is not checked here.
            _specialCharacterReplace = specialCharacterReplace;

            // XML is restricting some more special characters than usual.
            _additionalCharacters.Add("<", "x3C");
            _additionalCharacters.Add(">", "x3E");
            _additionalCharacters.Add("#", "x23");
            _additionalCharacters.Add("$", "x24");
            _additionalCharacters.Add("%", "x25");
            _additionalCharacters.Add("&", "x26");
            _additionalCharacters.Add("|", "x7C");
            _additionalCharacters.Add("^", "x5E");
            _additionalCharacters.Add("~", "x7E");
            _additionalCharacters.Add("`", "x60");
            _additionalCharacters.Add("-", "x2D");
            _additionalCharacters.Add("+", "x2B");
            _additionalCharacters.Add(",", "x2C");
            _additionalCharacters.Add("=", "x3D");
            _additionalCharacters.Add(";", "x3B");
            _additionalCharacters.Add("?", "x3F");
            _additionalCharacters.Add("@", "x40");
            _additionalCharacters.Add(" ", "x20");
            _additionalCharacters.Add("/", "x2F");
            _additionalCharacters.Add("\\", "x5C");
            _additionalCharacters.Add("[", "x5B");
            _additionalCharacters.Add("]", "x5D");
            _additionalCharacters.Add("{", "x7B");
            _additionalCharacters.Add("}", "x7D");
            _additionalCharacters.Add("(", "x28");
            _additionalCharacters.Add(")", "x29");

            // Numbers
            _numbers.Add('0', "x0");
            _numbers.Add('1', "x1");
            _numbers.Add('2', "x2");
            _numbers.Add('3', "x3");
            _numbers.Add('4', "x4");
            _numbers.Add('5', "x5");
            _numbers.Add('6', "x6");
            _numbers.Add('7', "x7");
            _numbers.Add('8', "x8");
            _numbers.Add('9', "x9");
        }

        /// <summary>
        /// Escapes the sequence by converting the special character defined in string settings
        /// to the form acceptable by the hidden engine (XML).
        /// </summary>
        /// <param name="input">JSON input.</param>
        /// <returns>The same input with all special characters hidden.</returns>
        public string Escape(string input)
        {
            // The digit escape runs before the table, so a leading digit becomes "x7" and is not
            // touched again. Input must hold at least one character, because EscapeFirstNumber
            // reads input[0]; an empty string throws IndexOutOfRangeException.
            input = EscapeFirstNumber(input);

            string result = input;
            // Replacements run in dictionary order. Each code is "x" plus hex digits, and neither
            // appears as a key, so text already escaped is never escaped a second time. For
            // example, "a<b c" becomes "ax3Cbx20c".
            foreach (var pair in _additionalCharacters)
            {
                result = result.Replace(pair.Key, pair.Value);
            }

            return result;
        }

        /// <summary>
        /// Unescapes the sequence replacing hidden special characters with original ones.
        /// </summary>
        /// <param name="input">JSON input.</param>
        /// <returns>The same input with hidden special characters replaced with special characters.</returns>
        public string Unescape(string input)
        {
            string result = input;
            // Table codes are turned back first and the leading digit last, the reverse of the
            // order in Escape.
            foreach (var pair in _additionalCharacters)
            {
                result = result.Replace(pair.Value, pair.Key);
            }

            return UnescapeFirstNumber(result);
        }

        /// <summary>
        /// Escapes first number in the input.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>Input with escaped first number.</returns>
        private string EscapeFirstNumber(string input)
        {
            // An empty input throws here.
            char firstChar = input[0];

            if (char.IsDigit(firstChar))
            {
                // Only the first character is affected, and it is replaced by its two-character
                // code: "3abc" becomes "x3abc". Digits later in the text stay as they are.
                input = input.Remove(0, 1).Insert(0, _numbers[firstChar]);
            }

            return input;
        }

        /// <summary>
        /// Unescapes first number in the input.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>Input with unescaped first number.</returns>
        private string UnescapeFirstNumber(string input)
        {
            foreach (var number in _numbers)
            {
                // Each code is "x" plus one digit, so Remove(0, 2) drops exactly that prefix:
                // "x3abc" becomes "3abc". After a match the text starts with a digit, which no
                // other code begins with, so at most one replacement happens.
                if (input.StartsWith(number.Value))
                {
                    input = input.Remove(0, 2).Insert(0, number.Key.ToString());
                }
            }

            return input;
        }
    }
}
