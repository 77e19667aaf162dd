/*
 * A group whose fixture locations are either loaded from Fixture child elements in XML or laid out
 * in a row by SetFixtures.
 */
using System.Collections.Generic;
using System.Xml.XPath;
using Weltezo.Acw;
using Weltezo.Acw.Titan;

namespace Weltezo.TitanEmulator.Groups
{
    public class Group : GroupInformation
    {
        public void SetFixtures(IEnumerable<int> fixtureIds)
        {
            FixtureLocations=new Dictionary<int, AcwFixtureLocation>();

            // Positions run 0, 1, 2 along X in input order, and a repeated id keeps its last slot,
            // so ids 5, 9, 5 leave 5 at 2 and 9 at 1.
            int x = 0;
            foreach (var id in fixtureIds)
            {
                FixtureLocations[id] = new AcwFixtureLocation
                {
                    Id = id,
                    XPosition = x++
                };
            }
        }

        internal GroupInformation GetInformation()
        {
            // Returns this same instance, not a copy, so later edits through the manager show in
            // results already handed out.
            return this;
        }

        public void Load(XPathNavigator node)
        {
            var attribute = node.GetAttribute("Id", "");
            // int.Parse throws when the Id attribute is absent or not a number.
            Id = int.Parse(attribute);
            Legend = node.GetAttribute("Legend", "");
            foreach (XPathNavigator fixtureNode in node.Select("Fixture"))
            {
                var location = new AcwFixtureLocation();
                location.Load(fixtureNode);
                // Fixtures with the same id replace one another, so the last one in the XML wins.
                FixtureLocations[location.Id] = location;
            }
        }

    }
}
