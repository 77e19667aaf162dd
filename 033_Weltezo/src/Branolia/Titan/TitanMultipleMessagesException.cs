using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

#if !UseOld
namespace Weltezo.Branolia.Titan
{
    [DataContract]
    public class TitanMultipleMessagesException : TitanException
    {
        public TitanMultipleMessagesException() : base() { }
        public TitanMultipleMessagesException(List<String>messages) : base()
        {
            StringBuilder sb = new StringBuilder();

            foreach (var m in messages)
            {
                sb.AppendLine(m);
            }
            Message = sb.ToString();
            UserMessage = sb.ToString();
        }
    }

}
#endif
