namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// The kind of device that shares fixtures with the console.
    /// </summary>
    public enum ActiveFixtureDeviceType
    {
        Visualizer,
        MediaServer
    }
}
