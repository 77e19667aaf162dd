/*
 * Type tags with fixed values 0 to 6, so reordering the members keeps their numbers.
 */
namespace Weltezo.Acw.Titan
{
  public enum PropertyDataTypes
  {
    IntegerValue  = 0,
    StringValue   = 1,
    BooleanValue  = 2,
    FloatValue    = 3,
    DoubleValue   = 4,
    IntegerListValue = 5,
    Object = 6
  }
}
