/*
 * Serializable request for Boot.ProgramSoftware naming the file to program; the two-argument
 * constructor passes 0 as UsbPanelItem's second argument.
 */
using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.UsbExpert.Boot
{
    [DataContract]
    public class ProgramInformation : UsbPanelItem
    {
        public ProgramInformation()
        {
        }

        public ProgramInformation(int panelId, string fileName)
            : base(panelId, 0)
        {
            FileName = fileName;
        }

        [DataMember]
        public String FileName { get; set; }
    }
}
