/*
 * Presents the stored settings of a web service call step as typed properties over an IEntryData
 * entry. Most getters read one named field and return a fixed default when it is missing, and the
 * setter writes the value back under the same name. Large text goes through Lanrinex field readers
 * and writers paired with a compression flag field. Schema sets are spread across numbered fields
 * by StoreSchemaCollectionManager. Nothing is cached: every get reads the entry again and every
 * set writes to it at once.
 */
using Allador.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Schema;
using TIAPI.StrongTypes;
using Tool;
using Tool.Enums;

namespace Tool.Classes
{
    /// <summary>
    /// WebService step configuration class.
    /// </summary>
    public class StepConfiguration
    {
        /// <summary>
        /// _entry is the store entry that every property reads and writes. _lang supplies the
        /// default step name, and _trace logs only from FormLayoutSettingsDictionary.
        /// </summary>
        private IEntryData _entry;
        private LanguageProvider _lang;
        private Trace _trace;

        /// <summary>
        /// Initializes a new instance of the <see cref="StepConfiguration" /> class.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <param name="lang">The language.</param>
        public StepConfiguration(IEntryData entry, LanguageProvider lang)
        {
            this._entry = entry;
            this._lang = lang;
            _trace = new Trace();
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get
            {
                // When the entry has no name, the text comes from the language provider, with
                // "Call Web Service" given as its default.
                try
                {
                    return this._entry.Name;
                }
                catch (FieldNotFoundException)
                {
                    return _lang.GetStringDefault(40, 33, "Call Web Service");
                }
            }
            set
            {
                this._entry.Name = value;
            }
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description
        {
            get
            {
                // Only FieldNotFoundException is caught here and in the similar getters. A stored
                // value of another type fails the cast and the exception propagates.
                try
                {
                    return (string)this._entry.GetField("Description");
                }
                catch (FieldNotFoundException)
                {
                    return String.Empty;
                }
            }
            set
            {
                this._entry.SetField("Description", value);
            }
        }

        /// <summary>
        /// Gets or sets the type of the input.
        /// </summary>
        /// <value>
        /// The type of the input.
        /// </value>
        public InputSourceType InputType
        {
            get
            {
                // Enums are stored as the values given and cast straight back when read. A missing
                // field reads as InputSourceType.None.
                try
                {
                    return (InputSourceType)this._entry.GetField("InputType");
                }
                catch (FieldNotFoundException)
                {

                    return InputSourceType.None;
                }
            }
            set
            {
                this._entry.SetField("InputType", value);
            }
        }

        /// <summary>
        /// Gets or sets the input data.
        /// </summary>
        /// <value>
        /// The input data.
        /// </value>
        public IMappableObject InputData
        {
            // Reads the InputData item of the entry's object map. Any exception, including the
            // item not being there, gives null.
            get
            {
                var objMap = this._entry.GetObjectMapField();
                try
                {
                    return objMap.Item("InputData");
                }
                catch (Exception)
                {
                    return null;
                }
            }
            set
            {
                // The whole map is cleared before adding, so after a set it holds only InputData,
                // or nothing when the value is null. It is then written back with
                // SetObjectMapField.
                var objMap = this._entry.GetObjectMapField();
                objMap.Clear();
                if (value != null)
                {
                    objMap.Add("InputData", value);
                }
                this._entry.SetObjectMapField(objMap);
            }
        }

        /// <summary>
        /// Gets or sets the web service ID.
        /// </summary>
        /// <value>
        /// The web service ID.
        /// </value>
        public Guid WebServiceID
        {
            get
            {
                // A step with no web service or operation chosen reads Guid.Empty for either ID.
                try
                {
                    return (Guid)this._entry.GetField("WebServiceID");
                }
                catch (FieldNotFoundException)
                {
                    return Guid.Empty;
                }
            }
            set
            {
                this._entry.SetField("WebServiceID", value);
            }
        }

        /// <summary>
        /// Gets or sets the operation ID.
        /// </summary>
        /// <value>
        /// The operation ID.
        /// </value>
        public Guid OperationID
        {
            get
            {
                try
                {
                    // The operation ID lives in a field named "Operation", not "OperationID".
                    // Renaming it here would stop existing entries from reading their operation.
                    return (Guid)this._entry.GetField("Operation");
                }
                catch (FieldNotFoundException)
                {
                    return Guid.Empty;
                }
            }
            set
            {
                this._entry.SetField("Operation", value);
            }
        }

        /// <summary>
        /// Gets or sets the source type.
        /// </summary>
        /// <value>
        /// The type of the source.
        /// </value>
        public DocumentSourceType SourceType
        {
            get
            {
                try
                {
                    return (DocumentSourceType)this._entry.GetField("SourceType");
                }
                catch (FieldNotFoundException)
                {
                    return DocumentSourceType.None;
                }
            }
            set
            {
                this._entry.SetField("SourceType", value);
            }
        }

        /// <summary>
        /// Gets or sets the file document path.
        /// </summary>
        /// <value>
        /// The file document path.
        /// </value>
        public string FileDocumentPath
        {
            get
            {
                // The file path and its content type both read as empty strings when not set.
                try
                {
                    return (string)this._entry.GetField("FileDocumentPath");
                }
                catch (FieldNotFoundException)
                {
                    return string.Empty;
                }
            }
            set
            {
                this._entry.SetField("FileDocumentPath", value);
            }
        }

        /// <summary>
        /// Gets or sets the type of the file document content.
        /// </summary>
        /// <value>
        /// The type of the file document content.
        /// </value>
        public string FileDocumentContentType
        {
            get
            {
                try
                {
                    return (string)this._entry.GetField("FileDocumentContentType");
                }
                catch (FieldNotFoundException)
                {
                    return String.Empty;
                }
            }
            set
            {
                this._entry.SetField("FileDocumentContentType", value);
            }
        }

        /// <summary>
        /// Gets or sets the schema unresolved.
        /// </summary>
        /// <value>
        /// The schema unresolved.
        /// </value>
        public Lanrinex.LargeString InputSchemaUnresolved
        {
            get
            {
                // The reader pairs the text field with the flag field IsIsSchemaUnresCompressed,
                // and the setter must use the same two names. The reader is disposed before the
                // value is returned.
                using (Lanrinex.FieldReader fr = new Lanrinex.FieldReader(this._entry, "InputSchemaUnresolved", "IsIsSchemaUnresCompressed"))
                {
                    return Lanrinex.LargeString.Create(fr);
                }
            }
            set
            {
                // A null value still opens the writer and reaches SetFieldWriter, which writes
                // null to the field.
                using (Lanrinex.FieldWriter fw = new Lanrinex.FieldWriter(this._entry, "InputSchemaUnresolved", "IsIsSchemaUnresCompressed", true))
                {
                    SetFieldWriter(value, fw);
                }
            }
        }

        /// <summary>
        /// Gets or sets the step fail option.
        /// </summary>
        /// <value>
        /// The step fail option.
        /// </value>
        public StepFailOptions StepFailOption
        {
            get
            {
                // Defaults to FailOnError, one of the two options IsStepFailOptionValid accepts.
                try
                {
                    return (StepFailOptions)this._entry.GetField("StepFailOption");
                }
                catch (FieldNotFoundException)
                {
                    return StepFailOptions.FailOnError;
                }
            }
            set
            {
                this._entry.SetField("StepFailOption", value);
            }
        }

        /// <summary>
        /// Reads FailOnUserActionOf when the field is missing, one of the two options
        /// IsTaskFailOptionValid accepts.
        /// </summary>
        public TaskFailOptions TaskFailOption
        {
            get
            {
                try
                {
                    return (TaskFailOptions)this._entry.GetField("TaskFailOption");
                }
                catch (FieldNotFoundException)
                {
                    return TaskFailOptions.FailOnUserActionOf;
                }
            }
            set
            {
                this._entry.SetField("TaskFailOption", value);
            }

        }

        /// <summary>
        /// Gets or sets the dtl config.
        /// </summary>
        /// <value>
        /// The dtl config.
        /// </value>
        public Lanrinex.LargeString DtlConfig
        {
            get
            {
                // DtlConfig, ErrorSchema and OutputSchema follow the same read and write pattern
                // as InputSchemaUnresolved, each with its own Is…Compressed flag field.
                using (Lanrinex.FieldReader fr = new Lanrinex.FieldReader(this._entry, "DtlConfig", "IsDtlConfigCompressed"))
                {
                    return Lanrinex.LargeString.Create(fr);
                }
            }
            set
            {
                using (Lanrinex.FieldWriter fw = new Lanrinex.FieldWriter(this._entry, "DtlConfig", "IsDtlConfigCompressed", true))
                {
                    SetFieldWriter(value, fw);
                }
            }
        }

        /// <summary>
        /// Gets or sets the error schema.
        /// </summary>
        /// <value>
        /// The error schema.
        /// </value>
        public Lanrinex.LargeString ErrorSchema
        {
            get
            {
                using (Lanrinex.FieldReader fr = new Lanrinex.FieldReader(this._entry, "ErrorSchema", "IsErrorSchemaCompressed"))
                {
                    return Lanrinex.LargeString.Create(fr);
                }
            }
            set
            {
                using (Lanrinex.FieldWriter fw = new Lanrinex.FieldWriter(this._entry, "ErrorSchema", "IsErrorSchemaCompressed", true))
                {
                    SetFieldWriter(value, fw);
                }
            }
        }

        /// <summary>
        /// Reads the schemas saved in ErrorSchema_1, ErrorSchema_2 and so on, up to the count held
        /// in ErrorSchemaCount. When that yields an empty set, the single ErrorSchema text field is
        /// parsed as one schema instead. Callers can therefore get an empty set, a filled set, or
        /// null.
        /// </summary>
        public XmlSchemaSet ErrorSchemaSet
        {
            get
            {
                StoreSchemaCollectionManager schMgr = new StoreSchemaCollectionManager(null, this._entry, "ErrorSchema");
                var result = schMgr.Read();

                if (result == null || result.Count == 0)
                {
                    try
                    {
                        Lanrinex.LargeString errorSchema = this.ErrorSchema;

                        // An empty ErrorSchema leaves the set from Read empty, and it is returned
                        // as is.
                        if (!errorSchema.Empty)
                        {
                            using (StringReader stringReader = new StringReader(errorSchema.Value))
                            {
                                XmlSchema schema = XmlSchema.Read(stringReader, null);
                                // result is never null at this point, because Read always returns
                                // a new set, even when nothing was stored.
                                result.Add(schema);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure reading or parsing the single-field schema gives null, not a
                        // partial set.
                        return null;
                    }
                }

                return result;
            }
            set
            {
                // Save writes each schema to its numbered field and then stores the count. A null
                // set makes Save throw ArgumentNullException.
                StoreSchemaCollectionManager schMgr = new StoreSchemaCollectionManager(value, this._entry, "ErrorSchema");
                schMgr.Save();
            }
        }

        /// <summary>
        /// Gets or sets the output schema.
        /// </summary>
        /// <value>
        /// The output schema.
        /// </value>
        public Lanrinex.LargeString OutputSchema
        {
            get
            {
                using (Lanrinex.FieldReader fr = new Lanrinex.FieldReader(this._entry, "OutputSchema", "IsOutputSchemaCompressed"))
                {
                    return Lanrinex.LargeString.Create(fr);
                }
            }
            set
            {
                using (Lanrinex.FieldWriter fw = new Lanrinex.FieldWriter(this._entry, "OutputSchema", "IsOutputSchemaCompressed", true))
                {
                    SetFieldWriter(value, fw);
                }
            }
        }

        /// <summary>
        /// Works like ErrorSchemaSet over OutputSchema_1… and OutputSchemaCount. The only
        /// difference is that the single-field fallback is parsed from the LargeString's stream
        /// rather than its Value string.
        /// </summary>
        public XmlSchemaSet OutputSchemaSet
        {
            get
            {
                StoreSchemaCollectionManager schMgr = new StoreSchemaCollectionManager(null, this._entry, "OutputSchema");
                var result = schMgr.Read();

                if (result == null || result.Count == 0)
                {
                    try
                    {
                        Lanrinex.LargeString outputSchema = this.OutputSchema;

                        if (!outputSchema.Empty)
                        {
                            using (StreamReader stringReader = new StreamReader(outputSchema.NonClosableRewindedStream))
                            {
                                XmlSchema schema = XmlSchema.Read(stringReader, null);
                                result.Add(schema);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }

                return result;
            }
            set
            {
                StoreSchemaCollectionManager schMgr = new StoreSchemaCollectionManager(value, this._entry, "OutputSchema");
                schMgr.Save();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [call frequency per highest object level].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [call frequency per highest object level]; otherwise, <c>false</c>.
        /// </value>
        public bool CallFreqPerHighestObjLevel
        {
            get
            {
                // An entry without this field reads as true.
                try
                {
                    return (bool)this._entry.GetField("CallFreqPerHighestObjLevel");
                }
                catch (FieldNotFoundException)
                {
                    return true;
                }
            }
            set
            {
                this._entry.SetField("CallFreqPerHighestObjLevel", value);
            }
        }

        /// <summary>
        /// Gets or sets the form layout dictionary.
        /// </summary>
        /// <value>
        /// The form layout dictionary.
        /// </value>
        public Dictionary<string, ToolConfigLayoutSettings> FormLayoutSettingsDictionary
        {
            get
            {
                // A missing field gives a new empty dictionary without logging. Any other failure,
                // such as a stored value of another type, is logged at Error level and also gives
                // an empty dictionary. The dictionary returned is not written back, so changes to
                // it persist only by assigning the property.
                try
                {
                    return (Dictionary<string, ToolConfigLayoutSettings>)this._entry.GetField("ToolConfigLayoutSettings");
                }
                catch (FieldNotFoundException)
                {
                    return new Dictionary<string, ToolConfigLayoutSettings>();
                }
                catch (Exception ex)
                {
                    _trace.WriteLog(LogLevel.Error, ex.Message);
                    return new Dictionary<string, ToolConfigLayoutSettings>();
                }
            }
            set
            {
                this._entry.SetField("ToolConfigLayoutSettings", value);
            }
        }

        #region Private methods

        /// <summary>
        /// A non-null value writes itself into the writer. A null value is passed to the writer's
        /// Write, so setting a large-string property to null writes null rather than leaving the
        /// field untouched.
        /// </summary>
        private void SetFieldWriter(Lanrinex.LargeString largeString, Lanrinex.FieldWriter fw)
        {
            if (largeString != null)
            {
                largeString.WriteTo(fw);
            }
            else
            {
                fw.Write(largeString);
            }
        }


        #endregion
    }
}
