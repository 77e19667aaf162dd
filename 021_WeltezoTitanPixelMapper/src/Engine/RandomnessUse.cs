namespace Weltezo.Titan.PixelMapper.Engine
{
    /// <summary>
    /// What a random number is for: each use draws its own numbers from the same seed.
    /// </summary>
    public enum RandomnessUse : byte
    {
        AnimationSpeedRandomness,
        AngleSameRandomness,
        DisplacementAngle,
        DisplacementDistance
    }
}
