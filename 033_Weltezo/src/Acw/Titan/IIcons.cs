using System.Collections.Generic;
using Weltezo.Acw.Graphics;
using Weltezo.Acw.Titan.Exceptions;
using System.ServiceModel;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// The Icons interface: Methods used to create, store and manipulate icons.
    /// </summary>
    /// <ver>12.0.009.027</ver>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IIcons : IAcwServiceKeepAlive
    {
        #region Data Properties
        /// <summary>
        /// The list of Icon identifiers currently used by all objects
        /// </summary>
        Dictionary<int, AcwScribbleIcon> AllIcons
        {
            // Only the getter is exposed. Each read sends every icon, keyed by ID, in one message,
            // so the reply grows with the number of icons. A reply larger than the binding's
            // maximum received message size fails. GetIcon and IconExists avoid sending the whole
            // set when only one ID matters.
            [OperationContract, FaultContract(typeof(TitanException))]
            get;
        }
        #endregion

        #region Functions to make, edit and delete icons

        /// <summary>
        /// Returns an ScribbleIcon that represents the icon with the ID specified
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException)), FaultContract(typeof(TitanIconNotFoundException))]
        AcwScribbleIcon GetIcon(int id);

        /// <summary>
        /// Updates the AcwScribbleIcon that represents the icon, with the ID specified. Creates a new icon
        /// if required.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        int SetIcon(AcwTransactionToken token, AcwScribbleIcon icon);

        /// <summary>
        /// Returns true if an icon exists with the ID specified
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        bool IconExists(int id);

        /// <summary>
        /// Deletes an icon
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException)), FaultContract(typeof(TitanIconNotFoundException))]
        void DeleteIcon(AcwTransactionToken token, int id);

        /// <summary>
        /// Returns an AcwGraphic that contains a bitmap of the ID specified.
        /// Fit mode dictates whether the icon is resized or centred in the space provided
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException)), FaultContract(typeof(TitanIconNotFoundException))]
        AcwGraphic GetRenderedIcon(int id, int width, int height, AcwGraphicStretchMode stretch);

        /// <summary>
        /// Generates an icon (containing all the specified colours) and returns its ID
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        int GenerateColourIcon(AcwTransactionToken token, IEnumerable<AcwColour> colourList);


        /// <summary>
        /// Creates a scribble icon from the image data after resizing the image to the
        /// correct size
        /// </summary>
        /// <param name="token">The transaction token</param>
        /// <param name="graphicData">The data to use as the basis of the icon</param>
        /// <returns>The ID of the icon</returns>
        [OperationContract, FaultContract(typeof(TitanException))]
        int CreateIconFromGraphic(AcwTransactionToken token, AcwGraphic graphicData);
        #endregion
    }
}
