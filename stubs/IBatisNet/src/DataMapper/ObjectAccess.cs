// Stand-in for the IBatisNet library (IBatisNet.DataMapper), written from this project's calls.
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Reflection;

namespace IBatisNet.DataMapper
{
    /// <summary>
    /// Reads parameter values from, and writes result columns into, plain objects by member name.
    /// </summary>
    internal static class ObjectAccess
    {
        private const BindingFlags Flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;

        public static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(Guid)
                   || type == typeof(DateTime) || type == typeof(decimal) || type == typeof(TimeSpan);
        }

        public static object GetValue(object parameter, string path)
        {
            if (parameter == null)
            {
                throw new DataMapperException("The statement needs a parameter object for #" + path + "#.");
            }
            var dictionary = parameter as IDictionary;
            if (dictionary != null)
            {
                if (!dictionary.Contains(path))
                {
                    throw new DataMapperException("The parameter dictionary has no key " + path + ".");
                }
                return dictionary[path];
            }
            if (IsSimple(parameter.GetType()))
            {
                return parameter;
            }

            object current = parameter;
            foreach (string part in path.Split('.'))
            {
                if (current == null)
                {
                    return null;
                }
                Type type = current.GetType();
                PropertyInfo property = type.GetProperty(part, Flags);
                if (property != null && property.GetIndexParameters().Length == 0)
                {
                    current = property.GetValue(current, null);
                    continue;
                }
                FieldInfo field = type.GetField(part, Flags);
                if (field == null)
                {
                    throw new DataMapperException(type.Name + " has no member " + part + " (#" + path + "#).");
                }
                current = field.GetValue(current);
            }
            return current;
        }

        public static object ToDbValue(object value)
        {
            if (value == null)
            {
                return DBNull.Value;
            }
            if (value is Guid)
            {
                return value.ToString();
            }
            if (value is Enum)
            {
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }
            return value;
        }

        public static T ReadRow<T>(IDataRecord record)
        {
            Type type = typeof(T);
            if (IsSimple(type))
            {
                object value = record.GetValue(0);
                return value is DBNull ? default(T) : (T)ConvertTo(value, type);
            }

            object result = Activator.CreateInstance(type);
            for (int i = 0; i < record.FieldCount; i++)
            {
                object value = record.GetValue(i);
                if (!(value is DBNull))
                {
                    SetValue(result, record.GetName(i), value);
                }
            }
            return (T)result;
        }

        /// <summary>
        /// Walks a dotted column name, creating nested objects on the way. Columns that name no
        /// member are ignored.
        /// </summary>
        private static void SetValue(object target, string path, object value)
        {
            string[] parts = path.Split('.');
            object current = target;
            for (int i = 0; i < parts.Length - 1; i++)
            {
                PropertyInfo property = current.GetType().GetProperty(parts[i], Flags);
                if (property == null || property.PropertyType.IsValueType)
                {
                    return;
                }
                object next = property.GetValue(current, null);
                if (next == null)
                {
                    next = Activator.CreateInstance(property.PropertyType);
                    property.SetValue(current, next, null);
                }
                current = next;
            }

            string last = parts[parts.Length - 1];
            PropertyInfo leaf = current.GetType().GetProperty(last, Flags);
            if (leaf != null && leaf.CanWrite && leaf.GetIndexParameters().Length == 0)
            {
                leaf.SetValue(current, ConvertTo(value, leaf.PropertyType), null);
                return;
            }
            FieldInfo field = current.GetType().GetField(last, Flags);
            if (field != null && !field.IsInitOnly)
            {
                field.SetValue(current, ConvertTo(value, field.FieldType));
            }
        }

        private static object ConvertTo(object value, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type == typeof(Guid))
            {
                var bytes = value as byte[];
                return bytes != null ? new Guid(bytes) : Guid.Parse(value.ToString());
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            if (type == typeof(string))
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
