using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Telranex.Tools
{
    public static class DebugUtils
    {
        /// <summary>
        /// The object's name, active state and layer, and each component with its serialized fields;
        /// references to other objects are written as their names.
        /// </summary>
        public static string ToJson(GameObject gameObject)
        {
            using var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream))
            {
                writer.WriteStartObject();
                writer.WriteString("name", gameObject.name);
                writer.WriteBoolean("activeSelf", gameObject.activeSelf);
                writer.WriteNumber("layer", gameObject.layer);
                writer.WriteStartArray("components");
                foreach (var component in gameObject.GetComponents<Component>())
                {
                    writer.WriteStartObject();
                    writer.WriteString("type", component.GetType().Name);
                    for (var type = component.GetType(); type != null && type != typeof(Object); type = type.BaseType)
                    {
                        foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            if (field.IsPublic ? field.IsDefined(typeof(NonSerializedAttribute), false) : !field.IsDefined(typeof(SerializeField), true))
                            {
                                continue;
                            }

                            var value = field.GetValue(component);
                            writer.WriteString(field.Name, value is Object obj ? (obj != null ? obj.name : null) : Convert.ToString(value));
                        }
                    }
                    writer.WriteEndObject();
                }
                writer.WriteEndArray();
                writer.WriteEndObject();
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }
    }
}
