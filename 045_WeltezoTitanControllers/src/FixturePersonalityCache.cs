/*
 * Maps fixture names to personality objects parsed from their XML. ParsePersonality fills the
 * dictionary, logging parse problems as warnings, and ClearPersonality empties it.
 */
using System.Collections.Generic;
using Weltezo.Personality;
using Weltezo.Personality.Validation;
using Weltezo.General.ExceptionHandling;
using System.Diagnostics;

namespace Weltezo.Titan.Controllers
{
    //used to hold the personalities for fixtures
    //personalities are expensive to parse so we keep the objects rather
    //than reparse each time
    public class FixturePersonalityCache
    {
        private Dictionary<string, Weltezo.Personality.Fixture> personalities = new Dictionary<string, Weltezo.Personality.Fixture>();
        public Dictionary<string, Weltezo.Personality.Fixture> Personalities
        {
            get { return personalities; }
            // The setter swaps in a whole dictionary, which later parses and clears then act on.
            set { personalities = value; }
        }

        public FixturePersonalityCache()
        {
        }

        /// <summary>
        /// Parses with XSD errors ignored; each remaining ParseError is logged as a warning and the
        /// fixture is still added. A PersonalityException is logged instead and nothing is added.
        /// Dictionary.Add throws ArgumentException for a name already present, and only
        /// PersonalityException is caught here.
        /// </summary>
        public void ParsePersonality(string fixtureName, string personality)
        {
            try
            {
                ParseResults result = new ParseResults();
                Weltezo.Personality.Fixture fixture = Weltezo.Personality.Fixture.ParseXml(personality, ParseFlags.IgnoreXsdErrors ,result);
                foreach (ParseError ex in result)
                {
                    ExceptionManager.LogException(ex.ToException(), TraceEventType.Warning);
                }
                Personalities.Add(fixtureName, fixture);
            }
            catch (PersonalityException exp)
            {
                ExceptionManager.LogException(exp, TraceEventType.Warning);
            }
           
        }

        public void ClearPersonality()
        {
            Personalities.Clear();
        }
    }
}
