/*
 * Reports the status of four show-save steps, binary and XML saving and compressing, each as its
 * own ShowOperationStatus.
 */
using System.Runtime.Serialization;
using Weltezo.Acw.Titan.Show;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class SaveShowProgressInformation
    {
        /// <summary>
        /// Gives every status a fresh object, so callers need no null check after construction.
        /// DataContractSerializer skips constructors, so deserialized copies depend on the data.
        /// </summary>
        public SaveShowProgressInformation()
        {
            BinarySave = new ShowOperationStatus();
            BinaryCompress = new ShowOperationStatus();
            XmlSave = new ShowOperationStatus();
            XmlCompress = new ShowOperationStatus();
        }

        [DataMember]
        public ShowOperationStatus BinarySave { get; set; }

        [DataMember]
        public ShowOperationStatus BinaryCompress { get; set; }

        [DataMember]
        public ShowOperationStatus XmlSave { get; set; }

        [DataMember]
        public ShowOperationStatus XmlCompress { get; set; }
    }
}
