using System;
using System.Runtime.Serialization;
using Weltezo.Branolia.Titan.RDM;
#if !UseOld
using System.Net.Sockets;
#endif

namespace Weltezo.Branolia.Titan
{
#if !UseOld
    [DataContract]
    public class RdmDeviceNotFoundException : TitanNotFoundException
    {
        private BranoliaUId deviceId;

        public RdmDeviceNotFoundException() : base()
        { }

        public RdmDeviceNotFoundException(string message, BranoliaUId deviceId)
            : base(message)
        {
            this.DeviceId = deviceId;
        }

        [DataMember]
        public BranoliaUId DeviceId
        {
            get { return this.deviceId; }
            set { this.deviceId = value; }
        }
    }
#endif

    #region FixtureNotFoundException

    [DataContract]
    public class TitanFixtureNotFoundException :
        TitanNotFoundException
    {
        private Int32 fixtureId = 0;

        public TitanFixtureNotFoundException() : base()
        { }

        public TitanFixtureNotFoundException(
            string message,
            Int32 fixtureId)
            : base(message + " Id: " + fixtureId)
        {
            this.FixtureId = fixtureId;
        }

        [DataMember]
        public Int32 FixtureId
        {
            get { return this.fixtureId; }
            set { this.fixtureId = value; }
        }
    }

    [DataContract]
    public class TitanControlNotFoundException :
        TitanFixtureNotFoundException
    {
        private Int32 controlId = 0;

        public TitanControlNotFoundException() : base()
        { }

        public TitanControlNotFoundException(
            string message,
            Int32 fixtureId,
            Int32 controlId)
            : base(message, fixtureId)
        {
            this.ControlId = controlId;
        }

        [DataMember]
        public Int32 ControlId
        {
            get { return this.controlId; }
            set { this.controlId = value; }
        }
    }

    #endregion

    #region InvalidArgumentException

    [DataContract]
    public class TitanInvalidArgumentException :
        TitanException
    {
        public TitanInvalidArgumentException() : base() { }

        public TitanInvalidArgumentException(string message)
            : base(message)
        { }

        public TitanInvalidArgumentException(
            string message,
            string userMessage)
            : base(message, userMessage)
        { }

        public TitanInvalidArgumentException(
            string message,
            Object argumentName)
            : base(message)
        {
            try
            {
                this.ArgumentName = argumentName.ToString();
            }
            catch { }
        }

        public TitanInvalidArgumentException(
            string message,
            string userMessage,
            Object argumentName)
            : base(message, userMessage)
        {
            try
            {
                this.ArgumentName = argumentName.ToString();
            }
            catch { }
        }

        public TitanInvalidArgumentException(
            string message,
            Object argumentName,
            Object value)
            : base(message)
        {
            try
            {
                this.ArgumentName = argumentName.ToString();
                this.Value = value.ToString();
            }
            catch { }
        }

        public TitanInvalidArgumentException(
            string message,
            string userMessage,
            Object argumentName,
            Object value)
            : base(message, userMessage)
        {
            try
            {
                this.ArgumentName = argumentName.ToString();
                this.Value = value.ToString();
            }
            catch { }
        }

        [DataMember]
        public string ArgumentName { get; set; }
        [DataMember]
        public string Value { get; set; }

        public override string ToString()
        {
            return string.Format(
                "Titan Invalid Argument Exception: {0}({1}): Argument:{2} Value:{3}",
                this.UserMessage,
                this.Message,
                this.ArgumentName,
                this.Value);
        }
    }

    #endregion InvalidArgumentException
}
