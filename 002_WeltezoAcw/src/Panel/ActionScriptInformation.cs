using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Panel
{
    /// <summary>
    /// An ActionScript command of the panel: its id, description and signature, or a recorded
    /// script (its text in Id).
    /// </summary>
    [DataContract]
    public class ActionScriptInformation
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string ReturnType { get; set; }

        [DataMember]
        public List<ActionParameterInformation> Arguments { get; set; }
    }

    /// <summary>
    /// A property of the panel or an argument of a command: id, value as text, type name.
    /// </summary>
    [DataContract]
    public class ActionParameterInformation
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public string Type { get; set; }
    }

    /// <summary>
    /// The fault detail of a failed IActionScript call: the error's message and that of its
    /// innermost cause.
    /// </summary>
    [DataContract]
    public class PanelException
    {
        public PanelException(string message, string innerMessage = null)
        {
            Message = message;
            InnerMessage = innerMessage;
        }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string InnerMessage { get; set; }
    }
}
