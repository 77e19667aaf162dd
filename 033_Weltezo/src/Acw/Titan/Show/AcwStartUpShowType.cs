/*
 * Startup show choices: a new show, the shutdown show or a user's show.
 */
namespace Weltezo.Acw.Titan.Show
{
    public enum AcwStartUpShowType
    {
        NewShow,
        
        ShutdownShow,
        
        UserShow
    }
}
