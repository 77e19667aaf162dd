/*
 * Defines a family of data-contract error types rooted at TitanException, which does not derive
 * from System.Exception, so its instances carry error details as serializable data and cannot be
 * thrown. Constructors fill Message, the detailed text, and UserMessage, the shorter text; the two
 * are equal unless a separate user message or an inner exception is given. Subclasses add what
 * identifies the failing item: fixture, control, player, effect or device ids, a DMX address, mode
 * details, or a Win32 error code. Contract members this code does not declare are kept in
 * ExtensionData.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Weltezo.Acw.Titan.RDM;

namespace Weltezo.Acw.Titan
{
  /// <summary>
  /// Not-found error for a player, carrying its numeric id; the parameterless constructor leaves Id
  /// at 0.
  /// </summary>
  [DataContract]
  public class PlayerNotFoundException : TitanNotFoundException
  {
    public PlayerNotFoundException()
    {
    }

    public PlayerNotFoundException(string message, int id)
      : base(message)
    {
      this.Id = id;
    }

    private int id;

    [DataMember]
    public int Id
    {
      get
      {
        return this.id;
      }
      set
      {
        this.id = value;
      }
    }
  }

  /// <summary>
  /// Not-found error that records the AcwUId of the device.
  /// </summary>
  [DataContract]
  public class RdmDeviceNotFoundException : TitanNotFoundException
  {
	  public RdmDeviceNotFoundException() { }

	  public RdmDeviceNotFoundException(string message, AcwUId deviceId)
		  : base(message)
	  {
		  this.DeviceId = deviceId;
	  }

	  private AcwUId deviceId;

	  [DataMember]
	  public AcwUId DeviceId
	  {
		  get
		  {
			  return this.deviceId;
		  }
		  set
		  {
			  this.deviceId = value;
		  }
	  }
  }

  [DataContract]
  public class TitanAccessDeniedException : TitanException
  {
    public TitanAccessDeniedException()
    {
    }

    public TitanAccessDeniedException(string message)
      : base(message)
    {
    }
  }

  /// <summary>
  /// Sits under TitanNotFoundException, so code that checks for that type also matches it; it
  /// records the DmxAssignment involved.
  /// </summary>
  [DataContract]
  public class TitanAddressInUseException : TitanNotFoundException
  {
    public TitanAddressInUseException()
    {
    }

    public TitanAddressInUseException(string message, DmxAssignment address)
      : base(message)
    {
      this.Address = address;
    }

    [DataMember]
    public DmxAssignment Address { get; set; }
  }

  /// <summary>
  /// Extends the fixture not-found error with a control id; the base constructor appends the
  /// fixture id, so "Missing" with fixture 7 becomes "Missing Id: 7".
  /// </summary>
  [DataContract]
  public class TitanControlNotFoundException : TitanFixtureNotFoundException
  {
    public TitanControlNotFoundException()
    {
    }

    public TitanControlNotFoundException(string message, int fixtureId, int controlId)
      : base(message, fixtureId)
    {
      this.ControlId = controlId;
    }

    private int controlId;

    [DataMember]
    public int ControlId
    {
      get
      {
        return this.controlId;
      }
      set
      {
        this.controlId = value;
      }
    }
  }

  /// <summary>
  /// Base of every error type in this file. As a plain data contract it is returned or serialized,
  /// not thrown.
  /// </summary>
  [DataContract]
  public class TitanException : IExtensibleDataObject
  {
    public TitanException()
    {
    }

    public TitanException(string message)
    {
      this.Message = message;
      this.UserMessage = message;
    }

    /// <summary>
    /// Only Message gets the inner exception's full ToString text, while UserMessage keeps the bare
    /// message; innerException must not be null.
    /// </summary>
    public TitanException(string message, Exception innerException)
    {
      this.Message = message + "\nInner Exception: " + innerException.ToString();
      this.UserMessage = message;
    }

    /// <summary>
    /// Lets the detailed text and the user text differ.
    /// </summary>
    public TitanException(string message, string userMessage)
    {
      this.Message = message;
      this.UserMessage = userMessage;
    }

    [DataMember]
    public string Message { get; set; }

    [DataMember]
    public string UserMessage { get; set; }

    #region - TitanNet -

    /// <summary>
    /// The data-contract serializer fills this through the ExtensionData property, keeping members
    /// this contract does not declare.
    /// </summary>
    [NonSerialized]
    private ExtensionDataObject extensionData;

    public ExtensionDataObject ExtensionData
    {
      get { return extensionData; }
      set { extensionData = value; }
    }

    #endregion
  }

  /// <summary>
  /// Has the same shape as TitanFixtureNotFoundException but does not derive from it and leaves the
  /// message unchanged.
  /// </summary>
  [DataContract]
  public class TitanFixtureNotAvailableException : TitanNotFoundException
  {
    public TitanFixtureNotAvailableException()
    {
    }

    public TitanFixtureNotAvailableException(string message, int fixtureId)
      : base(message)
    {
      this.FixtureId = fixtureId;
    }

    private int fixtureId;

    [DataMember]
    public int FixtureId
    {
      get
      {
        return this.fixtureId;
      }
      set
      {
        this.fixtureId = value;
      }
    }
  }

  [DataContract]
  public class TitanFixtureNotFoundException : TitanNotFoundException
  {
    public TitanFixtureNotFoundException()
    {
    }

    /// <summary>
    /// Appends the id to the message: "Fixture missing" with 12 gives "Fixture missing Id: 12".
    /// </summary>
    public TitanFixtureNotFoundException(string message, int fixtureId)
      : base(message + " Id: " + fixtureId.ToString())
    {
      this.FixtureId = fixtureId;
    }

    private int fixtureId;

    [DataMember]
    public int FixtureId
    {
      get
      {
        return this.fixtureId;
      }
      set
      {
        this.fixtureId = value;
      }
    }
  }

  [DataContract]
  public class TitanInvalidArgumentException : TitanException
  {
    public TitanInvalidArgumentException()
    {
    }

    public TitanInvalidArgumentException(string message)
      : base(message)
    {
    }

    public TitanInvalidArgumentException(string message, string userMessage)
      : base(message, userMessage)
    {
    }

    /// <summary>
    /// The try block means a null argumentName, or a ToString that throws, leaves ArgumentName null
    /// instead of failing construction.
    /// </summary>
    public TitanInvalidArgumentException(string message, object argumentName)
      : base(message)
    {
      try
      {
        this.ArgumentName = argumentName.ToString();
      }
      catch
      {
      }
    }

    /// <summary>
    /// Same guarded assignment as above, with a separate user message.
    /// </summary>
    public TitanInvalidArgumentException(string message, string userMessage, object argumentName)
      : base(message, userMessage)
    {
      try
      {
        this.ArgumentName = argumentName.ToString();
      }
      catch
      {
      }
    }

    /// <summary>
    /// Both assignments share one try, so if argumentName.ToString throws, Value is not set either;
    /// a null value leaves Value null but keeps ArgumentName.
    /// </summary>
    public TitanInvalidArgumentException(string message, object argumentName, object value)
      : base(message)
    {
      try
      {
        this.ArgumentName = argumentName.ToString();
        this.Value = value.ToString();
      }
      catch
      {
      }
    }

    public TitanInvalidArgumentException(string message, string userMessage, object argumentName, object value)
      : base(message, userMessage)
    {
      try
      {
        this.ArgumentName = argumentName.ToString();
        this.Value = value.ToString();
      }
      catch
      {
      }
    }

    /// <summary>
    /// With message "Bad value", argument "speed" and a null value this gives "Titan Invalid
    /// Argument Exception: Bad value(Bad value): Argument:speed Value:".
    /// </summary>
    public override string ToString()
    {
      return string.Format("Titan Invalid Argument Exception: {0}({1}): Argument:{2} Value:{3}",
        this.UserMessage, this.Message, this.ArgumentName, this.Value);
    }

    [DataMember]
    public string ArgumentName { get; set; }

    [DataMember]
    public string Value { get; set; }
  }

  [DataContract]
  public class TitanIOException : TitanException
  {
    /// <summary>
    /// Win32 error codes that IsDiskFull treats as a full disk.
    /// </summary>
    private const int ERROR_HANDLE_DISK_FULL = 39;
    private const int ERROR_DISK_FULL = 112;

    [DataMember]
    public int Win32Error { get; set; }

    public TitanIOException()
    {
    }

    public TitanIOException(IOException exception)
      : base(exception.Message)
    {
      // The low 16 bits of an HResult that wraps a Win32 error hold that code; for example,
      // 0x80070070 & 0xFFFF gives 0x70, which is 112.
      this.Win32Error = exception.HResult & 0xFFFF;
    }

    /// <summary>
    /// Here the IOException's own text becomes Message and the given string becomes UserMessage.
    /// </summary>
    public TitanIOException(IOException exception, string message)
      : base(exception.Message, message)
    {
      this.Win32Error = exception.HResult & 0xFFFF;
    }

    /// <summary>
    /// True only for the two disk-full codes; the parameterless constructor leaves Win32Error at 0,
    /// which returns false.
    /// </summary>
    public bool IsDiskFull()
    {
      return this.Win32Error == ERROR_HANDLE_DISK_FULL || this.Win32Error == ERROR_DISK_FULL;
    }

  }

  [DataContract]
  public class TitanLoadFileVersionException : TitanLoadShowException
  {
    public TitanLoadFileVersionException()
    {
    }

    /// <summary>
    /// SoftwareVersion and ShowFileVersion have no DataMember attribute, so they are not part of
    /// the serialized contract.
    /// </summary>
    public TitanLoadFileVersionException(int showFileVersion, Version softwareVersion, string message)
      : base(message)
    {
      this.ShowFileVersion = showFileVersion;
      this.SoftwareVersion = softwareVersion;
    }

    public TitanLoadFileVersionException(string message, string userMessage)
      : base(message, userMessage)
    {
    }

    public Version SoftwareVersion { get; set; }

    public int ShowFileVersion { get; set; }
  }

  [DataContract]
  public class TitanLoadOldShowToTNPException : TitanException
  {
    public TitanLoadOldShowToTNPException()
    {
    }

    public TitanLoadOldShowToTNPException(string message)
      : base(message)
    {
    }

    public TitanLoadOldShowToTNPException(string message, string userMessage)
      : base(message, userMessage)
    {
    }
  }

  [DataContract]
  public class TitanLoadShowException : TitanException
  {
    public TitanLoadShowException()
    {
    }

    public TitanLoadShowException(string message)
      : base(message)
    {
    }

    public TitanLoadShowException(string message, string userMessage)
      : base(message, userMessage)
    {
    }
  }

  [DataContract]
  public class TitanLoadShowLoadXmlException : TitanLoadShowException
  {
    public TitanLoadShowLoadXmlException()
    {
    }

    public TitanLoadShowLoadXmlException(string message)
      : base(message)
    {
    }

    /// <summary>
    /// Chains to the message constructor, so the text ends with the enum name of the level, and
    /// then records the level itself.
    /// </summary>
    public TitanLoadShowLoadXmlException(AcwTraceEventType severityLevel)
      : this("An error occurred loading the show. Severity: " + severityLevel.ToString())
    {
      this.SeverityLevel = severityLevel;
    }

    [DataMember]
    public AcwTraceEventType SeverityLevel { get; set; }
  }

  [DataContract]
  public class TitanLoadShowNodeUnavailableException : TitanLoadShowException
  {
    public TitanLoadShowNodeUnavailableException()
    {
    }

    public TitanLoadShowNodeUnavailableException(string message)
      : base(message)
    {
    }
  }

  [DataContract]
  public class TitanModeNotFoundException : TitanNotFoundException
  {
    public TitanModeNotFoundException()
    {
    }

    /// <summary>
    /// Records the manufacturer, the model and the mode, each by name and by id.
    /// </summary>
    public TitanModeNotFoundException(string message, string manufacturerName, string modelName, int modelId, string modeName, int modeId)
      : base(message)
    {
      this.ManufacturerName = manufacturerName;
      this.ModelName = modelName;
      this.ModelId = modelId;
      this.ModeName = modeName;
      this.ModeId = modeId;
    }

    [DataMember]
    public string ManufacturerName { get; set; }

    [DataMember]
    public string ModelName { get; set; }

    [DataMember]
    public int ModelId { get; set; }

    [DataMember]
    public string ModeName { get; set; }

    [DataMember]
    public int ModeId { get; set; }
  }

  [DataContract]
  public class TitanMultipleMessagesException : TitanException
  {
    public TitanMultipleMessagesException()
    {
    }

    /// <summary>
    /// Each message becomes one line through AppendLine, so the text ends with a newline; an empty
    /// list gives empty strings, and a null list throws in the loop.
    /// </summary>
    public TitanMultipleMessagesException(List<string> messages)
    {
      var builder = new System.Text.StringBuilder();
      foreach (var msg in messages)
      {
        builder.AppendLine(msg);
      }

      this.Message = builder.ToString();
      this.UserMessage = builder.ToString();
    }
  }

  [DataContract]
  public class TitanNoMaskShapeFoundException : TitanException
  {
    public TitanNoMaskShapeFoundException()
    {
    }

    public TitanNoMaskShapeFoundException(string message) : base(message)
    {
    }
  }

  /// <summary>
  /// Common base for the not-found errors in this file.
  /// </summary>
  [DataContract]
  public class TitanNotFoundException : TitanException
  {
    public TitanNotFoundException()
    {
    }

    public TitanNotFoundException(string message) : base(message)
    {
    }
  }

  [DataContract]
  public class TitanNotSupportedException : TitanException
  {
    public TitanNotSupportedException()
    {
    }

    public TitanNotSupportedException(string message) : base(message)
    {
    }
  }

  [DataContract]
  public class TitanPatchException : TitanException
  {
    /// <summary>
    /// These are public fields rather than properties; DataMember serializes them in the same way.
    /// </summary>
    [DataMember]
    public string FixtureManufacturer;
    [DataMember]
    public string FixtureName;
    [DataMember]
    public string FixtureMode;
    [DataMember]
    public DmxAssignment DmxAddress;

    public TitanPatchException(string message)
      : base(message)
    {
    }

    public TitanPatchException(string message, string fixtureManufacturer, string fixtureName, string fixtureMode, DmxAssignment dmxAddress)
      : base(message)
    {
      this.FixtureManufacturer = fixtureManufacturer;
      this.FixtureName = fixtureName;
      this.FixtureMode = fixtureMode;
      this.DmxAddress = dmxAddress;
    }
  }

  [DataContract]
  public class TitanPixelMapEffectNotFoundException : TitanNotFoundException
  {
    public TitanPixelMapEffectNotFoundException()
    {
    }

    public TitanPixelMapEffectNotFoundException(string message, int effectId)
      : base(message)
    {
      this.EffectId = effectId;
    }

    /// <summary>
    /// Also records a type string; the other constructors leave Type at its empty-string default
    /// rather than null.
    /// </summary>
    public TitanPixelMapEffectNotFoundException(string message, int effectId, string type)
      : base(message)
    {
      this.EffectId = effectId;
      this.Type = type;
    }

    private int effectId;

    [DataMember]
    public int EffectId
    {
      get
      {
        return this.effectId;
      }
      set
      {
        this.effectId = value;
      }
    }

    private string type = "";

    [DataMember]
    public string Type
    {
      get
      {
        return this.type;
      }
      set
      {
        this.type = value;
      }
    }
  }

  [DataContract]
  public class TitanSaveShowException : TitanException
  {
    public TitanSaveShowException()
    {
    }

    public TitanSaveShowException(string message)
      : base(message)
    {
    }
  }

  /// <summary>
  /// A subclass of the save-show error that adds no data of its own.
  /// </summary>
  [DataContract]
  public class TitanSaveShowMissingTnpsException : TitanSaveShowException
  {
    public TitanSaveShowMissingTnpsException()
    {

    }

    public TitanSaveShowMissingTnpsException(string message)
      : base(message)
    {

    }
  }

}
