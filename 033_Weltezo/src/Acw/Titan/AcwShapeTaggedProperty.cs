namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Shape properties held in a programmer, one bit each (ShapeProperties.TaggedPropertyToShapeProperty
    /// maps a single one to its property key).
    /// </summary>
    [System.Flags]
    public enum AcwShapeTaggedProperty
    {
        None = 0,
        Speed = 1,
        Size = 2,
        Phase = 4,
        PhaseOffset = 8,
        Pattern = 16,
        BeatCount = 32,
        Cycles = 64,
        MasterSpeed = 128,
        Shape = 256,
        PixelVolumesSupportFixtureFunctions = 512,
        ShapeLocked = 1024
    }
}
