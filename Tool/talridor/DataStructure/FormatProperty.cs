/*
 * Builds the option lists for a node's Format property and turns the chosen option into something
 * a value can be checked against: a compiled Regex for text values, or a parse mask for date,
 * date-time and time elements. Regex options travel as display labels of the form "Label:
 * <<pattern>>"; GetRegex unwraps a label and GetFormattedRegex rebuilds one from a bare pattern.
 * Date-like options are sample renderings of one moment, and parallel option and mask arrays map
 * each sample to its mask; any text not in a list is used as a custom mask. The Validate and
 * Convert methods dispatch on the element's XmlDataType and parse with that mask or as a serial or
 * Julian day number; Convert then rewrites the value into fixed ISO-style text. FormatConverter
 * hands these lists to the property grid.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace talridor.DataStructure 
{
    /// <summary>
    /// Every label is looked up through lang at call time and is never cached, with the bracketed
    /// defaults below passed as the default text, so lists and comparisons use whatever the lookup
    /// gives for each resource id.
    /// </summary>
    public static class FormatUtils
    {
        #region private members

        /// <summary>
        /// Together with interspace, these two wrap a pattern into a label. NewExpressionString
        /// builds "Label: &lt;&lt;pattern&gt;&gt;" and GetRegex's match pattern takes it apart, so
        /// the two sides stay in step only while all three values are shared.
        /// </summary>
        static string rChevron = ">>";
        static string lChevron = "<<";

        static string interspace = ": ";

        /// <summary>
        /// Built-in placeholders. Each matching Is...Value method accepts either this exact text or
        /// its localized text, so a value in either form matches.
        /// </summary>
        public static string defaultUnformatted = "<Unformatted>";
        public static string defaultPleaseSelect = "<Please Select>";

        public static string defaultCustom = "<Custom>";

        /// <summary>
        /// Offered for Date elements only. With these formats the value is read as a number instead
        /// of through a mask.
        /// </summary>
        public static string defaultSerialDate = "<Serial date number>";
        public static string defaultJulianDate = "<Julian day number>";

        /// <summary>
        /// One provider, shared by every method here, created when the class is first used from the
        /// directory of the running assembly.
        /// </summary>
        static Allador.Utils.LanguageProvider lang =
            new Allador.Utils.LanguageProvider(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "iwwct");

        /// <summary>
        /// Raw patterns offered as Format options. GetFormattedRegex uses them as dictionary keys,
        /// so each must stay distinct.
        /// </summary>
        static string expMail = "^[A-Za-z0-9._%-]+@[A-Za-z0-9.-]+\\.[A-Za-z]{2,4}\\b$";
        static string expUrl = @"^((https?|ftp|gopher|telnet|file|notes|ms-help):((//)|(\\\\))+[\w\d:#@%/;$()~_?\+\-=\\\.&]*)$";
        /// <summary>
        /// Example: this accepts "02-1234567" and "031 1234567", an optional dash and then an
        /// optional space between the two digit groups.
        /// </summary>
        static string expPhone = "^[0-9]{2,3}-? ?[0-9]{6,7}$";
        static string expYear = @"^(19|20)\d{2}$";
        /// <summary>
        /// Because of the * quantifier, an empty string passes both this pattern and expDigits.
        /// </summary>
        static string expLetters = @"^[a-zA-Z]*$";
        static string expDigits = @"^\d*$";

        /// <summary>
        /// Sample renderings of one date, shown in the drop-down. Entry i pairs with dateMask[i],
        /// so both arrays must keep the same length and order. Example: choosing "13.4.10" makes
        /// DateToMask give "dd.M.yy".
        /// </summary>
        static string[] dateOptions = 
{ 
	@"13/04/2010", 
	@"04/13/2010", 
	@"13/04/10",
	@"04/13/10",
	@"13/4/10",
	@"4/13/10",
	@"13.4.10",
	@"2010-04-13"
};

        /// <summary>
        /// Masks for TryParseExact. Because a null provider is passed there, '/' and ':' stand for
        /// the current culture's date and time separators.
        /// </summary>
        static string[] dateMask =
        {
            @"dd/MM/yyyy",
            @"MM/dd/yyyy",
            @"dd/MM/yy",
            @"MM/dd/yy",
            @"dd/M/yy",
            @"M/dd/yy",
	@"dd.M.yy",
    @"yyyy-MM-dd"
        };

        /// <summary>
        /// Pairs with dateTimeMask by index, as the date arrays do. The last sample is the only one
        /// with an offset, and its mask's "zzz" is what ConvertDateTimeValue checks for.
        /// </summary>
        static string[] dateTimeOptions =
        { 
	@"13/04/2010 13:49:23", 
	@"04/13/2010 13:49:23", 
	@"13/04/10 13:49:23",
	@"04/13/10 13:49:23",
	@"13/4/10 13:49:23",
	@"4/13/10 13:49:23",
	@"13.4.10 13:49:23",
	@"2010-04-13 13:49:23",
    @"2010-04-13T13:49:23+01:00"
        };

        static string[] dateTimeMask =
        {
            @"dd/MM/yyyy HH:mm:ss",
            @"MM/dd/yyyy HH:mm:ss",
            @"dd/MM/yy HH:mm:ss",
            @"MM/dd/yy HH:mm:ss",
            @"dd/M/yy HH:mm:ss",
            @"M/dd/yy HH:mm:ss",
	@"dd.M.yy HH:mm:ss",
    @"yyyy-MM-dd HH:mm:ss",
    @"yyyy-MM-ddTHH:mm:sszzz",
        };

        /// <summary>
        /// Pairs with timeMask by index. Example: "13:49" maps to "HH:mm".
        /// </summary>
        static string[] timeOptions =
        { 
	@"13:49", 
	@"13:49:23"
        };

        static string[] timeMask =
        {
            @"HH:mm",
            @"HH:mm:ss",
        };
        #endregion

        /// <summary>
        /// Gives the unformatted label first, then six "Label: &lt;&lt;pattern&gt;&gt;" entries. A
        /// new list is built on each call.
        /// </summary>
        public static List<string> AllOptions()
        {
            return new List<string>
            {
                lang.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_FORMAT_UNFORMATTED, defaultUnformatted),
                NewExpressionString(58, "<Email Address>", expMail),
                NewExpressionString(59, "<Url>", expUrl),
                NewExpressionString(60, "<Phone Number>", expPhone),
                NewExpressionString(61, "<Year 1900-2099>", expYear),
                NewExpressionString(62, "<Only letters>", expLetters),
                NewExpressionString(63, "<Only digits>", expDigits),
            };
        }

        public static Regex GetRegex(string expression)
        {
            // The unformatted option, in localized or default text, means no pattern, so null is
            // returned before any matching.
            string formatValue = UnformattedValue();
            if (expression == formatValue || expression == defaultUnformatted)
            {
                return null;
            }

            // Builds ^.+: <<(?<exp>.+)>>$. Example: "Only digits: <<^\d*$>>" captures "^\d*$".
            // Text without the wrapper, such as a pattern typed by hand, fails this match and is
            // compiled whole.
            string validExpString = "^.+" + interspace + lChevron + @"(?<exp>.+)" + rChevron + "$";
            Match validExpMatch = Regex.Match(expression, validExpString);

            try
            {
                if (validExpMatch.Success)
                {
                    // Compiling is what rejects a malformed pattern: the Regex constructor throws
                    // ArgumentException, which the catch below handles.
                    return new Regex(validExpMatch.Groups["exp"].Value);
                }
                return new Regex(expression);
            }
            catch (Exception)
            {
                // Reports the bad pattern to the user and returns null, the same result as for the
                // unformatted option.
                string message = lang.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_ERROR_WRONGREGEX, "<The regular expression for the Format property is not valid>");
                string caption = lang.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_ERROR, "<Error>");
                MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
        }

        /// <summary>
        /// GetRegex catches its own errors, shows a message box and gives null, which only
        /// Unformatted also gives.
        /// </summary>
        public static bool IsValid(string expression)
        {
            try
            {
                return FormatUtils.GetRegex(expression) != null || FormatUtils.IsUnformattedValue(expression);
            }
            catch (Exception)
            {
                // A null expression makes Regex.Match in GetRegex throw ArgumentNullException
                // before GetRegex's own try; this catch turns that into false.
                return false;
            }
        }

        public static bool IsUnformattedValue(string format)
        {
            return format == defaultUnformatted || format == lang.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_FORMAT_UNFORMATTED, defaultUnformatted);
        }

        public static string UnformattedValue()
        {
            return lang.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_FORMAT_UNFORMATTED, defaultUnformatted);
        }

        /// <summary>
        /// Looks up the label by resourceId and appends the wrapped pattern. Example: if the lookup
        /// for 63 gives "&lt;Only digits&gt;", the result is "&lt;Only digits&gt;:
        /// &lt;&lt;^\d*$&gt;&gt;".
        /// </summary>
        private static string NewExpressionString(uint resourceId, string defaultName, string expression)
        {
            return lang.GetStringDefault(LanguageConstants.IDS_WSCT, resourceId, defaultName) + interspace + lChevron + expression + rChevron;
        }

        public static List<string> AllOptionsElementDate()
        {
            // Date list order is the please-select entry, the eight samples, then serial, Julian
            // and custom.
            List<string> result = new List<string>
            {
                lang.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_DATEFORMAT_PLEASESELECT, defaultPleaseSelect),
            };
            result.AddRange(dateOptions);
            result.Add(lang.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_DATEFORMAT_SERIAL, defaultSerialDate));
            result.Add(lang.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_DATEFORMAT_JULIAN, defaultJulianDate));
            result.Add(lang.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_DATEFORMAT_CUSTOM, defaultCustom));
            return result;
        }

        public static List<string> AllOptionsElementDateTime()
        {
            // Unlike the date list, the date-time and time lists offer no serial or Julian
            // entries.
            List<string> result = new List<string>
            {
                lang.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_DATEFORMAT_PLEASESELECT, defaultPleaseSelect),
            };
            result.AddRange(dateTimeOptions);
            result.Add(lang.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_DATEFORMAT_CUSTOM, defaultCustom));
            return result;
        }

        public static List<string> AllOptionsElementTime()
        {
            List<string> result = new List<string>
            {
                lang.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_DATEFORMAT_PLEASESELECT, defaultPleaseSelect),
            };
            result.AddRange(timeOptions);
            result.Add(lang.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_DATEFORMAT_CUSTOM, defaultCustom));
            return result;
        }

        /// <summary>
        /// Gives the same list as for date-time elements.
        /// </summary>
        public static List<string> AllOptionsColumnDateTime()
        {
            return FormatUtils.AllOptionsElementDateTime();
        }

        public static string PleaseSelectValue()
        {
            return lang.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_DATEFORMAT_PLEASESELECT, defaultPleaseSelect);
        }

        public static string CustomValue()
        {
            return lang.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_DATEFORMAT_CUSTOM, defaultCustom);
        }

        public static bool IsCustomValue(string format)
        {
            return format == defaultCustom || format == lang.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_DATEFORMAT_CUSTOM, defaultCustom);
        }

        public static bool IsPleaseSelectValue(string format)
        {
            return format == defaultPleaseSelect || format == lang.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_DATEFORMAT_PLEASESELECT, defaultPleaseSelect);
        }

        public static bool IsSerialValue(string format)
        {
            return format == defaultSerialDate || format == lang.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_DATEFORMAT_SERIAL, defaultSerialDate);
        }

        public static bool IsJulianValue(string format)
        {
            return format == defaultJulianDate || format == lang.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_DATEFORMAT_JULIAN, defaultJulianDate);
        }

        public static bool IsTimeType(XmlDataType _type)
        {
            return _type == XmlDataType.Date || _type == XmlDataType.DateTime || _type == XmlDataType.Time;
        }

        public static bool IsTimeType(BaseElement elementInTree)
        {
            // Only Element carries a Type, so any other BaseElement counts as not time-typed.
            return elementInTree is Element && IsTimeType((elementInTree as Element).Type);
        }

        public static bool ValidateDate(BaseElement elementInTree, string valueInFile)
        {
            // Non-Element nodes and types other than Date, DateTime and Time get false, not an
            // exception.
            if (elementInTree is Element)
            {
                XmlDataType type = ((Element)elementInTree).Type;

                if (type == XmlDataType.Date)
                {
                    return ValidateDateType(elementInTree.Format, valueInFile);
                }
                else if (type == XmlDataType.DateTime)
                {
                    return ValidateDateTimeType(elementInTree.Format, valueInFile);
                }
                else if (type == XmlDataType.Time)
                {
                    return ValidateTimeType(elementInTree.Format, valueInFile);
                }

            }
            return false;
        }

        static bool ValidateTimeType(string format, string valueInFile)
        {
            // Sample labels become masks, and any other text is used as a mask as given. Example:
            // "13:49" gives "HH:mm", which accepts "08:05" but rejects "08:05:00".
            format = TimeToMask(format);
            DateTime dateTimeValue;
            if (DateTime.TryParseExact(valueInFile,
                                        format,
                                        null,
                                        System.Globalization.DateTimeStyles.None,
                                        out dateTimeValue))
            {
                return true;
            }
            return false;
        }


        static bool ValidateDateTimeType(string format, string valueInFile)
        {
            format = DateTimeToMask(format);
            DateTime dateTimeValue;
            // An empty format comes through DateTimeToMask unchanged and means no format was
            // chosen: any text DateTime.TryParse accepts in the current culture passes.
            if (format == "")
            {
                if (DateTime.TryParse(valueInFile, out dateTimeValue))
                {
                    return true;
                }
                return false;
            }

            if (DateTime.TryParseExact(valueInFile,
                                        format,
                                        null,
                                        System.Globalization.DateTimeStyles.None,
                                        out dateTimeValue))
            {
                return true;
            }
            return false;
        }

        static bool ValidateDateType(string format, string valueInFile)
        {
            // A serial number passes when the text parses as a double in the current culture and
            // FromOADate accepts it. FromOADate throws ArgumentException outside its range, and
            // that is caught to return false.
            if (format == defaultSerialDate || format == lang.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_DATEFORMAT_SERIAL, defaultSerialDate))
            {
                double serialDateValue;
                if (Double.TryParse(valueInFile, out serialDateValue))
                {
                    try
                    {
                        // The result is discarded; the call is there only for its range check.
                        DateTime converted = DateTime.FromOADate(serialDateValue);
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            }

            // Only the day numbers of 0001-01-01 (1721426) to 9999-12-31 (5373484) pass: the dates
            // that ConvertJulianToDateTime can give.
            if (format == defaultJulianDate || format == lang.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_DATEFORMAT_JULIAN, defaultJulianDate))
            {
                double julianDateValue;
                if (Double.TryParse(valueInFile, out julianDateValue))
                {
                    // Adds 0.5 and floors, as ConvertJulianToDateTime does, so 2451544.5 and
                    // 2451545.4 both give day 2451545.
                    double julianDay = Math.Floor(julianDateValue + 0.5);
                    return julianDay >= 1721426 && julianDay <= 5373484;
                }
                return false;
            }

            // Any other format is a sample label or a custom mask, and the value is parsed exactly
            // against it.
            format = DateToMask(format);
            DateTime dateValue;
            if (DateTime.TryParseExact(valueInFile,
                                        format,
                                        null,
                                        System.Globalization.DateTimeStyles.None,
                                        out dateValue))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Linear search of the samples. It returns the mask at the matching index, or the input
        /// unchanged, so null, empty and custom masks pass straight through.
        /// </summary>
        public static string DateToMask(string format)
        {
            for (int i = 0; i < dateOptions.Length; i++)
            {
                if (format == dateOptions[i])
                {
                    return dateMask[i];
                }
            }
            return format;
        }

        public static string TimeToMask(string format)
        {
            for (int i = 0; i < timeOptions.Length; i++)
            {
                if (format == timeOptions[i])
                {
                    return timeMask[i];
                }
            }
            return format;
        }

        public static string DateTimeToMask(string format)
        {
            for (int i = 0; i < dateTimeOptions.Length; i++)
            {
                if (format == dateTimeOptions[i])
                {
                    return dateTimeMask[i];
                }
            }
            return format;
        }

        /// <summary>
        /// Rewrites valueInFile in place: yyyy-MM-dd for dates, HH:mm:ss for times and an ISO-like
        /// form for date-times. A value the helper cannot parse, and any element of another type,
        /// is left unchanged.
        /// </summary>
        public static void ConvertElementDateValue(Element element, ref string valueInFile)
        {
            if (element.Type == XmlDataType.Date)
            {
                ConvertDateValue(element.Format, ref valueInFile);
            }
            else if (element.Type == XmlDataType.DateTime)
            {
                ConvertDateTimeValue(element.Format, ref valueInFile);
            }
            else if (element.Type == XmlDataType.Time)
            {
                ConvertTimeValue(element.Format, ref valueInFile);
            }
        }

        static bool ConvertTimeValue(string format, ref string valueInFile)
        {
            format = TimeToMask(format);
            DateTime dateTimeValue;
            if (DateTime.TryParseExact(	valueInFile,
                                        format,
                                        null,
                                        System.Globalization.DateTimeStyles.None,
                                        out dateTimeValue))
            {
                // Example: with mask "HH:mm", "08:05" becomes "08:05:00".
                valueInFile = dateTimeValue.ToString("HH:mm:ss");
                return true;
            }
            return false;
        }

        static bool ConvertDateTimeValue(string format, ref string valueInFile)
        {
            format = DateTimeToMask(format);
            DateTime dateTimeValue;
            // With no format chosen, the value is parsed loosely and written with zzz, which on
            // this DateTime gives the local time zone offset.
            if (format == "")
            {
                if (DateTime.TryParse(valueInFile, out dateTimeValue))
                {
                    valueInFile = dateTimeValue.ToString("yyyy-MM-ddTHH:mm:sszzz");
                    return true;
                }
                return false;
            }

            if (DateTime.TryParseExact(valueInFile,
                                        format,
                                        null,
                                        System.Globalization.DateTimeStyles.None,
                                        out dateTimeValue))
            {
                // Parsing a DateTime with zzz shifts the value to local time, so the text is
                // parsed again as a DateTimeOffset to keep the offset written in the input.
                // Example: "2010-04-13T13:49:23+01:00" is written back unchanged instead of being
                // shifted.
                if (format.Contains("z"))
                {
                    DateTimeOffset dateTimeOffsetValue;
                    if (DateTimeOffset.TryParseExact(valueInFile,
                                                format,
                                                null,
                                                System.Globalization.DateTimeStyles.None,
                                                out dateTimeOffsetValue))
                    {
                        valueInFile = dateTimeOffsetValue.ToString("yyyy-MM-ddTHH:mm:sszzz");
                    }
                    else
                    {
                        valueInFile = dateTimeValue.ToString("yyyy-MM-ddTHH:mm:sszzz");
                    }
                }
                else
                {
                    // Masks without an offset give text with no offset.
                    valueInFile = dateTimeValue.ToString("yyyy-MM-ddTHH:mm:ss");
                }
                
                return true;
            }
            return false;
        }

        static bool ConvertDateValue(string format, ref string valueInFile)
        {
            if (format == defaultSerialDate || format == lang.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_DATEFORMAT_SERIAL, defaultSerialDate))
            {
                double serialDateValue;
                if (Double.TryParse(valueInFile, out serialDateValue))
                {
                    // Example: "40281" becomes "2010-04-13". Unlike ValidateDateType, a number
                    // outside FromOADate's range throws ArgumentException here instead of giving
                    // false.
                    valueInFile = DateTime.FromOADate(serialDateValue).ToString("yyyy-MM-dd");
                    return true;
                }
                return false;
            }

            if (format == defaultJulianDate || format == lang.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_DATEFORMAT_JULIAN, defaultJulianDate))
            {
                double julianDateValue;
                if (Double.TryParse(valueInFile, out julianDateValue))
                {
                    // For a day number it cannot represent, ConvertJulianToDateTime shows its own
                    // error and returns 0001-01-01, so this branch still returns true, with
                    // "0001-01-01".
                    valueInFile = ConvertJulianToDateTime(Double.Parse(valueInFile)).ToString("yyyy-MM-dd");
                    return true;
                }
                return false;
            }

            format = DateToMask(format);
            DateTime dateTimeValue;
            if (DateTime.TryParseExact(valueInFile,
                                        format,
                                        null,
                                        System.Globalization.DateTimeStyles.None,
                                        out dateTimeValue))
            {
                valueInFile = dateTimeValue.ToString("yyyy-MM-dd");
                return true;
            }
            return false;
        }

        static DateTime ConvertToDateRecordsetValue(string format, string valueInFile)
        {
            // Produces a DateTime rather than text. Double.Parse, DateTime.Parse and ParseExact
            // throw FormatException on text that does not fit, unlike the Try methods used
            // elsewhere.
            if (format == defaultSerialDate || format == lang.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_DATEFORMAT_SERIAL, defaultSerialDate))
            {
                return DateTime.FromOADate(Double.Parse(valueInFile));
            }

            if (format == defaultJulianDate || format == lang.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_DATEFORMAT_JULIAN, defaultJulianDate))
            {
                return ConvertJulianToDateTime(Double.Parse(valueInFile));
            }

            // Non-numeric formats go through the date-time sample table, and an empty result means
            // loose parsing.
            format = DateTimeToMask(format);
            if (format == "")
            {
                return DateTime.Parse(valueInFile);
            }
            return DateTime.ParseExact(valueInFile,
                                        format,
                                        null,
                                        System.Globalization.DateTimeStyles.None);
        }

        static DateTime ConvertJulianToDateTime(double julianDate)
        {
            try
            {
                double j1, j2, j3, j4, j5;
                // j0 is the whole day number; j1 applies the Gregorian leap-century correction,
                // and j2 to j5 then split off years and months. Example: 2451545 gives j1 2453082,
                // j2 6715, j3 2452653, j4 14 and j5 428, so day 1, month 1, year 2000.
                double j0 = Math.Floor(julianDate + 0.5);

                j1 = j0 + 1 + Math.Floor((j0 - 1.867216250e+6) / 36524.25) - Math.Floor(Math.Floor((j0 - 1.867216250e+6) / 36524.25) / 4) + 1524;
                j2 = Math.Floor((j1 - 122.1) / 365.25);
                j3 = Math.Floor(365.25 * j2);
                j4 = Math.Floor((j1 - j3) / 30.6001);
                j5 = Math.Floor(30.6001 * j4);

                int day = Convert.ToInt32(j1 - j3 - j5);
                int month;
                // j4 counts months from March as 4 to 15, so 14 and 15 are January and February of
                // the following year; that is why the two year offsets below differ.
                if (j4 > 13)
                {
                    month = Convert.ToInt32(j4 - 13);
                }
                else
                {
                    month = Convert.ToInt32(j4 - 1);
                }

                int year;
                if (month == 1 || month == 2)
                {
                    year = Convert.ToInt32(j2 - 4715);
                }
                else
                {
                    year = Convert.ToInt32(j2 - 4716);
                }

                // The DateTime constructor throws for a year outside 1 to 9999 or an invalid day,
                // and the catch below handles it.
                return new DateTime(year, month, day);
            }
            catch (Exception)
            {
                string message = lang.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_DATEFORMAT_JULIANERROR, "<Julian date could not be converted: Year, Month, and Day parameters describe an un-representable Date.>");
                string caption = lang.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_ERROR, "<Error>");
                MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // After the message box, the minimum DateTime, 0001-01-01, is returned as the
                // result.
                return new DateTime();
            }

        }

        internal static string ConvertOptionToMask(XmlDataType xmlDataType, string option)
        {
            // Maps a sample label to its mask using the table for the data type. For other types,
            // and for labels not in the table, the option comes back unchanged.
            if (xmlDataType == XmlDataType.Date)
            {
                return DateToMask(option);
            }
            else if (xmlDataType == XmlDataType.DateTime)
            {
                return DateTimeToMask(option);
            }
            else if (xmlDataType == XmlDataType.Time)
            {
                return TimeToMask(option);
            }
            return option;
        }


        internal static string GetFormattedRegex(string regularExpression)
        {
            // Reverse of GetRegex: a bare pattern becomes its display label, an empty pattern
            // becomes the unformatted label, and any other pattern is returned as given. The map
            // is rebuilt on each call, so the labels follow the current lookups.
            Dictionary<string, string> expMap = new Dictionary<string, string>();
            expMap.Add(string.Empty, lang.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_FORMAT_UNFORMATTED, defaultUnformatted));
            expMap.Add(expMail, NewExpressionString(58, "<Email Address>", expMail));
            expMap.Add(expUrl, NewExpressionString(59, "<Url>", expUrl));
            expMap.Add(expPhone, NewExpressionString(60, "<Phone Number>", expPhone));
            expMap.Add(expYear, NewExpressionString(61, "<Year 1900-2099>", expYear));
            expMap.Add(expLetters, NewExpressionString(62, "<Only letters>", expLetters));
            expMap.Add(expDigits, NewExpressionString(63, "<Only digits>", expDigits));

            if (expMap.ContainsKey(regularExpression))
            {
                return expMap[regularExpression];
            }
            return regularExpression;
        }
    }
    /// <summary>
    /// Provides a drop down list for predefined Format property options
    /// </summary>
    public class FormatConverter : StringConverter
    {

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // Not exclusive, so the grid also accepts typed text, such as a custom regex or custom
            // date mask that is not in the list.
            return false;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Date, DateTime and Time elements get their sample lists; every other instance,
            // including non-Element nodes, gets the regex list.
            if (context.Instance is Element)
            {
                XmlDataType type = ((Element)context.Instance).Type;
                if (type == XmlDataType.Date)
                {
                    return new TypeConverter.StandardValuesCollection(FormatUtils.AllOptionsElementDate());
                }
                else if (type == XmlDataType.DateTime)
                {
                    return new TypeConverter.StandardValuesCollection(FormatUtils.AllOptionsElementDateTime());
                }
                else if (type == XmlDataType.Time)
                {
                    return new TypeConverter.StandardValuesCollection(FormatUtils.AllOptionsElementTime());
                }
            }

            return new TypeConverter.StandardValuesCollection(FormatUtils.AllOptions());
        }
    }
}
