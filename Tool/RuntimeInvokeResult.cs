namespace Tool
{
    /// <summary>
    /// Represents the result to a runtime service invocation
    /// </summary>   
    public class RuntimeInvokeResult
    {
        /// <summary>
        /// Content and ContentType start as empty strings so readers can test them without a null
        /// check; RawContent is not set here and stays null until assigned.
        /// </summary>
        public RuntimeInvokeResult()
        {
            ContentType = "";
            Content = "";
        }

        /// <summary>
        /// Gets or sets the type of the content. 
        /// <remarks>The content type will be used to determine if the content is text or binary.</remarks>
        /// </summary>   
        public string ContentType { get; set; }

        /// <summary>
        /// Gets or sets the content.
        /// </summary>        
        public string Content { get; set; }

        /// <summary>
        /// Gets or sets the raw content.
        /// </summary>      
        public string RawContent { get; set; }
    }
}
