using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Weltezo.Titan.PixelMapper.Info
{
    /// <summary>
    /// Makes effect-tree items from their type names: every non-abstract EffectInfoBase with a
    /// parameterless constructor and a public ItemTypeId constant, in this assembly.
    /// </summary>
    public static class EffectInfoFactory
    {
        static readonly Lazy<Dictionary<string, Type>> types = new Lazy<Dictionary<string, Type>>(() =>
            LoadableTypes()
                .Where(IsInfoType)
                .Select(t => new { Type = t, Field = t.GetField("ItemTypeId", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly) })
                .Where(x => x.Field != null && x.Field.IsLiteral)
                .ToDictionary(x => (string)x.Field.GetRawConstantValue(), x => x.Type));

        /// <summary>
        /// The assembly's types that load here (types built on a framework the host lacks, such
        /// as WPF under Mono, are skipped here and in IsInfoType).
        /// </summary>
        static IEnumerable<Type> LoadableTypes()
        {
            try
            {
                return typeof(EffectInfoBase).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        static bool IsInfoType(Type type)
        {
            try
            {
                return typeof(EffectInfoBase).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null;
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }

        /// <summary>
        /// A new item of the named type; an unknown name throws KeyNotFoundException.
        /// </summary>
        public static EffectInfoBase CreateInfoObject(string typeId)
        {
            return (EffectInfoBase)Activator.CreateInstance(types.Value[typeId]);
        }

        /// <summary>
        /// A copy of the item and its children, made by type name and synced from the source.
        /// </summary>
        public static T Clone<T>(T source) where T : EffectInfoBase
        {
            if (source == null)
                return null;

            var copy = (T)CreateInfoObject(source.TypeId);
            copy.Sync(source, CreateInfoObject);
            copy.Path = source.Path;
            return copy;
        }
    }
}
