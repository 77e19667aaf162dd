namespace Weltezo.Acw.Titan.Show
{
    public enum AcwStartUpShowType
    {
        NewShow,

        ShutdownShow,

        UserShow
    }
}
