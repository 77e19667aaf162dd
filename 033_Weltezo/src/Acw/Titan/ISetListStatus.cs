/*
 * Callback contract ISetList uses to tell clients, one way, which set list or track changed and
 * how, through SetListTrackChangeType.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using System.ServiceModel;
using Weltezo.Titan.PixelMapper.Info;
namespace Weltezo.Acw.Titan {
	public interface ISetListStatus
	{
				[System.ServiceModel.OperationContractAttribute (IsOneWay=true)]
		void SetListUpdated (int setListId, SetListTrackChangeType changeType);
				[System.ServiceModel.OperationContractAttribute (IsOneWay=true)]
		void TrackUpdated (int trackId, SetListTrackChangeType changeType);
	}
}
