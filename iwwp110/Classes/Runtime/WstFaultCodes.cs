/*
 * Groups fault code names as string constants for use wherever a fault code is compared or
 * reported.
 */
namespace Tool.Classes.Runtime
{
    public class WstFaultCodes
    {
        /// <summary>
        /// Each value is its field's own name, so a constant's name and its text match.
        /// </summary>
        public const string Server = "Server";
        public const string Client = "Client";
        public const string MustUnderstand = "MustUnderstand";
        public const string VersionMismatch = "VersionMismatch";
        public const string DataEncodingUnknown = "DataEncodingUnknown";
        public const string EncodingMissingId = "EncodingMissingId";
        public const string EncodingUntypedValue = "EncodingUntypedValue";
        public const string RpcBadArguments = "RpcBadArguments";
        public const string RpcProcedureNotPresent = "RpcProcedureNotPresent";
        public const string CommunicationError = "CommunicationError";
        public const string Unknown = "Unknown";
    }
}
