/*
 * Turns object graphs into Newtonsoft JTokens and back by reflection, with hooks looked up per
 * type. serilizerAll tries, in order, an exact-type writer, a writer for the generic type
 * definition, a JToken passed through, a plain JSON value, an array, and last a JObject of public
 * fields and get/set properties. deserilizerAll keeps the same order after it may swap the
 * requested type for the class named under "$type". The four maps are static and shared by every
 * instance. An instance holds only the target that decides which members of SetDefultIgnore
 * classes are written. Both methods recurse through the map entries, so a collection's items pass
 * back through the full choice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RALVORIAStandalone.Core.ClientMessage
{
    /// <summary>
    /// On a class, its fields are skipped unless marked NotIgnore for the serializer's target.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SetDefultIgnore : Attribute
    {
    }

    /// <summary>
    /// Keeps the member for the given targets; with no targets, for every target.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class NotIgnore : Attribute
    {
        public SerilizingIgnoreTag[] tags;

        public NotIgnore(params SerilizingIgnoreTag[] tags)
        {
            this.tags = tags;
        }
    }

    /// <summary>
    /// Writes objects to JToken and back. Public fields and public get/set properties are written
    /// by name; an object whose class differs from the declared type carries it in "$type" (the
    /// full class name), so it comes back as the class that was sent. The maps hold writers and
    /// readers by exact type, and by generic type definition for collections; entities add
    /// themselves there from their static constructors.
    /// </summary>
    public class Serilizer
    {
        public const string TypeKey = "$type";

        /// <summary>
        /// The two generic maps are keyed by open definitions such as List&lt;&gt; and receive the
        /// closed runtime type as their third argument. The exact maps are checked first, so an
        /// exact entry for List&lt;int&gt; wins over the List&lt;&gt; entry.
        /// </summary>
        public static Dictionary<Type, Func<Serilizer, object, Type, JToken>> serilizerGenericMap = new Dictionary<Type, Func<Serilizer, object, Type, JToken>>();
        public static Dictionary<Type, Func<Serilizer, JToken, Type, object>> deserilizerGenericMap = new Dictionary<Type, Func<Serilizer, JToken, Type, object>>();
        public static Dictionary<Type, Func<Serilizer, object, JToken>> serilizerMap = new Dictionary<Type, Func<Serilizer, object, JToken>>();
        public static Dictionary<Type, Func<Serilizer, JToken, object>> deserilizerMap = new Dictionary<Type, Func<Serilizer, JToken, object>>();

        private static JsonSerializer json = JsonSerializer.Create();

        static Serilizer()
        {
            // One writer serves both List and HashSet. Items are written with the item type
            // argument as their declared type, so in a List<Base> a Derived item gains "$type" and
            // a Base item does not.
            serilizerGenericMap[typeof(List<>)] = serilizerGenericMap[typeof(HashSet<>)] = (s, data, type) =>
            {
                var ret = new JArray();
                foreach (var k in (IEnumerable)data)
                    ret.Add(s.serilizerAll(k, type.GetGenericArguments()[0]));
                return ret;
            };
            // Reading builds the collection with its parameterless constructor and calls its
            // one-argument Add through reflection for each array item. For a HashSet, an item
            // equal to one already added is dropped by Add.
            deserilizerGenericMap[typeof(List<>)] = deserilizerGenericMap[typeof(HashSet<>)] = (s, data, type) =>
            {
                var item = type.GetGenericArguments()[0];
                var ret = Activator.CreateInstance(type);
                var add = type.GetMethod("Add", new[] { item });
                foreach (var k in data)
                    add.Invoke(ret, new[] { s.deserilizerAll(k, item) });
                return ret;
            };
            // Keys become JSON property names through invariant-culture strings, so an int key
            // 1500 is written "1500" whatever the current culture. Two keys that print the same
            // leave only the later value.
            serilizerGenericMap[typeof(Dictionary<,>)] = (s, data, type) =>
            {
                var ret = new JObject();
                foreach (DictionaryEntry k in (IDictionary)data)
                    ret[Convert.ToString(k.Key, System.Globalization.CultureInfo.InvariantCulture)] = s.serilizerAll(k.Value, type.GetGenericArguments()[1]);
                return ret;
            };
            // Each property name is wrapped as a string JValue and converted to the key type with
            // the default serializer, so "1500" comes back as the int 1500 for a Dictionary<int,
            // T>.
            deserilizerGenericMap[typeof(Dictionary<,>)] = (s, data, type) =>
            {
                var args = type.GetGenericArguments();
                var ret = (IDictionary)Activator.CreateInstance(type);
                foreach (var k in (JObject)data)
                    ret[new JValue(k.Key).ToObject(args[0], json)] = s.deserilizerAll(k.Value, args[1]);
                return ret;
            };
        }

        /// <summary>
        /// The target whose NotIgnore marks are honoured; 0 keeps every member.
        /// </summary>
        public SerilizingIgnoreTag target;

        /// <summary>
        /// With the default 0, ignored never drops anything.
        /// </summary>
        public Serilizer(SerilizingIgnoreTag target = 0)
        {
            this.target = target;
        }

        /// <summary>
        /// Nullable types are unwrapped first, so int? and DateTime? count as plain values.
        /// </summary>
        private static bool isValue(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime);
        }

        /// <summary>
        /// Only members of a class that carries SetDefultIgnore are filtered; inherit true also
        /// accepts the mark from a base class. The check uses the member's declaring class, so a
        /// field declared in an unmarked base stays even when the derived class is marked. A member
        /// is kept when its NotIgnore has no tags or lists the current target: NotIgnore(CLIENT)
        /// survives under CLIENT and is dropped under any other nonzero target.
        /// </summary>
        private bool ignored(MemberInfo m)
        {
            if (target == 0 || !m.DeclaringType.IsDefined(typeof(SetDefultIgnore), true))
                return false;
            var n = m.GetCustomAttribute<NotIgnore>();
            return n == null || (n.tags.Length > 0 && Array.IndexOf(n.tags, target) < 0);
        }

        /// <summary>
        /// Indexers are left out, as are properties without both a public getter and a public
        /// setter, so that every property written can also be set when read.
        /// </summary>
        private static IEnumerable<PropertyInfo> properties(Type type)
        {
            foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                if (p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null && p.GetSetMethod() != null)
                    yield return p;
        }

        /// <summary>
        /// type is the declared type of the slot being written. It decides only whether "$type" is
        /// added, while the runtime type chooses the writer.
        /// </summary>
        public JToken serilizerAll(object data, Type type)
        {
            if (data == null)
                return JValue.CreateNull();
            var t = data.GetType();
            // The lookup uses the exact runtime type, so a writer registered for a base class is
            // not used for its subclasses.
            if (serilizerMap.TryGetValue(t, out var f))
                return f(this, data);
            if (t.IsGenericType && serilizerGenericMap.TryGetValue(t.GetGenericTypeDefinition(), out var g))
                return g(this, data, t);
            if (data is JToken)
                return (JToken)data;
            // The default JsonSerializer writes enums as their numbers and DateTime values as ISO
            // 8601 text.
            if (isValue(t))
                return JToken.FromObject(data, json);
            if (t.IsArray)
            {
                var a = new JArray();
                foreach (var k in (Array)data)
                    a.Add(serilizerAll(k, t.GetElementType()));
                return a;
            }
            var ret = new JObject();
            // A field declared as object that holds a Foo writes "$type" with Foo's full name,
            // while a Foo in a field declared Foo writes none. A null type always adds it.
            if (t != type)
                ret[TypeKey] = t.FullName;
            // Fields are written before properties, each under its member name and with its own
            // declared type passed on.
            foreach (var k in t.GetFields(BindingFlags.Public | BindingFlags.Instance))
                if (!ignored(k))
                    ret[k.Name] = serilizerAll(k.GetValue(data), k.FieldType);
            foreach (var k in properties(t))
                if (!ignored(k))
                    ret[k.Name] = serilizerAll(k.GetValue(data), k.PropertyType);
            return ret;
        }

        /// <summary>
        /// type is the expected type. A JSON null, or no token at all, gives null.
        /// </summary>
        public object deserilizerAll(JToken data, Type type)
        {
            if (data == null || data.Type == JTokenType.Null)
                return null;
            var o = data as JObject;
            // The named class replaces type only when it is found among the loaded assemblies and
            // is assignable to type. Otherwise the name is ignored and type stays.
            if (o != null && o[TypeKey] != null)
            {
                var t = findType((string)o[TypeKey]);
                if (t != null && type.IsAssignableFrom(t))
                    type = t;
            }
            // A class adds its entries to the maps in its static constructor, which may not have run yet.
            RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            if (deserilizerMap.TryGetValue(type, out var f))
                return f(this, data);
            if (type.IsGenericType && deserilizerGenericMap.TryGetValue(type.GetGenericTypeDefinition(), out var g))
                return g(this, data, type);
            // A JToken target gets the token itself, not a copy.
            if (typeof(JToken).IsAssignableFrom(type))
                return data;
            if (isValue(type))
                return data.ToObject(type, json);
            if (type.IsArray)
            {
                // The token must be a JArray here; the array is sized to its count and each item
                // is read with the element type.
                var a = Array.CreateInstance(type.GetElementType(), ((JArray)data).Count);
                for (int i = 0; i < a.Length; i++)
                    a.SetValue(deserilizerAll(data[i], type.GetElementType()), i);
                return a;
            }
            // nonPublic true lets classes with a private parameterless constructor be built.
            // Members absent from the JSON keep the values the constructor gave them. Members that
            // ignored would drop on writing are still read when present, since reading never
            // consults target. o is null when the token is not an object, and the read then throws
            // at TryGetValue.
            var ret = Activator.CreateInstance(type, true);
            foreach (var k in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                if (o.TryGetValue(k.Name, out var v))
                    k.SetValue(ret, deserilizerAll(v, k.FieldType));
            foreach (var k in properties(type))
                if (o.TryGetValue(k.Name, out var v))
                    k.SetValue(ret, deserilizerAll(v, k.PropertyType));
            return ret;
        }

        /// <summary>
        /// Assemblies are searched in the order GetAssemblies returns them, and the first match
        /// wins. Only assemblies already loaded are seen, and nested classes match through the '+'
        /// that FullName uses.
        /// </summary>
        private static Type findType(string name)
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                var t = a.GetType(name);
                if (t != null)
                    return t;
            }
            return null;
        }
    }

    /// <summary>
    /// The Serilizer that writes for the client; Client and DataContainer use it.
    /// </summary>
    public static class ClientSerilizer
    {
        /// <summary>
        /// One instance is shared by the whole process and filters by the CLIENT target; its calls
        /// share nothing but that target and the static maps.
        /// </summary>
        private static Serilizer instance = new Serilizer(SerilizingIgnoreTag.CLIENT);

        public static JToken serilizerAll(object data, Type type)
        {
            return instance.serilizerAll(data, type);
        }

        public static object deserilizerAll(JToken data, Type type)
        {
            return instance.deserilizerAll(data, type);
        }
    }
}
