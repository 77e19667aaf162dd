/*
 * Serializable payload of both Boot callbacks, carrying an integer Progress and an optional
 * Message, with 0 as UsbPanelItem's second argument.
 */
using System.Runtime.Serialization;


namespace Weltezo.Acw.UsbExpert.Boot
{
    [DataContract]
    public class ProgramSoftwareProgress : UsbPanelItem
    {
        public ProgramSoftwareProgress()
        {
            
        }
        public ProgramSoftwareProgress(int panelId, int progress)
            : base(panelId,0)
        {
            Progress = progress;
        }

        /// <summary>
        /// Chains to the two-argument constructor, which sets the panel and progress before Message
        /// is set.
        /// </summary>
        public ProgramSoftwareProgress(int panelId, int progress, string message) 
            : this(panelId, progress)
        {
            Progress = progress;
            Message = message;
        }

        [DataMember]
        public int Progress { get; set; }
        [DataMember]
        public string Message { get; set; }
    }
}
