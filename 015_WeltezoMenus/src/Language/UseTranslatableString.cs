/*
 * Attribute that tags classes, methods, properties or fields with a context and invariant text
 * meant for translation, together with a reflection scan that collects every such tag.
 * GetInvariants visits each type in each loaded assembly and all of its public and non-public,
 * instance and static members, then flattens the attributes found into one sequence.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Weltezo.Menus.Language {
  /// <summary>
  /// AllowMultiple lets one member carry several strings, and Inherited = false keeps tags on the
  /// element that declares them.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Class |
                         System.AttributeTargets.Method |
                         System.AttributeTargets.Property |
                         System.AttributeTargets.Field,
                         AllowMultiple = true,
                         Inherited = false)]
  public class UseTranslatableString : System.Attribute
  {
      public string Invariant;
      public string Context;

      public UseTranslatableString(string context, string invariant)
      {
          this.Context = context;
          this.Invariant = invariant;
      }

      /// <summary>
      /// Scans every loaded assembly, so marks in assemblies not yet loaded are missed; an assembly
      /// whose types cannot all be loaded contributes only the types that do load.
      /// </summary>
      public static IEnumerable<UseTranslatableString> GetInvariants() {
        var resultSet = new List<IEnumerable<UseTranslatableString>>();
        // Only non-empty attribute sets are kept, and they are flattened into one sequence at the
        // end.
        System.Action<MemberInfo> inspectAttribute = (MemberInfo info) => {
          var attributes = info.GetCustomAttributes<UseTranslatableString>();
          if (attributes.Any()) {
            resultSet.Add(attributes);
          }
        };

        foreach (var assembly in System.AppDomain.CurrentDomain.GetAssemblies()) {
          foreach (var type in GetLoadableTypes(assembly)) {
            inspectAttribute(type);
            var binding = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
            foreach (var member in type.GetMembers(binding)) {
              inspectAttribute(member);
            }
          }
        }

        return resultSet.SelectMany(x => x);
      }

      private static IEnumerable<System.Type> GetLoadableTypes(Assembly assembly) {
        try {
          return assembly.GetTypes();
        } catch (ReflectionTypeLoadException e) {
          // Types that failed to load appear as null entries in Types and are dropped here, so the
          // scan continues past them.
          return e.Types.Where(t => t != null);
        }
      }
  }
}
