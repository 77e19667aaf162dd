/*
 * Parses personality XML text into Fixture objects and stores them in a dictionary keyed by
 * fixture name. Parse problems collected during parsing are logged as warnings, and the fixture is
 * still stored. A PersonalityException is logged and the personality is left out.
 */
using System.Collections.Generic;
using Weltezo.Personality;
using Weltezo.Personality.Validation;
using Weltezo.General.ExceptionHandling;



namespace Weltezo.Titan.Controllers
{
    public class FixturePersonalityCache
    {
        public FixturePersonalityCache()
            : base()
        {
            
        }

        public void ParsePersonality(string fixtureName, string personality)
        {
            try
            {
                ParseResults rec = new ParseResults();
                Fixture fix = Fixture.ParseXml(personality, ParseFlags.ThrowErrors, rec);

                // These entries are the non-fatal problems gathered in rec. They are logged one by
                // one but do not stop the fixture from being added.
                foreach (ParseError err in rec)
                {
                    ExceptionManager.LogException(err.ToException(), System.Diagnostics.TraceEventType.Warning);
                }
                
                // Dictionary.Add throws ArgumentException when the name is already present, and
                // the PersonalityException handler does not catch it.
                Personalities.Add(fixtureName, fix);
            }
            catch (PersonalityException e)
            {
                // Something went wrong, we don't want to add this personality
                ExceptionManager.LogException(e, System.Diagnostics.TraceEventType.Warning);
            }
        }

        public void ClearPersonality() 
        { 
            Personalities.Clear(); 
        }

        public Dictionary<string, Fixture> Personalities
        {
            get
            {
                return personalities;
            }
            set { personalities = value; }
        }

        private Dictionary<string, Fixture> personalities = new Dictionary<string, Fixture>();
    }
}
