namespace Weltezo.Acw.Titan.Entities
{
    /// <summary>
    /// Marks a type whose Id is an id of the console's database (see <see cref="ITitanEntity"/>).
    /// </summary>
    public interface ITitanId
    {
    }
}
