/*
 * Identifies the author of a property change by its author type alone. Equality, hashing, the ==
 * and != operators and ToString all go through AuthorType, so two separately built instances with
 * the same type are interchangeable. The static fields are ready-made instances for the listed
 * types.
 */
using System;

namespace Weltezo.Menus.Property
{
    /// <summary>
    /// Who changed a menu property. Two credentials are equal when their author types are.
    /// </summary>
    [Serializable]
    public class MenuPropertyAuthorCredentials
    {
        /// <summary>
        /// Empty carries the Anonymous type, so it equals any other credentials built with
        /// Anonymous.
        /// </summary>
        public static readonly MenuPropertyAuthorCredentials Empty = new MenuPropertyAuthorCredentials(MenuPropertyAuthorTypes.Anonymous);
        public static readonly MenuPropertyAuthorCredentials System = new MenuPropertyAuthorCredentials(MenuPropertyAuthorTypes.System);
        public static readonly MenuPropertyAuthorCredentials User = new MenuPropertyAuthorCredentials(MenuPropertyAuthorTypes.User);
        public static readonly MenuPropertyAuthorCredentials Owner = new MenuPropertyAuthorCredentials(MenuPropertyAuthorTypes.Owner);
        public static readonly MenuPropertyAuthorCredentials DistributedSystem = new MenuPropertyAuthorCredentials(MenuPropertyAuthorTypes.DistributedSystem);
        public static readonly MenuPropertyAuthorCredentials Database = new MenuPropertyAuthorCredentials(MenuPropertyAuthorTypes.Database);
        public static readonly MenuPropertyAuthorCredentials Undo = new MenuPropertyAuthorCredentials(MenuPropertyAuthorTypes.Undo);

        public MenuPropertyAuthorCredentials(MenuPropertyAuthorTypes authorType)
        {
            AuthorType = authorType;
        }

        public MenuPropertyAuthorTypes AuthorType { get; private set; }

        public override bool Equals(object obj)
        {
            // The pattern test fails for null and for any other class, so Equals(null) is false.
            return obj is MenuPropertyAuthorCredentials other && other.AuthorType == AuthorType;
        }

        public override int GetHashCode()
        {
            // This matches Equals: credentials that compare equal share the enum's hash, so they
            // work as dictionary keys.
            return AuthorType.GetHashCode();
        }

        public static bool operator ==(MenuPropertyAuthorCredentials a, MenuPropertyAuthorCredentials b)
        {
            // This is the static object.Equals. It is true for two nulls and false when only one
            // side is null; otherwise it calls a.Equals(b). Because of that, comparing with null
            // here never recurses into this operator.
            return Equals(a, b);
        }

        public static bool operator !=(MenuPropertyAuthorCredentials a, MenuPropertyAuthorCredentials b)
        {
            return !Equals(a, b);
        }

        public override string ToString()
        {
            return AuthorType.ToString();
        }
    }
}
