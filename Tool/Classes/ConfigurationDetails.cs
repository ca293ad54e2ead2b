/*
 * Exposes a deferred-load LANRINEX configuration through IConfigurationDetails, reading its name,
 * GUID, core version and constant names straight from the wrapper. The operation list is built
 * once, on first access, from the cached operation headers, and is then reused. Lookups by name or
 * GUID search that list. In a multiple project, each operation is paired with the web service that
 * contains it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanrinex;
using Tool.Interfaces;

namespace Tool.Classes
{
    /// <summary>
    /// Holds basic configuration (LANRINEX) information.
    /// This is used by the calling class or tool.
    /// </summary>
    class ConfigurationDetails : IConfigurationDetails
    {
        /// <summary>
        /// Every member reads through this wrapper, and the constructor does not check it for null.
        /// </summary>
        LanrinexDeferrableLoadWrapper _lanrinex = null;
        /// <summary>
        /// Null means the list has not been built yet.
        /// </summary>
        List<IOperationDetails> _operations = null;
        public ConfigurationDetails(LanrinexDeferrableLoadWrapper deferrableLanrinex)
        {
            _lanrinex = deferrableLanrinex;
        }

        public string Name
        {
            get
            {
                return _lanrinex.Name;
            }
        }       
        public Guid ConfigurationID
        {
            get
            {
                return _lanrinex.GUID;
            }
        }
       
        public string CoreVersion
        {
            get
            {
                return _lanrinex.Project.CoreVersion;
            }
        }      
        public IOperationDetails GetOperationDetails(string operationName)
        {
            // Name matching is exact and case-sensitive, and the first match wins. List.Find
            // returns null when nothing matches.
            return Operations.Find(e => e.Name == operationName);
        }
        public IOperationDetails GetOperationDetails(Guid operationID)
        {
            return Operations.Find(e => e.OperationID == operationID);
        }
        public IList<string> Constants
        {
            get
            {
                return _lanrinex.ConstantNames;
            }
        }
        public List<IOperationDetails> Operations
        {
            get
            {
                // After the first build, later changes to the wrapper's operations are not
                // reflected here.
                if (_operations == null)
                {
                    List<IOperationDetails> list = new List<IOperationDetails>();
                    foreach (LanrinexCache.OpeartionHeaderCache av in _lanrinex.ConstantAvailableOperations)
                    {
                        OperationDetails toAdd = null;
                        if (_lanrinex.Project.IsMultiple)
                        {
                            // The parent can be null if no HTTP or WSDL service lists this GUID.
                            WebService parent = GetParentForOperation(av.GUID);
                            toAdd = new OperationDetails(av, parent);
                        }
                        else
                        {
                            toAdd = new OperationDetails(av);
                        }
                        list.Add(toAdd);
                    }
                    _operations = list;
                }
                return _operations;
            }
        }

        /// <summary>
        /// Services are checked in project order, and the first one whose operations contain the
        /// GUID is returned. Services of other kinds are skipped.
        /// </summary>
        private Lanrinex.WebService GetParentForOperation(Guid operationGuid)
        {
            foreach(Lanrinex.WebService ws in _lanrinex.Project.WebServices)
            {
                if (ws is Lanrinex.HttpWebService)
                {
                    if ((ws as HttpWebService).Operations.ToList().Exists(op => op.GUID == operationGuid))
                    {
                        return ws;
                    }
                }
                else if(ws is Lanrinex.WsdlWebService)
                {
                    if ((ws as WsdlWebService).Operations.ToList().Exists(op => op.GUID == operationGuid))
                    {
                        return ws;
                    }
                }
            }
            return null;
        }
        public bool OperationExists(string operationName)
        {
            // Uses the same exact name match as GetOperationDetails.
            return Operations.Exists(e => e.Name == operationName);
        }
    }
}
