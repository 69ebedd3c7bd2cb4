/*
 * Copies the primitive, enum and string property values of one object into the properties of the
 * same name on another (any setter, public or private, whose type takes the value). DateTime
 * properties are views of the stored timestamps (Sensor.LocalPouringTime) and are not copied: an
 * unset one reads DateTime.MinValue, which does not convert back to 0.
 */
namespace Core.Utility
{
    using System;
    using System.Reflection;

    public static class VersusTool<T1, T2>
    {
        const BindingFlags Flags = BindingFlags.Public | BindingFlags.Instance;

        public static void CopyPrimitiveFields(T1 source, T2 target)
        {
            foreach (var from in typeof(T1).GetProperties(Flags))
            {
                var type = Nullable.GetUnderlyingType(from.PropertyType) ?? from.PropertyType;
                if (!from.CanRead || from.GetIndexParameters().Length > 0 || !(type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)))
                {
                    continue;
                }
                var to = typeof(T2).GetProperty(from.Name, Flags);
                var setter = to?.DeclaringType.GetProperty(to.Name, Flags).GetSetMethod(true);
                if (setter != null && to.PropertyType.IsAssignableFrom(from.PropertyType))
                {
                    setter.Invoke(target, new[] { from.GetValue(source) });
                }
            }
        }
    }
}
