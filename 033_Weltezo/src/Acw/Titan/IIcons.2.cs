namespace Weltezo.Acw.Titan
{
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;

    using System.Drawing;
    using Weltezo.Acw.Events;

    /// <summary>
    /// Icons management interface
    /// Icons are images that are attached to fixtures, groups etc. 
    /// They are sometimes called scribbles.
    /// These will be persistent the clients can download an icon library and add icons to it
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IIcons : IAcwServiceKeepAlive
    {
        /// <summary>
        /// Retrieve an icon by it's id
        /// </summary>
        /// <param name="id">Icon Id</param>
        /// <returns>Icon</returns>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanIconNotFoundException))]
		AcwScribbleIcon GetIcon(int id);

        /// <summary>
        /// Get all the icons stored on the server
        /// </summary>
		Dictionary<int, AcwScribbleIcon> AllIcons
        {
            // As with the other contracts, the attributes sit on the getter so that WCF publishes
            // the property read as a service operation. This call transfers the whole icon library
            // keyed by Titan ID, so the message grows with every icon stored on the server.
            // GetIcon and IconExists let a client look at one icon without that cost. Unlike
            // GetIcon, this read declares no TitanIconNotFoundException, so on an empty library it
            // gives no typed not-found fault and only TitanException is declared. Renaming or
            // moving these attributes changes the wire contract, so client and server must be
            // rebuilt together.
            [OperationContract]
            [FaultContract(typeof(TitanException))]
            get;
        }

        /// <summary>
        /// Add a new icon to the database
        /// </summary>
        /// <param name="token">Token</param>
        /// <param name="icon">Acw Scribble</param>
        /// <returns>Titan ID</returns>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		int SetIcon(AcwTransactionToken token, AcwScribbleIcon icon);

        /// <summary>
        /// Check if an icon exists by it's id
        /// </summary>
        /// <param name="id">Id</param>
        /// <returns>Test Result</returns>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		bool IconExists(string id);

        /// <summary>
        /// Delete an icon from the database
        /// </summary>
        /// <param name="token">Transaction token</param>
        /// <param name="id">Titan Id for the icon</param>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanIconNotFoundException))]
		void DeleteIcon(AcwTransactionToken token, int id);

        /// <summary>
        /// Get the server to render an icon into a bitmap
        /// </summary>
        /// <param name="id">Icon Id</param>
        /// <param name="width">Desired width</param>
        /// <param name="height">Desired Height</param>
        /// <param name="stretch">Stretch mode</param>
        /// <returns>Icon</returns>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanIconNotFoundException))]
		AcwGraphic GetRenderedIcon(int id, int width, int height, AcwGraphicStretchMode stretch);

        /// <summary>
        /// Generate a new Colour icon
        /// </summary>
        /// <param name="token">Titan token</param>
        /// <param name="colourList">Colours to merge if only 1 colour is passed in then this just returns it</param>
        /// <returns>Id of icon - New or existing</returns>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		int GenerateColourIcon(AcwTransactionToken token, List<Color> colourList);

        /// <summary>
        /// Create a new icon from a graphic - This will resize the graphic and convert it to an icon for the 
        /// server.
        /// </summary>
        /// <param name="token">Titan token</param>
        /// <param name="graphicData"> Valid graphic data</param>
        /// <returns>Id of icon</returns>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		int CreateIconFromGraphic(AcwTransactionToken token, AcwGraphic graphicData);
    }
}
