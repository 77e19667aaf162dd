/*
 * Event data that carries only the integer id of one fixture.
 */
using System;

namespace Weltezo.Acw.Titan
{
    public class FixtureContaminatedEventArgs :
        EventArgs
    {
        public Int32 FixtureId
        { get; set; }
    }
}
