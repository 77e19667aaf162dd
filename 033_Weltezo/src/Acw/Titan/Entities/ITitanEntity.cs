namespace Weltezo.Acw.Titan.Entities
{
    /// <summary>
    /// ITitanEntity is an interface which should be implemented by Titan entity wrapper classes
    /// in client code, commands and menu handlers.
    /// </summary>
    public interface ITitanEntity : ITitanId, IAcwIdEntity
    {
        /// <summary>
        /// Unique database id.
        /// </summary>
        new int Id { get; set; }

        /// <summary>
        /// Entity name or legend.
        /// </summary>
        string Legend { get; set; }

        int IconId {get; set; }

        AcwColour Halo {get; set;}

        /// <summary>
        /// Unique, within View, user number.
        /// </summary>
        AcwUserNumber UserNumber {get; set;}
    }
}
