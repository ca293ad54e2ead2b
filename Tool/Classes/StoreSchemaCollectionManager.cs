using System;
using System.Collections.Generic;
using TIAPI.StrongTypes;
using System.Xml.Schema;
using Lanrinex;
using System.IO;
using System.Diagnostics;

namespace Tool.Classes
{
    /// <summary>
    /// Stores each schema of a set in its own numbered field, "&lt;base&gt;_1", "&lt;base&gt;_2"
    /// and so on, plus a "&lt;base&gt;Count" field. For example, base "OutputSchema" with two
    /// schemas gives OutputSchema_1, OutputSchema_2 and OutputSchemaCount = 2.
    /// </summary>
    internal class StoreSchemaCollectionManager
    {
        private IEntryData _entry;
        private string _baseFieldName;
        private XmlSchemaSet _schemaSet;

        /// <summary>
        /// Initializes a new instance of the <see cref="StoreSchemaCollectionManager" /> class.
        /// </summary>
        /// <param name="set">The set.</param>
        /// <param name="entry">The entry.</param>
        /// <param name="storeFieldName">Name of the store field.</param>
        public StoreSchemaCollectionManager(XmlSchemaSet set, IEntryData entry, string storeFieldName)
        {
            this._entry = entry;
            this._schemaSet = set;
            this._baseFieldName = storeFieldName;
        }

        /// <summary>
        /// Saves this instance.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">XmlSchemaSet</exception>
        public void Save()
        {
            if (this._schemaSet == null)
            {
                throw new ArgumentNullException("XmlSchemaSet");
            }

            // Field numbers start at 1, so after the loop the counter is one past the number of
            // schemas saved.
            int totalSchema = 1;

            foreach (XmlSchema schema in this._schemaSet.Schemas())
            {
                LargeString result = new LargeString();
                using (TextWriter writer = result.CreateWriter())
                {
                    schema.Write(writer);
                }
                // Every field uses the "IsOutputSchemaCompressed" flag, whatever the base name,
                // and Read uses the same flag name. The two must stay in step.
                using (FieldWriter fw = new FieldWriter(this._entry, this.GetCurrentFieldName(totalSchema), "IsOutputSchemaCompressed", true))
                {
                    this.SetFieldWriter(result, fw);
                }
                totalSchema++;
            }

            // Saving fewer schemas than before lowers the count but leaves the higher-numbered
            // fields stored; Read ignores them because it stops at the count.
            SaveSchemaCountInfo(totalSchema - 1);
        }

        /// <summary>
        /// Reads all of the schemas.
        /// </summary>
        /// <returns></returns>
        public XmlSchemaSet Read()
        {
            int schemaCount = this.GetSchemaCount();

            List<LargeString> tmpCol = new List<LargeString>();
            int counter = 0;
            // A numbered field that is missing is skipped, so the set can hold fewer schemas than
            // the count.
            while (counter < schemaCount)
            {
                try
                {
                    using (FieldReader fr = new FieldReader(this._entry, this.GetCurrentFieldName(counter + 1), "IsOutputSchemaCompressed"))
                    {
                        tmpCol.Add(LargeString.Create(fr));
                    }
                }
                catch (FieldNotFoundException) {}
                counter++;
            }

            var result = new XmlSchemaSet();
            // A parse failure stops the loop, and the schemas added before it are still returned.
            try
            {
                foreach (LargeString schemaContet in tmpCol)
                {
                    XmlSchema schema = XmlSchema.Read(schemaContet.NonClosableRewindedStream, null);
                    result.Add(schema);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }

            return result;
        }

        /// <summary>
        /// Gets the count of the schema.
        /// </summary>
        /// <returns></returns>
        private int GetSchemaCount()
        {
            // No count field means zero schemas, so Read returns an empty set.
            try
            {
                return (int)this._entry.GetField(this.GetCollectionSizeFieldName());
            }
            catch (FieldNotFoundException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets the name of the current field.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private string GetCurrentFieldName(int value)
        {
            return String.Format("{0}_{1}", this._baseFieldName, value);
        }

        /// <summary>
        /// Gets the name of the collection size field.
        /// </summary>
        /// <returns></returns>
        private string GetCollectionSizeFieldName()
        {
            return String.Format("{0}Count", this._baseFieldName);
        }

        /// <summary>
        /// Saves the schema count information.
        /// </summary>
        /// <param name="schemaCount">The schema count.</param>
        private void SaveSchemaCountInfo(int schemaCount)
        {
            this._entry.SetField(this.GetCollectionSizeFieldName(), schemaCount);
        }

        /// <summary>
        /// Sets the field writer.
        /// </summary>
        /// <param name="largeString">The large string.</param>
        /// <param name="fw">The fw.</param>
        private void SetFieldWriter(LargeString largeString, FieldWriter fw)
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
    }
}
