/*
 * Extends the fixture-and-control key with a control attribute, so that all three values together
 * identify a key. Equality and ordering both compare fixture, control and attribute, and the hash
 * is computed once and cached in hashcode.
 */
using System;

namespace Weltezo.Titan.Controllers
{
    public class FixtureControlAttributeKey : FixtureControlKey
    {
        protected ControlAttribute attribute;

        /// <summary>
        /// Cached result of GenerateHashCode; every constructor and setter here that changes the
        /// attribute recomputes it.
        /// </summary>
        protected int hashcode;

        protected FixtureControlAttributeKey()
        {
        }

        public FixtureControlAttributeKey(int fixtureId, int controlId, ControlAttribute attribute)
            : base(fixtureId, controlId)
        {
            this.attribute = attribute;

            GenerateHashCode();
        }

        /// <summary>
        /// Copies through the protected base constructor, sets the inherited fields directly, then
        /// rebuilds the hash for the copy.
        /// </summary>
        public FixtureControlAttributeKey(FixtureControlAttributeKey original)
        {
            this.fixtureId = original.FixtureId;
            this.controlId = original.ControlId;
            this.attribute = original.attribute;

            GenerateHashCode();
        }

        public ControlAttribute Attribute
        {
            get { return this.attribute; }
            // Changing the attribute changes the hash, so a key must not be changed while it is
            // stored in a hash-based collection.
            set { this.attribute = value; GenerateHashCode(); }
        }

        /// <summary>
        /// Orders by fixture, then control, then attribute; comparing with null or any other type
        /// throws ArgumentException.
        /// </summary>
        public override int CompareTo(object obj)
        {
            var  attributeKey = obj as FixtureControlAttributeKey;
            if(attributeKey == null)
            {
                throw new ArgumentException("Can't compare non FixtureControlAttributeKey");
            }

            var result = fixtureId.CompareTo(attributeKey.FixtureId);
            if (result != 0)
            {
                return result;
            }

            result = controlId.CompareTo(attributeKey.ControlId);
            if (result != 0)
            {
                return result;
            }

            return attribute.CompareTo(attributeKey.Attribute);
        }

        public override bool Equals(object obj)
        {
            if (obj is FixtureControlAttributeKey)
            {
                var key = (FixtureControlAttributeKey)obj;
                return key.FixtureId == fixtureId &&
                    key.ControlId == controlId &&
                    key.Attribute == attribute;
            }
            else
            {
                // Any other type falls back to the base comparison.
                return base.Equals(obj);
            }
        }

        protected override void GenerateHashCode()
        {
            // Example: fixture 5, control 2 and attribute value 3 give 5 ^ ((2 << 16) + 3) = 5 ^
            // 131075 = 131078.
            hashcode = fixtureId ^ ((controlId << 16) + (int)attribute);
        }

        public override int GetHashCode()
        {
            return hashcode;
        }
    }
}
