using System;
using System.IO;
using System.Linq;
using System.Text;
using Weltezo.Personality;

namespace Weltezo.TitanMedia.AI
{
    /// <summary>
    /// Quick and dirty way to generate a simple 10 channel, 10 layer fixture.
    /// </summary>
    public class AIFixtureBuilder
    {
        /// <summary>
        /// Set by the host, loaded on startup/personality library change.
        /// </summary>
        public static string PersonalityLibraryPath { get; set; }

        /// <summary>
        /// Create a fixture, starting from an existing media fixture
        /// </summary>
        /// <param name="layers"></param>
        /// <returns></returns>
        public static AIFixtureBuilder Create(int layers)
        {
            // The library path must be set before Create is called.
            if (string.IsNullOrEmpty(PersonalityLibraryPath))
                throw new InvalidOperationException("The personality library path has not been set. This must be set before you can builde a fixture.");

            var me = new AIFixtureBuilder();
            // The layers argument is not used; every fixture is loaded from the same template
            // file.
            me.fixture.Load(Path.Combine(PersonalityLibraryPath, "Weltezo Media_Ai v8.d4"));
            return me;
        }

        Fixture fixture = new Fixture();

        public AIFixtureBuilder()
        {
        }

        public string ToXml()
        {
            var x = new MemoryStream();
            fixture.Save(x, false, false);
            // ASCII encoding turns any non-ASCII characters in the saved data into '?'.
            return Encoding.ASCII.GetString(x.ToArray());
        }
    }
}
