using System.Collections.Generic;

namespace renvono.Interfaces
{
    /// <summary>
    /// The running operation's data as the runtime sees it: its parameters and headers, its URL
    /// and the message body in its several forms.
    /// </summary>
    public interface IThisOperationManagedDataModel
    {
        Dictionary<string, string> Parameters { get; }
        Dictionary<string, string> Headers { get; }
        string URL { get; set; }
        string XML { get; set; }
        string JSON { get; set; }
        string Document { get; set; }
        string MessageBody { get; set; }
        string MessageType { get; }
        bool DoNotResolveSingleBrackets { set; }
    }
}
