/*
 * Value type whose id pairs for the live, blind, key frame, A/B and find-fixture programmers, plus
 * the presets playback pair, can be set only by its constructor or by the serializer.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
[DataContract]
public struct ContextProgrammerCollection : IExtensibleDataObject
{
    [DataMember]
    public AcwProgrammerIdPair LiveProgrammer { get; private set; }

    [DataMember]
    public AcwProgrammerIdPair BlindProgrammer { get; private set; }

    [DataMember]
    public AcwPlaybackIdPair Presets { get; private set; }

    [DataMember]
    public AcwProgrammerIdPair KeyFrameProgrammer { get; private set; }

    [DataMember]
    public AcwProgrammerIdPair ABProgrammer { get; private set; }

    [DataMember]
    public AcwProgrammerIdPair FindFixtureProgrammer { get; private set; }

    /// <summary>
    /// Chaining to this() zero-initializes every field first, which lets the auto-property setters
    /// be called before each backing field has been assigned.
    /// </summary>
    public ContextProgrammerCollection(AcwProgrammerIdPair liveProgrammer, AcwProgrammerIdPair blindProgrammer, AcwPlaybackIdPair presets, AcwProgrammerIdPair keyFrameProgrammer, AcwProgrammerIdPair abProgrammer, AcwProgrammerIdPair findFixtureProgrammer)
        : this()
    {
        LiveProgrammer = liveProgrammer;
        BlindProgrammer = blindProgrammer;
        Presets = presets;
        KeyFrameProgrammer = keyFrameProgrammer;
        ABProgrammer = abProgrammer;
        FindFixtureProgrammer = findFixtureProgrammer;
    }

    #region IExtensibleDataObject

    /// <summary>
    /// As a struct, every copy is independent, so setting this on a copy leaves the original's
    /// extension data unchanged.
    /// </summary>
    public ExtensionDataObject ExtensionData
    {
        get => this.extensionDataField;
        set => this.extensionDataField = value;
    }

    private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

    #endregion
}
}
