// Stand-in for the Unity engine: value types, attributes, Mathf and JsonUtility that the scripts use.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Only what the scripts use exists here: the vectors and Color have none of Unity's operators
    /// or helpers, Random and Assert are empty, and Header and Min drop their arguments, which
    /// Unity keeps on the attribute.
    /// </summary>
    public record struct Vector2(float x, float y);
    public record struct Vector3(float x, float y, float z);
    public record struct Vector4(float x, float y, float z, float w);
    public record struct Color(float r, float g, float b, float a = 1f);

    public static class Mathf
    {
        public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);
        public static float Pow(float f, float p) => MathF.Pow(f, p);
        public static int CeilToInt(float f) => (int)MathF.Ceiling(f);
    }

    public class SerializeField : Attribute { }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class MinAttribute : Attribute
    {
        public MinAttribute(float min) { }
    }

    public class RangeAttribute : Attribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) => (this.min, this.max) = (min, max);
    }

    public static class Random { }

    /// <summary>Unity's rule over Newtonsoft.Json: public and [SerializeField] fields only.</summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings Settings = new() { ContractResolver = new FieldsOnly() };

        public static string ToJson(object obj, bool prettyPrint) =>
            JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, Settings);

        private class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type) =>
                type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField))).Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization serialization)
            {
                var property = base.CreateProperty(member, serialization);
                property.Readable = property.Writable = true;
                return property;
            }
        }
    }
}

namespace UnityEngine.Assertions
{
    public static class Assert { }
}
