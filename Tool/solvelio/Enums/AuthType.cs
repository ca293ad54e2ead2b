namespace solvelio.Enums
{
    /// <summary>
    /// The values are compared as literal strings, spaces included, so they must not be reworded.
    /// </summary>
    public class AuthType
    {
        /// <summary>
        /// No Authorization node will be serialized on web service call, only "userName attribute".
        /// </summary>
        public const string NO_AUTHORIZATION = "NO AUTHORIZATION";
        public const string TRANSPARENT_AUTHORIZATION = "TRANSPARENT AUTHORIZATION";
        public const string USERDEFINED_AUTHORIZATION = "USER DEFINED AUTHORIZATION";
    }
}
