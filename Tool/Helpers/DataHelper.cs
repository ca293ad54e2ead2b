using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Schema;

namespace Tool.Helpers
{
	public static class DataHelper
	{
		/// <summary>
		/// Generate md5 hash for a string input by using predefined algorithm.
		/// </summary>
		/// <param name="input">A string on which md5 hash is to be calaculated</param>
		/// <returns>A string representing md5 hash</returns>
		public static string Md5Hash (string input)
		{
			var hashProvider = MD5.Create ();
			// Encoding.Default is the machine's ANSI code page, so the same string can hash
			// differently on machines with different regional settings.
			var data = hashProvider.ComputeHash (Encoding.Default.GetBytes (input));
			return hashToString (data);
		}

		/// <summary>
		/// Generate md5 hash for a stream input by using predefined algorithm.
		/// </summary>
		/// <param name="input">A stream on which md5 hash is to be calaculated</param>
		/// <returns>A string representing md5 hash</returns>
		public static string Md5Hash (Stream input)
		{
			var hashProvider = MD5.Create ();
			// Hashes from the stream's current position to its end; the caller must position the
			// stream first.
			var data = hashProvider.ComputeHash (input);
			return hashToString (data);
		}

		/// <summary>
		/// Utility method which convert array of bytes in distributive md5 hash string
		/// </summary>
		/// <param name="data">Array of bytes</param>
		/// <returns>String representation of hash</returns>
		private static string hashToString (byte[] data)
		{
			var hashBuilder = new StringBuilder ();
			foreach (var b in data) {
				// Two lowercase hex digits per byte, so a 16-byte MD5 gives a 32-character string.
				hashBuilder.Append (b.ToString ("x2"));
			}
			return hashBuilder.ToString ();
		}

		/// <summary>
		/// Verify hash for a given input stream and given hash string
		/// </summary>
		/// <param name="input">Data on which hash is supposed to be calculated</param>
		/// <param name="hash">Hash to be verifed against</param>
		/// <returns>Verification status</returns>
		public static bool VerifyMd5Hash (Stream input, string hash)
		{
			var md5 = Md5Hash (input);
			return verifyMd5Hash (hash, md5);
		}

		/// <summary>
		/// Utility method which compare two hashes
		/// </summary>
		/// <param name="hash">Hash supplied to be compared against</param>
		/// <param name="md5">String representation of calculated hash</param>
		/// <returns>Comparation result</returns>
		private static bool verifyMd5Hash(string hash, string md5)
		{
			// Create a StringComparer an compare the hashes.
			var comparer = System.StringComparer.OrdinalIgnoreCase;

			// Case is ignored, so a hash written in upper-case hex still matches the lowercase
			// output of hashToString.
			return 0 == comparer.Compare (md5, hash);
		}

		/// <summary>
		/// Verify hash for a given input string and given hash string
		/// </summary>
		/// <param name="input">Data on which hash is supposed to be calculated</param>
		/// <param name="hash">Hash to be verifed against</param>
		/// <returns>Verification status</returns>
		public static bool VerifyMd5Hash(string input, string hash)
		{
			// Hash the input.
			var md5 = Md5Hash(input);
			return verifyMd5Hash (hash, md5);
		}

		/// <summary>
		/// Utility method to compare 2 XmlSchemaSets
		/// </summary>
		/// <param name="xmlSchemaset">Set 1</param>
		/// <param name="xmlSchemasetToCompare">Set 2</param>
		/// <returns>Comparison result</returns>
		public static bool AreSchemaSetsDifferent(XmlSchemaSet xmlSchemaset, XmlSchemaSet xmlSchemasetToCompare)
		{
			// Stays false unless the counts differ or some pair of schemas differs; schemas that
			// fail to load never set it.
			bool retVal = false;

			// NOTE: Since, the XmlSchemaSet class does not override Equal method
			// To start with, we are doing comparison by comparing count of the schemas and then comparison
			// of schemas filewise
			// NOTE: All the XmlSchemas within an XmlSchemaSet can have different namespaces
			if (xmlSchemaset.Count == xmlSchemasetToCompare.Count)
			{
				// iterate all the schemas within xmlSchemaSet
				var enumeratorXmlSchemasToCompare = xmlSchemasetToCompare.Schemas().GetEnumerator();
				// Pairs schemas by enumeration position, so the same schemas added in a different
				// order can be reported as different.
				foreach (XmlSchema schema in xmlSchemaset.Schemas())
				{
					if (enumeratorXmlSchemasToCompare.MoveNext())
					{
						// Any failure while serializing or loading one pair is swallowed and that
						// pair counts as equal.
						try
						{
							var xmlViewer1 = new System.Xml.XmlDocument();
							var xmlViewer2 = new System.Xml.XmlDocument();

							// load the xml data into the documents
							using (var stream = new MemoryStream(1024))
							{
								// write schema document in the memory stream
								schema.Write(stream);

								// reset the strean pointer to start fo the stream
								stream.Seek(0, SeekOrigin.Begin);

								using (var reader = new StreamReader(stream))
								{
									// read the schema in the string
									string strXml = reader.ReadToEnd();
									xmlViewer1.LoadXml(strXml);
								}
							}

							using (var stream = new MemoryStream(1024))
							{
								// iterate XmlSchemaSetToCompare
								var xmlSchemaToCompare = enumeratorXmlSchemasToCompare.Current as XmlSchema;

								// Write schema document in the memory stream
                                xmlSchemaToCompare.Write(stream);

								// reset the strean pointer to start fo the stream
								stream.Seek(0, SeekOrigin.Begin);

								using (var reader = new StreamReader(stream))
								{
									// read the schema in the string
									string strXml = reader.ReadToEnd();
									xmlViewer2.LoadXml(strXml);
								}
							}

							// XmlViewer1 will contains all the Xml data within the Schema, verify if "InnerXml" is different
							if (xmlViewer1.DocumentElement.InnerXml.CompareTo(xmlViewer2.DocumentElement.InnerXml) != 0)
							{
								retVal = true;
							}
						}
						catch (System.Exception)
						{
							// recover from error and continue with the next schema.
						}
					}
				}
			}
			else
			{
				// A different schema count is enough to report a difference without comparing
				// contents.
				retVal = true;
			}


			return retVal;
		}
	}
}
