/*
 * Builds untyped delegates that read or write a field or property described by reflection info, so
 * callers avoid reflection on every call. Each Expression-based method compiles a lambda that
 * casts the object target to the declaring type and moves the value through object. GetFeildIl
 * emits the same field getter directly as IL. DbPropertySchema gets its accessors from GetProperty
 * and SetProperty.
 */
using System;
using System.Text;
using System.Linq.Expressions;
using System.Reflection.Emit;
using System.Reflection;

namespace Weltezo.Data.DbProperties
{
    class TypeUtility
    {
        public static Func<object, object> GetField(FieldInfo fi)
        {
            var target_Parameter = Expression.Parameter(typeof(object), "source");

            // Compile runs once here, and each later call of the delegate costs about one direct
            // member read. A target of the wrong type throws InvalidCastException when the
            // delegate runs.
            return
                Expression.Lambda<Func<object, object>>(
                  Expression.Convert(
                    Expression.Field(
                      Expression.Convert(target_Parameter, fi.DeclaringType), fi),
                        typeof(object)), target_Parameter).Compile();
        }

        public static Func<object, object> GetProperty(PropertyInfo pi)
        {
            var target_Parameter = Expression.Parameter(typeof(object), "source");

            return
                Expression.Lambda<Func<object, object>>(
                  Expression.Convert(
                    Expression.Property(
                      Expression.Convert(target_Parameter, pi.DeclaringType), pi),
                        typeof(object)), target_Parameter).Compile();
        }


        public static Action<object, object> SetField(FieldInfo fi)
        {
            var target_Parameter = Expression.Parameter(typeof(object), "source");
            var value_Parameter = Expression.Parameter(typeof(object), "value");

            // The value is converted to the field type. A null value for a value-type field throws
            // NullReferenceException when the delegate runs, and a boxed long given to an int
            // field throws InvalidCastException.
            return
                Expression.Lambda<Action<object, object>>(
                  Expression.Assign(
                    Expression.Field(
                      Expression.Convert(target_Parameter, fi.DeclaringType), fi),
                    Expression.Convert(value_Parameter, fi.FieldType)),
                    target_Parameter, value_Parameter).Compile();
        }

        public static Action<object, object> SetProperty(PropertyInfo pi)
        {
            var target_Parameter = Expression.Parameter(typeof(object), "source");
            var value_Parameter = Expression.Parameter(typeof(object), "value");

            return
                Expression.Lambda<Action<object, object>>(
                  Expression.Assign(
                    Expression.Property(
                      Expression.Convert(target_Parameter, pi.DeclaringType), pi),
                    Expression.Convert(value_Parameter, pi.PropertyType)),
                    target_Parameter, value_Parameter).Compile();
        }

        public static Func<object, object> GetFeildIl(FieldInfo fi)
        {
            var typeId = fi.Name;
            // Making fi.DeclaringType the owner ties the dynamic method to that type, which lets
            // the emitted IL read its private fields.
            var dm = new DynamicMethod("Get" + typeId, typeof(object), new Type[] { typeof(object) }, fi.DeclaringType);
            var generator = dm.GetILGenerator();
            generator.Emit(OpCodes.Ldarg_0);
            generator.Emit(OpCodes.Ldfld, fi);
            // Box wraps a value-type field in an object, and it has no effect on a reference-type
            // field.
            generator.Emit(OpCodes.Box, fi.FieldType);
            generator.Emit(OpCodes.Ret);
            return (Func<object, object>)dm.CreateDelegate(typeof(Func<object, object>));
        }
    }
}
