using System;



using System.Runtime.Serialization;

using Weltezo.Acw.Events;


namespace Weltezo.Acw.Titan.IntensityMasters.Events
{
    [DataContract]
	public class MasterChangedData : AcwEventData
	{
		/// <summary>
		/// The base constructor stores id as Key and level as Value; Level reads Value back.
		/// </summary>
		public MasterChangedData(int id, float level, string legend, AcwClientId clientId)
			: base(id, level)
		{
            Id = id;
            Legend = legend;
            ClientId = clientId;
		}

	    [DataMember]
	    public int Id { get; protected set; }

	    public float Level
	    {
	        get { return Value; }
	    }


        [DataMember]
        public String Legend { get; set; }

        [DataMember]
        public AcwClientId ClientId { get; set; }

        /// <summary>
        /// EnterABMode and ABCommitted describe A/B preview mode and default to false.
        /// </summary>
        [DataMember]
        public Boolean EnterABMode { get; set; }

        /// <summary>
        /// This is used in A/B preview mode to describe if this 
        /// </summary>
        [DataMember]
        public Boolean ABCommitted { get; set; }

        /// <summary>
        /// The master id alone is the key; level, legend and client do not tell notices apart.
        /// </summary>
        public override object BuildKey()
        {
            return Id;
        }
	}
}
