/*
 * Not-found exception for a pixel map effect. It carries the effect id and an optional type string
 * as data members, so both travel with the serialized exception.
 */
using System;
using System.Runtime.Serialization;

namespace Weltezo.Branolia.Titan
{
    #region Pixel Map Effect Exceptions

    [DataContract]
    public class TitanPixelMapEffectNotFoundException : TitanNotFoundException
    {
        private Int32 effectId = 0;
        /// <summary>
        /// Type starts empty rather than null for construction without a type. Deserialization
        /// skips this initializer.
        /// </summary>
        private string type = "";
        public TitanPixelMapEffectNotFoundException()
            : base()
        { }

        public TitanPixelMapEffectNotFoundException(
            string message,
            Int32 effectId)
            : base(message)
        {
            this.EffectId = effectId;
        }

        public TitanPixelMapEffectNotFoundException(
            string message,
            Int32 effectId,
            string type)
            : base(message)
        {
            // Id and type are kept apart from the message, which the base receives unchanged.
            this.EffectId = effectId;
            this.Type = type;
        }

        [DataMember]
        public Int32 EffectId
        {
            get { return this.effectId; }
            set { this.effectId = value; }
        }

        [DataMember]
        public string Type
        {
            get { return this.type; }
            set { this.type = value; }
        }
    }
    #endregion
}
