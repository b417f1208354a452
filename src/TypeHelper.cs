/*
 * Reflection helpers for reading custom attributes, mapping CLR types to C# keyword names and then
 * to SqlDbType values, testing assignability and generic definitions, creating objects, and
 * invoking members by name. InvokeMember does most of the work: it turns a name, a target and
 * restriction flags into the BindingFlags that Type.InvokeMember needs, and it picks constructor,
 * event, field, property or method by what the type declares. GetSqlDbType switches on
 * GetPrimitiveName's output, so the two switches must stay in step.
 */
using Microsoft.CSharp.RuntimeBinder;
using jalneLin.Filing.CommonLayer.Core.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace jalneLin.Filing.CommonLayer.Core
{
    public static class TypeHelper
    {
        /// <summary>
        /// Only public members are searched and only the first one with that name is checked, so
        /// among overloads just one counts; an unknown name makes First throw.
        /// </summary>
        public static T GetCustomAttribute<T>(this Type type, string memberName)
            where T : Attribute
        {
            return type.GetMember(memberName).First().GetCustomAttribute<T>();
        }

        public static T GetCustomAttribute<T>(this MemberInfo memberInfo)
            where T : Attribute
        {
            // Returns null when the attribute is absent and throws when more than one is applied.
            return (T)Attribute.GetCustomAttribute(memberInfo, typeof(T));
        }

        public static string GetPrimitiveName(this Type type)
        {
            // Matches on the simple type name only, so a generic like int? (Name Nullable`1) falls
            // through to default unchanged.
            switch (type.Name.ToLower())
            {
                case "boolean": return "bool";
                case "byte": return "byte";
                case "int16": return "short";
                case "int32": return "int";
                case "int64": return "long";
                case "decimal": return "decimal";
                case "single": return "float";
                case "double": return "double";
                case "char": return "char";
                case "string": return "string";
                default: return type.Name;
            }
        }

        public static SqlDbType GetSqlDbType(this Type type)
        {
            switch (type.GetPrimitiveName().ToLower())
            {
                case "bool": return SqlDbType.Bit;
                case "short": return SqlDbType.SmallInt;
                case "int": return SqlDbType.Int;
                case "long": return SqlDbType.BigInt;
                case "decimal": return SqlDbType.Decimal;
                case "byte": return SqlDbType.TinyInt;
                case "float": return SqlDbType.Real;
                // CLR double maps to SQL Float and CLR float to Real, pairing the 8-byte and
                // 4-byte types.
                case "double": return SqlDbType.Float;
                // DateTime has no case above, so its name is lowercased to datetime and matches
                // here.
                case "datetime": return SqlDbType.DateTime;
                // Unlisted names fall here, so int? (Nullable`1) and Guid both map to VarChar.
                case "string": default: return SqlDbType.VarChar;
            }
        }

        public static bool IsExtendsOrImplements(this Type type, Type masterType)
        {
            // Argument order matters: this is true when type can be assigned to a masterType
            // variable, e.g. List<int> with IEnumerable<int>.
            return masterType.IsAssignableFrom(type);
        }

        public static bool IsOfGenericTypeDefinition(this Type type, Type genericTypeDefinition)
        {
            return type.IsOfGenericTypeDefinition(genericTypeDefinition, false);
        }

        public static bool IsOfGenericTypeDefinition(this Type type, Type genericTypeDefinition, bool extensive)
        {
            if (!extensive)
            {
                // The shallow check looks only at type itself: List<int> against List<> is true
                // but against IEnumerable<> is false, while the extensive check also searches
                // interfaces and base types.
                return type.IsGenericType && type.GetGenericTypeDefinition() == genericTypeDefinition;
            }

            return type.FindGenericTypeImplementation(genericTypeDefinition) != null;
        }

        /// <summary>
        /// Breadth-first search over the type, all its interfaces and its base classes, returning
        /// the first constructed type whose definition matches, or null. For class Foo :
        /// List&lt;int&gt; searched for List&lt;&gt;, the interfaces and Foo fail, Foo's base
        /// List&lt;int&gt; is queued and matches.
        /// </summary>
        public static Type FindGenericTypeImplementation(this Type type, Type genericTypeDefinition)
        {
            // A closed or non-generic type can never be a definition to match, so null is returned
            // at once.
            if (!genericTypeDefinition.IsGenericTypeDefinition)
            {
                return null;
            }

            // Interfaces are checked before the type itself and base classes after it, so an
            // interface match wins over a base-class match.
            var subjects = new Queue<Type>(type.GetInterfaces().Concat(type));
            while (subjects.Count > 0)
            {
                var subject = subjects.Dequeue();

                if (subject.IsOfGenericTypeDefinition(genericTypeDefinition))
                {
                    return subject;
                }

                if (subject.BaseType != null)
                {
                    subjects.Enqueue(subject.BaseType);
                }
            }

            return null;
        }

        public static object CreateInstance(this Type type)
        {
            // No constructor runs, so every field holds its default value and field initializers
            // have not run.
            return FormatterServices.GetUninitializedObject(type);
        }

        public static object InvokeConstructor(this Type type, params object[] arguments)
        {
            return type.InvokeConstructor(BindingFlags.Default, arguments);
        }

        public static object InvokeConstructor(this Type type, BindingFlags restrictions, params object[] arguments)
        {
            // An empty member name is what InvokeMember treats as a constructor call.
            return type.InvokeMember(string.Empty, null, restrictions, arguments);
        }

        public static object InvokeMember(this Type type, string memberName, object target, params object[] arguments)
        {
            return type.InvokeMember(memberName, target, BindingFlags.Default, arguments);
        }

        public static object InvokeMember(this Type type, string memberName, object target, BindingFlags restrictions, params object[] arguments)
        {
            var isConstructor = memberName.IsNullOrEmpty();
            // A named member with a null target is treated as static.
            var isStatic = !isConstructor && target == null;

            if (isConstructor && target != null)
            {
                throw new Exception("The memberName must be defined if the target is not null.  If this is a constructor then target should be null.");
            }

            if (isConstructor && restrictions.HasFlag(BindingFlags.Static))
            {
                throw new Exception("Cannot invoke a static member if the memberName is null or empty.");
            }

            if (isStatic && restrictions.HasFlag(BindingFlags.Instance))
            {
                throw new Exception("Cannot invoke an instance member if target is null.");
            }

            // Starts from every visibility, both static and instance, so BindingFlags.Default
            // narrows nothing.
            var bindingFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

            if (restrictions.HasFlag(BindingFlags.DeclaredOnly))
            {
                bindingFlags = bindingFlags.AddFlag(BindingFlags.DeclaredOnly);
            }

            // Each pair narrows only when one side is given alone; giving both or neither keeps
            // both, e.g. Public alone removes NonPublic.
            if (restrictions.HasFlag(BindingFlags.Static) && !restrictions.HasFlag(BindingFlags.Instance))
            {
                bindingFlags = bindingFlags.RemoveFlag(BindingFlags.Instance);
            }

            if (restrictions.HasFlag(BindingFlags.Instance) && !restrictions.HasFlag(BindingFlags.Static))
            {
                bindingFlags = bindingFlags.RemoveFlag(BindingFlags.Static);
            }

            if (restrictions.HasFlag(BindingFlags.Public) && !restrictions.HasFlag(BindingFlags.NonPublic))
            {
                bindingFlags = bindingFlags.RemoveFlag(BindingFlags.NonPublic);
            }

            if (restrictions.HasFlag(BindingFlags.NonPublic) && !restrictions.HasFlag(BindingFlags.Public))
            {
                bindingFlags = bindingFlags.RemoveFlag(BindingFlags.Public);
            }

            if (isConstructor)
            {
                // CreateInstance makes Type.InvokeMember run the constructor that fits the
                // arguments.
                bindingFlags = bindingFlags.AddFlag(BindingFlags.CreateInstance);
            }
            else if (type.GetEvent(memberName, bindingFlags) != null)
            {
                // The delegate is read from the field named like the event on its declaring type,
                // the field that holds a field-like event's subscribers.
                var eventDelegate = (MulticastDelegate)type.GetEvent(memberName, bindingFlags).DeclaringType.GetField(memberName, bindingFlags).GetValue(target);
                if (eventDelegate != null)
                {
                    foreach (var handler in eventDelegate.GetInvocationList())
                    {
                        // Every handler gets the same arguments; with no subscribers nothing runs
                        // and null is returned.
                        handler.Method.Invoke(handler.Target, arguments);
                    }
                }
                return null;
            }
            else if (type.GetField(memberName, bindingFlags) != null)
            {
                // Arguments mean a write and none mean a read, so ("Count", obj) gets the value
                // while ("Count", obj, 5) sets it to 5.
                bindingFlags = bindingFlags.AddFlag(arguments.Any() ? BindingFlags.SetField : BindingFlags.GetField);
            }
            else if (type.GetProperty(memberName, bindingFlags) != null)
            {
                bindingFlags = bindingFlags.AddFlag(arguments.Any() ? BindingFlags.SetProperty : BindingFlags.GetProperty);
            }
            else if (type.GetMethods(bindingFlags).Any(methodInfo => methodInfo.Name == memberName))
            {
                bindingFlags = bindingFlags.AddFlag(BindingFlags.InvokeMethod);
            }
            else
            {
                throw new Exception("Could not find a field, property, method, or event with the given name and restrictions");
            }

            // A null binder lets the default binder choose among candidates.
            return type.InvokeMember(memberName, bindingFlags, null, target, arguments);
        }





    }
}
