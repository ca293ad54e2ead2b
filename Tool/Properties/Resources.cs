/*
 * Gives the offered content types as one string, built again from a fixed array each time the
 * property is read.
 */
namespace Tool.Properties
{
    /// <summary>
    /// Plain data resources of the tool.
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// The content types offered for an HTTP operation, one a line.
        /// </summary>
        public static string MIMEList
        {
            // Each read joins the array afresh, so callers get a new string with the same text.
            get
            {
                // The 19 entries, kept in alphabetical order, are joined by CR LF into 18
                // separators with none trailing, so splitting on "\r\n" gives back all 19 with no
                // empty item.
                return string.Join("\r\n", new string[]
                {
                    "application/atom+xml",
                    "application/json",
                    "application/octet-stream",
                    "application/pdf",
                    "application/rss+xml",
                    "application/soap+xml",
                    "application/x-www-form-urlencoded",
                    "application/xhtml+xml",
                    "application/xml",
                    "application/zip",
                    "image/gif",
                    "image/jpeg",
                    "image/png",
                    "multipart/form-data",
                    "multipart/mixed",
                    "text/csv",
                    "text/html",
                    "text/plain",
                    "text/xml"
                });
            }
        }
    }
}
