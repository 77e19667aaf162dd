using System;

namespace Weltezo.Personality
{
    /// <summary>
    /// An error in a personality, or in an edit made to one. The file and fixture names are set
    /// by whoever knows them.
    /// </summary>
    [Serializable]
    public class PersonalityException : Exception
    {
        public PersonalityException(string message) : base(message) { }

        public PersonalityException(string message, Exception innerException) : base(message, innerException) { }

        public string FileName { get; set; }

        public string CompanyName { get; set; }

        public string FixtureName { get; set; }
    }
}
