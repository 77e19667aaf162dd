/*
 * Converts a value to an XML string and back, with TryParse returning whether the string could be
 * parsed.
 */
namespace Weltezo.Data.DbProperties
{
    public interface IDbXmlSerialiser
    {
        string ToString(object value);

        bool TryParse(string stringValue, out object value);
    }
}
