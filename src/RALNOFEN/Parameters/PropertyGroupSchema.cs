/*
 * Turns a group class's attributed properties into an ordered, cached list of GroupMember
 * descriptors, and maps group classes to and from the names they are saved under. GetMembers
 * builds each type's list once through BuildMembers. BuildMembers walks the inheritance chain,
 * sorts each property into a kind with BuildMember, and then gives choice members unique keys in
 * AssignChoiceKeys before sorting by Order. GetTypeName and FindType are the two directions of the
 * saved "Type" name: a class is written under its choice-title key or class name, and read back by
 * trying the key, then the title, then the class name. CreateList and Construct make empty lists
 * and groups by reflection.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// Reads (and caches) the attributed members of property group classes.
    /// </summary>
    internal static class PropertyGroupSchema
    {
        public const string TypeKey = "Type";

        /// <summary>
        /// DeclaredOnly makes each class in the chain report only its own properties, which lets
        /// BuildMembers order them base first; NonPublic also picks up private attributed
        /// properties.
        /// </summary>
        private const BindingFlags DeclaredInstance =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// Each group class gets one member list, shared by every caller for that type.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, IReadOnlyList<GroupMember>> membersCache =
            new ConcurrentDictionary<Type, IReadOnlyList<GroupMember>>();

        public static IReadOnlyList<GroupMember> GetMembers(Type type)
        {
            // Under contention BuildMembers may run more than once for a type, but GetOrAdd hands
            // all callers the single stored list, so BuildMembers must have no side effects.
            return membersCache.GetOrAdd(type, BuildMembers);
        }

        /// <summary>The class's field display of that name; the most derived class's wins.</summary>
        public static FieldDisplayAttribute GetDisplay(Type type, string fieldName)
        {
            // Attributes are read with inherit false so each class level is checked once; the
            // first match, nearest the given class, is returned, and null comes back when no level
            // declares that field name.
            for (Type current = type; current != null && current != typeof(object); current = current.BaseType)
            {
                foreach (FieldDisplayAttribute display in current.GetCustomAttributes(typeof(FieldDisplayAttribute), false))
                {
                    if (display.fieldName == fieldName)
                    {
                        return display;
                    }
                }
            }
            return null;
        }

        public static PropertyChoiceTitleAttribute GetChoiceTitle(Type type)
        {
            // Inherit false means a subclass without its own choice title does not take its base's
            // title, so it is saved and matched under its own class name.
            return type.GetCustomAttribute<PropertyChoiceTitleAttribute>(false);
        }

        public static bool IsTaskGroupRoot(IPropertyGroup group)
        {
            // Unlike GetChoiceTitle this inherits, so subclasses of a terminator-marked class
            // count as roots too.
            return group.GetType().GetCustomAttribute<TaskGroupTerminatorAttribute>(true) != null;
        }

        /// <summary>The name a group class is saved under as its slot's "Type".</summary>
        public static string GetTypeName(Type type)
        {
            PropertyChoiceTitleAttribute title = GetChoiceTitle(type);
            // For example, a class titled ("Tone") with no serialization string is saved as
            // "Tone"; an untitled class is saved under its bare Name, not its FullName.
            return title != null ? title.SerializationKey : type.Name;
        }

        /// <summary>The class among the candidates that a saved "Type" names (by serialization key, title or class name).</summary>
        public static Type FindType(IReadOnlyList<Type> candidates, string typeName)
        {
            // A missing or empty saved name matches no class.
            if (string.IsNullOrEmpty(typeName))
            {
                return null;
            }

            // Three passes in priority order, each taking the first candidate in list order, so a
            // key match anywhere in the list beats a title match that comes earlier in it.
            return candidates.FirstOrDefault(x => GetTypeName(x) == typeName)
                ?? candidates.FirstOrDefault(x => GetChoiceTitle(x)?.title == typeName)
                ?? candidates.FirstOrDefault(x => x.Name == typeName || x.FullName == typeName);
        }

        /// <summary>The element type of a list property's type (List&lt;T&gt;, T[] is not used).</summary>
        public static Type GetListItemType(Type listType)
        {
            // GetInterfaces does not list the type itself, so a property typed as IEnumerable<T>
            // is checked directly; for List<T> the implemented IEnumerable<T> gives T, and a
            // non-generic type gives object.
            Type enumerable = listType.IsGenericType && listType.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                ? listType
                : listType.GetInterfaces().FirstOrDefault(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerable != null ? enumerable.GetGenericArguments()[0] : typeof(object);
        }

        /// <summary>A new empty list for a list property.</summary>
        public static IList CreateList(Type listType)
        {
            // Interfaces such as IList<T> cannot be instantiated, so a List<T> of the element type
            // is made in their place; a concrete type is created through its parameterless
            // constructor and must implement IList, or the cast throws.
            if (listType.IsInterface || listType.IsAbstract)
            {
                return (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(GetListItemType(listType)));
            }
            return (IList)Activator.CreateInstance(listType);
        }

        public static IPropertyGroup Construct(Type type)
        {
            // Passing true lets a group class keep a non-public parameterless constructor.
            return (IPropertyGroup)Activator.CreateInstance(type, true);
        }

        private static IReadOnlyList<GroupMember> BuildMembers(Type type)
        {
            var chain = new List<Type>();
            for (Type current = type; current != null && current != typeof(object); current = current.BaseType)
            {
                chain.Add(current);
            }

            // Base classes first, each in declaration order; a property hidden or overridden lower down counts once.
            var properties = new List<PropertyInfo>();
            var seen = new HashSet<string>();
            foreach (Type declaring in chain)
            {
                var declared = declaring.GetProperties(DeclaredInstance)
                    .Where(x => x.GetIndexParameters().Length == 0 && seen.Add(x.Name))
                    .OrderBy(x => x.MetadataToken)
                    .ToList();
                // The chain runs from the most derived class up, and seen records each name at its
                // lowest declaration first. Prepending each level puts bases in front: for
                // Derived(C) : Base(A, B), the steps give [C], then [A, B, C].
                properties.InsertRange(0, declared);
            }

            // These names are collected before any member is built, so a key member knows whether
            // its field has a value property, even one declared in another class of the chain.
            var inputFieldNames = new HashSet<string>(properties
                .Select(x => x.GetCustomAttribute<DisplayInputFieldAttribute>(true))
                .Where(x => x != null)
                .Select(x => x.fieldName));

            var members = new List<GroupMember>();
            foreach (PropertyInfo property in properties)
            {
                GroupMember member = BuildMember(type, property, inputFieldNames);
                if (member != null)
                {
                    // Members without an ordering attribute get 0; OrderBy is stable, so equal
                    // orders keep the base-first declaration order and negative orders move ahead.
                    member.Order = property.GetCustomAttribute<OverrideDefaultOrderingAttribute>(true)?.order ?? 0;
                    members.Add(member);
                }
            }

            // Runs before the sort, so choices claim keys in declaration order and all non-choice
            // keys are already set.
            AssignChoiceKeys(members);
            return members.OrderBy(x => x.Order).ToList();
        }

        private static GroupMember BuildMember(Type type, PropertyInfo property, HashSet<string> inputFieldNames)
        {
            var member = new GroupMember
            {
                Property = property,
                KeySearchTerminator = property.GetCustomAttribute<KeySearchTerminatorAttribute>(true) != null
            };

            var selection = property.GetCustomAttribute<AppendSelectionAttribute>(true);
            var addition = property.GetCustomAttribute<AppendAdditionAttribute>(true);
            var list = property.GetCustomAttribute<PropertyGroupListAttribute>(true);
            var field = property.GetCustomAttribute<DisplayInputFieldAttribute>(true);
            var inputKey = property.GetCustomAttribute<DisplayInputFieldKeyAttribute>(true);
            var outputKey = property.GetCustomAttribute<DisplayOutputFieldKeyAttribute>(true);
            var output = property.GetCustomAttribute<OutputFieldAttribute>(true);
            var itemTitle = property.GetCustomAttribute<PropertyGroupItemTitleAttribute>(true);

            // The attributes are checked in this priority, so a property carrying several takes
            // the first kind matched; a property with none returns null and is left out.
            if (list != null || addition != null)
            {
                member.Kind = GroupMemberKind.List;
                // A property marked only with AppendAddition is saved under its property name.
                member.FieldName = list != null ? list.fieldName : property.Name;
                member.SerializationKey = member.FieldName;
                member.Types = addition?.types;
            }
            else if (selection != null)
            {
                // The choice's SerializationKey is left unset here; AssignChoiceKeys fills it in
                // once every member is known.
                member.Kind = GroupMemberKind.Choice;
                member.FieldName = property.Name;
                member.Types = selection.types;
            }
            else if (field != null)
            {
                member.Kind = GroupMemberKind.Field;
                member.FieldName = field.fieldName;
                member.SerializationKey = field.fieldName;
                member.Display = GetDisplay(type, field.fieldName);
            }
            else if (inputKey != null || outputKey != null)
            {
                // If both key attributes are present, the input key wins.
                member.Kind = inputKey != null ? GroupMemberKind.InputKey : GroupMemberKind.OutputKey;
                member.FieldName = inputKey != null ? inputKey.fieldName : outputKey.fieldName;
                // For example, an input field "Frequency" and an input key for "Frequency" save
                // the key as "FrequencyKey" and give it no display.
                if (inputFieldNames.Contains(member.FieldName))
                {
                    // The display belongs to the value; the key is saved beside it.
                    member.SerializationKey = member.FieldName + "Key";
                }
                else
                {
                    member.SerializationKey = member.FieldName;
                    member.Display = GetDisplay(type, member.FieldName);
                }
            }
            else if (output != null)
            {
                // Output members get no SerializationKey, so they reserve no name in
                // AssignChoiceKeys.
                member.Kind = GroupMemberKind.Output;
                member.FieldName = output.fieldName;
            }
            else if (itemTitle != null)
            {
                member.Kind = GroupMemberKind.ItemTitle;
                member.FieldName = itemTitle.fieldName;
                member.SerializationKey = itemTitle.fieldName;
            }
            else
            {
                return null;
            }

            return member;
        }

        /// <summary>
        /// A choice is saved under the title of its property, else of its slot type (the interface), else its
        /// property name; a title already taken in the class falls back to the property name.
        /// </summary>
        private static void AssignChoiceKeys(List<GroupMember> members)
        {
            // Seeded with every non-choice key so that a choice cannot take a field's or list's
            // name.
            var taken = new HashSet<string>(members.Where(x => x.Kind != GroupMemberKind.Choice && x.SerializationKey != null)
                .Select(x => x.SerializationKey));
            foreach (GroupMember member in members.Where(x => x.Kind == GroupMemberKind.Choice))
            {
                // The property's title comes first, else the title on the member's ValueType.
                PropertyGroupTitleAttribute title = member.Property.GetCustomAttribute<PropertyGroupTitleAttribute>(true)
                    ?? member.ValueType.GetCustomAttribute<PropertyGroupTitleAttribute>(true);
                string key = title != null ? title.SerializationKey : member.Property.Name;
                // For example, choice properties Carrier and Modulator both typed to an interface
                // titled "Tone": Carrier gets "Tone" and Modulator falls back to "Modulator".
                if (!taken.Add(key))
                {
                    key = member.Property.Name;
                    taken.Add(key);
                }
                member.SerializationKey = key;
            }
        }
    }
}
