/*
 * Exposes the managed data models to a COM script engine through IDispatch-only interfaces. Each
 * wrapper forwards its members to the model held in DataModel, so that model must be assigned
 * before a script uses any member. A script gets named parameters and headers as pairs that keep
 * the model's live dictionary, so its writes land in the operation's data. Service constants are
 * looked up once and copied into a read-only pair. The multi-service wrapper reuses the service
 * wrapper's lookup.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using renvono.Interfaces;

namespace renvono
{
    /// <summary>
    /// The script engine's handles on the managed data models. A handle is given to the engine
    /// once; the model behind it is set afterwards and read when the script runs.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class ThisOperationIDispatchDataModelWrapper : IThisOperationIDispatchDataModel
    {
        public ThisOperationManagedDataModel DataModel { get; set; }

        /// <summary>
        /// Each call makes a new pair over the model's dictionary, and the value is looked up only
        /// when the script reads Value, so an entry added later is still seen;
        /// Parameters("id").Value = "5" stores "5" under "id".
        /// </summary>
        public ReadWriteNameValuePair Parameters(string name) { return new ReadWriteNameValuePair(DataModel.Parameters, name); }
        public ReadWriteNameValuePair Headers(string name) { return new ReadWriteNameValuePair(DataModel.Headers, name); }
        /// <summary>
        /// These properties pass straight through, so a script's assignment changes the model at
        /// once.
        /// </summary>
        public string URL { get { return DataModel.URL; } set { DataModel.URL = value; } }
        public string XML { get { return DataModel.XML; } set { DataModel.XML = value; } }
        public string JSON { get { return DataModel.JSON; } set { DataModel.JSON = value; } }
        public string Document { get { return DataModel.Document; } set { DataModel.Document = value; } }
        public string MessageBody { get { return DataModel.MessageBody; } set { DataModel.MessageBody = value; } }
    }

    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class ThisServiceIDispatchDataModelWrapper : IThisServiceIDispatchDataModel
    {
        public ThisServiceManagedDataModel DataModel { get; set; }

        public ReadOnlyNameValuePair Constants(string name) { return ReadOnly(DataModel.Constants, name); }
        /// <summary>
        /// The script can only read the URL, although the managed model's URL can be set.
        /// </summary>
        public string URL { get { return DataModel.URL; } }

        /// <summary>A missing constant reads as empty.</summary>
        internal static ReadOnlyNameValuePair ReadOnly(Dictionary<string, string> values, string name)
        {
            string value;
            // The value is captured at call time: Constants("x") with no "x" key yields the pair
            // ("x", "").
            return new ReadOnlyNameValuePair(name, values.TryGetValue(name, out value) ? value : string.Empty);
        }
    }

    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class ThisMultiServiceIDispatchDataModelWrapper : IThisMultiServiceIDispatchDataModel
    {
        public ThisMultiServiceManagedDataModel DataModel { get; set; }

        public ReadOnlyNameValuePair Constants(string name) { return ThisServiceIDispatchDataModelWrapper.ReadOnly(DataModel.Constants, name); }
    }

    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class HTTPUtilitiesDispatchDataModelWrapper : IHTTPUtilitiesDispatchDataModel
    {
        public HTTPUtilitiesManagedDataModel DataModel { get; set; }
    }
}
