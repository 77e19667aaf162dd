namespace Weltezo.Personality
{
    /// <summary>
    /// An exception thrown during load of a personality file
    /// </summary>
    public class PersonalityLoadException : PersonalityException
    {
        /// <summary>
        /// Only a message is carried; the file and fixture context is set by whoever throws it.
        /// </summary>
        public PersonalityLoadException(string message) : base(message) { }
    }
}
