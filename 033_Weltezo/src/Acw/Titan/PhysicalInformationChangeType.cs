/*
 * Change kinds with implicit values 0 to 2, so reordering the members changes their numbers.
 */
namespace Weltezo.Acw.Titan
{
  public enum PhysicalInformationChangeType
  {
    Created, Deleted, Updated
  }
}
