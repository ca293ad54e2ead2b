namespace Tool.Classes.Runtime
{
    using System;
    using System.Text;
    using System.Xml.Schema;
    using solvelio.Interfaces;
    using Tool.Interfaces.Runtime;
    using Lanrinex;
    using TIAPI.StrongTypes;

    /// <summary>
    /// Wrapper for DTL - DtlTransformer bits
    /// </summary>
    public partial class BatchOperationWrapper
    {
        /// <summary>
        /// Sets the namespace resolver to use for the data transformation
        /// </summary>
        public INamespaceResolver NamespaceResolver
        {
            set
            {
                // Needed because the property setter is reachable through the interface.
                if (_dtlEngineWrapper != null)
                {
                    _dtlEngineWrapper.NamespaceResolver = value;
                }
            }
        }

        /// <summary>
        /// Sets connections manager
        /// </summary>
        /// <param name="connectionsManager">The manager to set</param>
        public void SetConnectionsManager(IDatabaseConnectionsManager connectionsManager)
        {
            if (_dtlEngineWrapper != null)
            {
                _dtlEngineWrapper.SetConnectionsManager(connectionsManager);
            }
        }

        /// <summary>
        /// Gets flag to indicate if the mapping mode set to on to allow mapping of input cookie values into output cookie data.
        /// </summary>
        public bool AllowCookieMapping
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Gets the cookie stream with all cookie values added to it.
        /// </summary>
        public virtual string Cookies
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Generate a VBScript that can be used to transform input data via DTL
        /// </summary>
        /// <param name="dtlReader">The dtl reader</param>
        /// <returns>The script</returns>
        public string GetVBScript(IDtlReader dtlReader)
        {
            StringBuilder builder = new StringBuilder();

            foreach (BatchOperationInternalOperationContainer container in _internalOps)
            {
                // Scripts are joined in container order, each one ending with a CRLF.
                string mapping = dtlReader.ReadVBScript(container.Mapping, _dtlEngineWrapper.NamespaceResolver);

                builder.AppendFormat("{0}\r\n", mapping);
            }

            return builder.ToString();
        }
    }
}
