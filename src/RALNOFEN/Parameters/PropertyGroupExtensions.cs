/*
 * Every walk here starts from PropertyGroupSchema.GetMembers of a group's runtime class, switches
 * on the member kind and recurses into choice slots and list items. Building goes through
 * CreateDefaultChild, which parents a child before initializing it. Loading goes through
 * CreateChildFromData, which builds that default child and then overlays the saved data;
 * Internal_Deserialize ends with BuildPartialPropertyGroup to parent and fill whatever the load
 * left. Saving and loading both defer to a class's own public Serialize or Deserialize when one
 * exists. ExtractVariables checks script keys and their types, InitializeParameters reads keyed
 * inputs from a GlobalRuntimeContext and PopulateScriptContextOutputs writes keyed results into
 * one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using LightJson;
using RALNOFEN.Parameters.Exceptions;
using RALNOFEN.Scripting;

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// What the attributes of a property group mean: initialization from the field displays, building of the
    /// choice and list slots, saving to LightJson and loading back, the tree walks, and the script variables
    /// that keyed fields read and outputs write.
    /// </summary>
    public static class PropertyGroupExtensions
    {
        #region Initialization

        /// <summary>
        /// Sets every field to its display's default, every choice to a new instance of the first class of its
        /// <see cref="AppendSelectionAttribute"/> (itself initialized) and every list to a new empty list.
        /// </summary>
        public static void InitializeProperties(this IPropertyGroup group)
        {
            // The members are those of the runtime class, so a subclass's own attributed
            // properties are set too; Output members have no case below and keep what the
            // constructor gave them.
            foreach (GroupMember member in PropertyGroupSchema.GetMembers(group.GetType()))
            {
                switch (member.Kind)
                {
                    case GroupMemberKind.Field:
                        // A field with no display keeps its constructor value unless it is a
                        // string, which gets "" rather than staying null; ints, enums and the like
                        // without a display are left as they are.
                        if (member.Display != null)
                        {
                            member.SetValue(group, GetDefaultValue(group, member));
                        }
                        else if (member.ValueType == typeof(string))
                        {
                            member.SetValue(group, "");
                        }
                        break;

                    case GroupMemberKind.InputKey:
                    case GroupMemberKind.OutputKey:
                    case GroupMemberKind.ItemTitle:
                        // Keys and item titles take the emptyFieldValue of a string display and ""
                        // for any other display or none, so a key is never left null here.
                        member.SetValue(group, GetDefaultString(member));
                        break;

                    case GroupMemberKind.Choice:
                        // For [AppendSelection(typeof(A), typeof(B))] the slot gets a new A,
                        // parented and initialized, which recursively builds A's own choices and
                        // lists; a selection listing no classes leaves the slot untouched.
                        if (member.Types.Count > 0)
                        {
                            member.SetValue(group, CreateDefaultChild(group, member.Types[0]));
                        }
                        break;

                    case GroupMemberKind.List:
                        // SetList assigns through a setter of any visibility or refills a get-only
                        // list in place, so existing items are dropped either way.
                        SetList(group, member, PropertyGroupSchema.CreateList(member.ValueType));
                        break;
                }
            }
        }

        /// <summary>
        /// Completes a group whose constructor set only some of its values: builds the choices and lists that are
        /// still null, gives null strings their defaults, and parents (and completes) every child group.
        /// </summary>
        public static void BuildPartialPropertyGroup(this IPropertyGroup group)
        {
            foreach (GroupMember member in PropertyGroupSchema.GetMembers(group.GetType()))
            {
                // The value is read once before the switch; only nulls are replaced, so a value
                // the constructor set is never overwritten here.
                object value = member.GetValue(group);
                switch (member.Kind)
                {
                    case GroupMemberKind.Field:
                        // Only null strings are filled: unlike InitializeProperties, a non-null
                        // string and any non-string field keep their values.
                        if (value == null && member.ValueType == typeof(string))
                        {
                            member.SetValue(group, member.Display != null ? GetDefaultValue(group, member) : "");
                        }
                        break;

                    case GroupMemberKind.InputKey:
                    case GroupMemberKind.OutputKey:
                    case GroupMemberKind.ItemTitle:
                        if (value == null)
                        {
                            member.SetValue(group, GetDefaultString(member));
                        }
                        break;

                    case GroupMemberKind.Choice:
                        if (value is IPropertyGroup child)
                        {
                            // A child the constructor created is parented first and then
                            // completed, so the whole subtree below it gets parents and defaults;
                            // a null slot gets a fresh default child, which is already complete.
                            child.SetParent(group);
                            child.BuildPartialPropertyGroup();
                        }
                        else if (member.Types.Count > 0)
                        {
                            member.SetValue(group, CreateDefaultChild(group, member.Types[0]));
                        }
                        break;

                    case GroupMemberKind.List:
                        if (value is IList list)
                        {
                            // Items that are not property groups are skipped; each group item gets
                            // this group as parent and is completed in turn.
                            foreach (IPropertyGroup item in list.OfType<IPropertyGroup>())
                            {
                                item.SetParent(group);
                                item.BuildPartialPropertyGroup();
                            }
                        }
                        else
                        {
                            // A missing list becomes an empty one; when the property has no setter
                            // and is null, SetList leaves it null.
                            SetList(group, member, PropertyGroupSchema.CreateList(member.ValueType));
                        }
                        break;
                }
            }
        }

        /// <summary>Hands every <see cref="IRandomizer"/> of the tree the getter of the task's generator.</summary>
        public static void InitializeRandomizers(this IPropertyGroup group, Func<Random> randomizerGetter)
        {
            // GetAll includes the group itself and walks every choice and list item, including
            // properties marked as key search terminators.
            foreach (IRandomizer randomizer in group.GetAll<IRandomizer>())
            {
                randomizer.AssignRandomizer(randomizerGetter);
            }
        }

        /// <summary>Replaces a choice with a new default instance of the first class of its selection.</summary>
        public static void ConstructNewInternalPropertyGroup(this IPropertyGroup group, PropertyInfo property)
        {
            GroupMember member = GetMember(group, property, GroupMemberKind.Choice);
            // GetMember has already thrown unless the property is a choice listing at least one
            // class, so Types[0] exists.
            member.SetValue(group, CreateDefaultChild(group, member.Types[0]));
        }

        #endregion

        #region Serialization

        /// <summary>Saves the group, through its own <c>Serialize</c> where its class has one.</summary>
        public static JsonObject Serialize(this IPropertyGroup group)
        {
            // CommonPropertyGroup classes are called directly, without the reflection lookup
            // below.
            if (group is CommonPropertyGroup common)
            {
                return common.Serialize();
            }

            // GetMethod searches the group's class and its bases for a public instance Serialize
            // with no parameters; this static extension is never among them, so only a
            // class-declared method is found, and one returning another type is ignored.
            MethodInfo own = group.GetType().GetMethod("Serialize", BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
            if (own != null && own.ReturnType == typeof(JsonObject))
            {
                return (JsonObject)own.Invoke(group, null);
            }

            return group.Internal_GetSerializedData();
        }

        /// <summary>
        /// The attribute-driven save of a group: its "Type" (the serialization key of its choice title), every field,
        /// every key, each choice as a nested object and each list of <see cref="AppendAdditionAttribute"/> classes
        /// as an array.
        /// </summary>
        public static JsonObject Internal_GetSerializedData(this IPropertyGroup group)
        {
            var data = new JsonObject();
            // Only classes with a choice title write their own "Type"; SerializeChoice adds it for
            // untitled classes held in slots.
            if (PropertyGroupSchema.GetChoiceTitle(group.GetType()) != null)
            {
                data[PropertyGroupSchema.TypeKey] = PropertyGroupSchema.GetTypeName(group.GetType());
            }

            foreach (GroupMember member in PropertyGroupSchema.GetMembers(group.GetType()))
            {
                object value = member.GetValue(group);
                switch (member.Kind)
                {
                    case GroupMemberKind.Field:
                        // ToJson turns enums into ints and numbers into doubles, so the saved form
                        // does not keep the property's exact type.
                        data[member.SerializationKey] = ToJson(value);
                        break;

                    case GroupMemberKind.InputKey:
                    case GroupMemberKind.OutputKey:
                    case GroupMemberKind.ItemTitle:
                        // A null key or item title is saved as "", which loads back as "" rather
                        // than as the default.
                        data[member.SerializationKey] = (string)value ?? "";
                        break;

                    case GroupMemberKind.Choice:
                        if (value is IPropertyGroup child)
                        {
                            // A null choice writes no entry; on load the missing entry leaves the
                            // slot as it was, and BuildPartialPropertyGroup fills it if it is
                            // null.
                            data[member.SerializationKey] = SerializeChoice(child);
                        }
                        break;

                    case GroupMemberKind.List:
                        // Only lists whose member names classes are saved, and
                        // Internal_Deserialize reads back only those; items that are not property
                        // groups are dropped.
                        if (member.Types != null && value is IList list)
                        {
                            var array = new JsonArray();
                            foreach (IPropertyGroup item in list.OfType<IPropertyGroup>())
                            {
                                array.Add(SerializeChoice(item));
                            }
                            data[member.SerializationKey] = array;
                        }
                        break;
                }
            }

            return data;
        }

        // A group in a choice slot or a list is saved with the "Type" that loads it back as its own class, also when
        // the class has no choice title of its own (a subclass of a titled class would otherwise load as its base).
        private static JsonObject SerializeChoice(IPropertyGroup group)
        {
            JsonObject data = group.Serialize();
            // A "Type" the class's own Serialize already wrote is left as it is.
            if (!data.ContainsKey(PropertyGroupSchema.TypeKey))
            {
                data[PropertyGroupSchema.TypeKey] = PropertyGroupSchema.GetTypeName(group.GetType());
            }
            return data;
        }

        /// <summary>
        /// The attribute-driven load of a group: fields take their saved values (or their defaults), each choice is
        /// rebuilt as the class its saved "Type" names, each list from its saved items; the group is then completed.
        /// </summary>
        public static void Internal_Deserialize(this IPropertyGroup group, JsonObject data)
        {
            foreach (GroupMember member in PropertyGroupSchema.GetMembers(group.GetType()))
            {
                // A member with no serialization key is read as missing, so it takes the same path
                // as a key absent from the data.
                JsonValue saved = member.SerializationKey != null ? data[member.SerializationKey] : JsonValue.Null;
                switch (member.Kind)
                {
                    case GroupMemberKind.Field:
                        if (!saved.IsNull)
                        {
                            object value;
                            // For a type TryFromJson does not handle it returns false, and the
                            // field keeps its current value.
                            if (TryFromJson(saved, member.ValueType, out value))
                            {
                                member.SetValue(group, value);
                            }
                        }
                        else if (member.Display != null)
                        {
                            // A missing field with a display is reset to its default; one without
                            // a display keeps its current value.
                            member.SetValue(group, GetDefaultValue(group, member));
                        }
                        break;

                    case GroupMemberKind.InputKey:
                    case GroupMemberKind.OutputKey:
                    case GroupMemberKind.ItemTitle:
                        // Missing keys and item titles get their default string; a saved value
                        // replaces the current one.
                        member.SetValue(group, saved.IsNull ? GetDefaultString(member) : saved.AsString);
                        break;

                    case GroupMemberKind.Choice:
                        if (saved.AsJsonObject != null)
                        {
                            // The saved "Type" picks the class among the selection's classes; an
                            // unknown or missing one falls back to the first class, e.g. a "Type"
                            // naming no class of [AppendSelection(typeof(A), typeof(B))] loads an
                            // A. A missing or non-object entry leaves the slot as it is.
                            member.SetValue(group, CreateChildFromData(group, member.Types, saved.AsJsonObject, member.Types[0]));
                        }
                        break;

                    case GroupMemberKind.List:
                        if (member.Types != null)
                        {
                            // The list is rebuilt rather than merged: a missing or non-array entry
                            // yields an empty list, and array elements that are not objects are
                            // skipped.
                            IList list = PropertyGroupSchema.CreateList(member.ValueType);
                            if (saved.AsJsonArray != null)
                            {
                                foreach (JsonValue item in saved.AsJsonArray)
                                {
                                    if (item.AsJsonObject != null)
                                    {
                                        list.Add(CreateListItem(group, member, item.AsJsonObject));
                                    }
                                }
                            }
                            SetList(group, member, list);
                        }
                        break;
                }
            }

            // Completing afterwards parents the children a class's own Deserialize may have set
            // and fills any null that is left.
            group.BuildPartialPropertyGroup();
        }

        /// <summary>
        /// Loads a template's saved values into a template that its algorithm has just built: the template's class
        /// comes from the algorithm, not from the saved "Type".
        /// </summary>
        public static void DeserializeTemplate(this IPropertyGroup template, JsonObject data)
        {
            // This is the attribute-driven load directly: a class-declared Deserialize is bypassed
            // and no top-level "Type" is consulted, so the template keeps its class.
            template.Internal_Deserialize(data);
        }

        /// <summary>Replaces a choice with the group the data describes.</summary>
        public static void DeserializeInternalPropertyGroup(this IPropertyGroup group, PropertyInfo property, JsonObject data)
        {
            GroupMember member = GetMember(group, property, GroupMemberKind.Choice);
            // The new child is parented, initialized to defaults and then loaded, so values absent
            // from the data keep their defaults.
            member.SetValue(group, CreateChildFromData(group, member.Types, data, member.Types[0]));
        }

        /// <summary>Builds the list item the data describes, adds it to the list and parents it to the group.</summary>
        public static IPropertyGroup DeserializeListItem(this IPropertyGroup group, PropertyInfo listProperty, IList list, JsonObject data)
        {
            GroupMember member = GetMember(group, listProperty, GroupMemberKind.List);
            // The item gets the group as its parent; the list it is added to is the caller's, and
            // nothing checks that it is the one the property holds.
            IPropertyGroup item = CreateListItem(group, member, data);
            list.Add(item);
            return item;
        }

        /// <summary>A copy of a list item, built from its saved data, with no parent.</summary>
        public static IPropertyGroup CloneOrphanListItem(this IPropertyGroup item, PropertyInfo listProperty)
        {
            JsonObject data = item.Serialize();
            // The candidate classes come from the property's [AppendAddition], else the item's own
            // class alone.
            IReadOnlyList<Type> types = listProperty.GetCustomAttribute<AppendAdditionAttribute>(true)?.types ?? new[] { item.GetType() };
            // The saved "Type" picks the clone's class; when no listed class matches, the item's
            // own class is used.
            IPropertyGroup clone = PropertyGroupSchema.Construct(PropertyGroupSchema.FindType(types, data[PropertyGroupSchema.TypeKey].AsString) ?? item.GetType());
            // Construct, unlike CreateDefaultChild, sets no parent, so the clone stays an orphan;
            // its own children are parented to it when the load reaches BuildPartialPropertyGroup.
            clone.InitializeProperties();
            DeserializeGroup(clone, data);
            return clone;
        }

        #endregion

        #region Tree

        /// <summary>Calls the interface's SetParent (for classes that implement it explicitly).</summary>
        public static void SetParent(this IPropertyGroup group, IPropertyGroup parent)
        {
            // Member lookup prefers the interface method over this extension, so this call goes to
            // the group's own SetParent and does not recurse.
            group.SetParent(parent);
        }

        /// <summary>The group and every group below it (choices and list items), depth first, of type T.</summary>
        public static IEnumerable<T> GetAll<T>(this IPropertyGroup group)
        {
            // Pre-order: the group comes before its descendants, which follow in member order,
            // each subtree complete before the next.
            if (group is T self)
            {
                yield return self;
            }

            // Key search terminators are not skipped in this walk.
            foreach (IPropertyGroup child in GetChildren(group, false))
            {
                foreach (T found in child.GetAll<T>())
                {
                    yield return found;
                }
            }
        }

        /// <summary>The top of the group's task: the nearest ancestor marked <see cref="TaskGroupTerminatorAttribute"/>, else the top of the tree.</summary>
        public static IPropertyGroup GetRoot(this IPropertyGroup group)
        {
            IPropertyGroup current = group;
            // The walk stops at the first task group root, which may be the group itself; a group
            // with no parent is its own root.
            while (!PropertyGroupSchema.IsTaskGroupRoot(current) && current.GetParent() != null)
            {
                current = current.GetParent();
            }
            return current;
        }

        /// <summary>
        /// The group's place in its tree: the saved keys of the slots from the root down, joined by '.', with
        /// "[i]" for list items. With <paramref name="stopAtTaskGroup"/> the root is the group's task (<see cref="GetRoot"/>).
        /// </summary>
        public static string GetGroupPath(this IPropertyGroup group, bool stopAtTaskGroup = true)
        {
            var segments = new List<string>();
            IPropertyGroup current = group;
            // Segments are prepended while climbing, so they read from the top down: a task whose
            // list "Stimuli" holds at index 2 a group with a choice "Noise" gives
            // "Stimuli[2].Noise" for that choice's group. A group that is itself the root gives
            // "".
            while (current.GetParent() != null && !(stopAtTaskGroup && PropertyGroupSchema.IsTaskGroupRoot(current)))
            {
                IPropertyGroup parent = current.GetParent();
                segments.Insert(0, GetSlotName(parent, current));
                current = parent;
            }
            return string.Join(".", segments);
        }

        /// <summary>The title of the slot the group fills (of its property, else of the slot's type), else of the group's class.</summary>
        public static PropertyLabelAttribute GetGroupAttribute(this IPropertyGroup group)
        {
            IPropertyGroup parent = group.GetParent();
            if (parent != null)
            {
                // The slot is found by reference; a child its parent holds outside any attributed
                // slot falls through to its class's title.
                GroupMember slot = FindSlot(parent, group, out _);
                if (slot != null)
                {
                    // For a list the title is looked up on the item type, not on the list type.
                    Type slotType = slot.Kind == GroupMemberKind.List
                        ? PropertyGroupSchema.GetListItemType(slot.ValueType)
                        : slot.ValueType;
                    // A title on the property wins over one on the slot's type; both are searched
                    // with inheritance.
                    PropertyLabelAttribute slotTitle = slot.Property.GetCustomAttribute<PropertyGroupTitleAttribute>(true)
                        ?? slotType.GetCustomAttribute<PropertyGroupTitleAttribute>(true);
                    if (slotTitle != null)
                    {
                        return slotTitle;
                    }
                }
            }

            Type type = group.GetType();
            // Without a slot title: the class's group title, then its choice title, then a new
            // title made from the class name.
            return (PropertyLabelAttribute)type.GetCustomAttribute<PropertyGroupTitleAttribute>(true)
                ?? (PropertyLabelAttribute)PropertyGroupSchema.GetChoiceTitle(type)
                ?? new PropertyGroupTitleAttribute(type.Name);
        }

        /// <summary>The item title of the nearest list item at or above the group, or "" when it is in no titled list.</summary>
        public static string GetParentListItemTitle(this IPropertyGroup group)
        {
            // The group itself is checked first, then each ancestor, so the nearest list item
            // wins.
            IPropertyGroup current = group;
            while (current.GetParent() != null)
            {
                IPropertyGroup parent = current.GetParent();
                GroupMember slot = FindSlot(parent, current, out _);
                // A list item whose class has no item title member does not stop the walk; the
                // search continues above it.
                if (slot != null && slot.Kind == GroupMemberKind.List)
                {
                    GroupMember itemTitle = PropertyGroupSchema.GetMembers(current.GetType())
                        .FirstOrDefault(x => x.Kind == GroupMemberKind.ItemTitle);
                    if (itemTitle != null)
                    {
                        return (string)itemTitle.GetValue(current) ?? "";
                    }
                }

                // The climb ends once the task group root has been reached as a parent, so titles
                // of lists outside the task are never used.
                if (PropertyGroupSchema.IsTaskGroupRoot(parent))
                {
                    break;
                }
                current = parent;
            }
            return "";
        }

        #endregion

        #region Script variables

        /// <summary>
        /// Adds the group tree's script variables to the rectifier: each output key it writes is satisfied, each
        /// input key it reads becomes unsatisfied; a key already known with another type throws
        /// <see cref="KeyMismatchException"/>, a blank key of an output that has no other use throws
        /// <see cref="KeyEmptyException"/>. Properties marked <see cref="KeySearchTerminatorAttribute"/> are skipped.
        /// </summary>
        public static void ExtractVariables(this IPropertyGroup group, InputRectificationContainer rectifier)
        {
            // The groups are collected once so that both passes see the same set, outputs first
            // and inputs second. An output therefore satisfies only keys read by groups checked in
            // earlier calls: stage 2 reading "AmbientNoisePower" adds it, stage 1 writing it then
            // removes it, while a stage's own input of a key it also writes stays unsatisfied.
            var groups = GetKeySearchGroups(group).ToList();

            foreach (IPropertyGroup current in groups)
            {
                var members = PropertyGroupSchema.GetMembers(current.GetType());
                foreach (GroupMember keyMember in members.Where(x => x.Kind == GroupMemberKind.OutputKey))
                {
                    string key = (string)keyMember.GetValue(current);
                    GroupMember output = members.FirstOrDefault(x => x.Kind == GroupMemberKind.Output && x.FieldName == keyMember.FieldName);
                    // A blank output key is allowed when an [OutputField] of the same name exists,
                    // and that result is then not published; a blank output key with no matching
                    // result throws.
                    if (string.IsNullOrEmpty(key))
                    {
                        if (output == null)
                        {
                            throw new KeyEmptyException(JoinPath(current.GetGroupPath(), keyMember.FieldName),
                                $"The output key \"{keyMember.FieldName}\" was left blank");
                        }
                        continue;
                    }

                    rectifier.unsatisfiedVariables.Remove(key);
                    // The key's type comes from the matching result, mapped by GetVariableType (a
                    // float result registers double, an enum int), or string when there is none.
                    AddKeyType(rectifier, new KeyInfo(key, output != null ? GetVariableType(output.ValueType) : typeof(string)), current, keyMember);
                }
            }

            foreach (IPropertyGroup current in groups)
            {
                var members = PropertyGroupSchema.GetMembers(current.GetType());
                foreach (GroupMember keyMember in members.Where(x => x.Kind == GroupMemberKind.InputKey))
                {
                    string key = (string)keyMember.GetValue(current);
                    // A blank input key means the field keeps its edited value and registers
                    // nothing.
                    if (string.IsNullOrEmpty(key))
                    {
                        continue;
                    }

                    GroupMember field = members.FirstOrDefault(x => x.Kind == GroupMemberKind.Field && x.FieldName == keyMember.FieldName);
                    // A key read by several fields is listed once.
                    if (!rectifier.unsatisfiedVariables.Contains(key))
                    {
                        rectifier.unsatisfiedVariables.Add(key);
                    }
                    // Fields reading the same key must map to one variable type: an int field and
                    // a double field on one key throw KeyMismatchException, as does reading a key
                    // an output registered with another type.
                    AddKeyType(rectifier, new KeyInfo(key, field != null ? GetVariableType(field.ValueType) : typeof(string)), current, keyMember);
                }
            }
        }

        /// <summary>
        /// Sets each field that has a non-blank input key to the value of that script variable
        /// (<see cref="KeySearchTerminatorAttribute"/> properties are skipped).
        /// </summary>
        public static void InitializeParameters(this IPropertyGroup group, GlobalRuntimeContext globalContext)
        {
            // Unlike PopulateScriptContextOutputs, this walk skips properties marked as key search
            // terminators.
            foreach (IPropertyGroup current in GetKeySearchGroups(group))
            {
                var members = PropertyGroupSchema.GetMembers(current.GetType());
                foreach (GroupMember keyMember in members.Where(x => x.Kind == GroupMemberKind.InputKey))
                {
                    string key = (string)keyMember.GetValue(current);
                    GroupMember field = members.FirstOrDefault(x => x.Kind == GroupMemberKind.Field && x.FieldName == keyMember.FieldName);
                    // Keys with no field of the same name are skipped, as are blank keys.
                    if (string.IsNullOrEmpty(key) || field == null)
                    {
                        continue;
                    }

                    Type variableType = GetVariableType(field.ValueType);
                    // GetExistingValue<T> is called with the variable type, not the field type,
                    // and the result is converted back: a float field reads a double narrowed by
                    // Convert.ChangeType, an enum field reads an int passed through Enum.ToObject.
                    // Exceptions from the call arrive wrapped in TargetInvocationException.
                    object value = getExistingValue.MakeGenericMethod(variableType).Invoke(globalContext, new object[] { key });
                    field.SetValue(current, ConvertValue(value, field.ValueType));
                }
            }
        }

        /// <summary>Writes each output of the tree to the script variable its output key names, if it names one.</summary>
        public static void PopulateScriptContextOutputs(this IPropertyGroup group, GlobalRuntimeContext globalContext)
        {
            // This walk uses GetAll, so results under key search terminator properties are written
            // too.
            foreach (IPropertyGroup current in group.GetAll<IPropertyGroup>())
            {
                var members = PropertyGroupSchema.GetMembers(current.GetType());
                foreach (GroupMember output in members.Where(x => x.Kind == GroupMemberKind.Output))
                {
                    GroupMember keyMember = members.FirstOrDefault(x => x.Kind == GroupMemberKind.OutputKey && x.FieldName == output.FieldName);
                    string key = keyMember != null ? (string)keyMember.GetValue(current) : null;
                    if (string.IsNullOrEmpty(key))
                    {
                        continue;
                    }

                    object value = output.GetValue(current);
                    if (value is Enum)
                    {
                        // Enums are published as ints, matching the type GetVariableType declares
                        // for them.
                        value = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    }

                    // An existing variable is overwritten; a new one is declared with the mapped
                    // type, e.g. an enum result as int.
                    if (globalContext.VariableExists(key))
                    {
                        globalContext.SetExistingValue(key, value);
                    }
                    else
                    {
                        globalContext.DeclareVariable(key, GetVariableType(output.ValueType), value);
                    }
                }
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The generic definition is looked up once; InitializeParameters closes it over each
        /// variable type on every call.
        /// </summary>
        private static readonly MethodInfo getExistingValue = typeof(GlobalRuntimeContext).GetMethod(nameof(GlobalRuntimeContext.GetExistingValue));

        private static GroupMember GetMember(IPropertyGroup group, PropertyInfo property, GroupMemberKind kind)
        {
            // Members are matched by property name, so a PropertyInfo taken from a base or derived
            // class still finds the member.
            GroupMember member = PropertyGroupSchema.GetMembers(group.GetType())
                .FirstOrDefault(x => x.Kind == kind && x.Property.Name == property.Name);
            // Throws ArgumentException when the property is not of the asked kind or names no
            // classes, so callers indexing Types[0] find an entry.
            if (member == null || member.Types == null || member.Types.Count == 0)
            {
                throw new ArgumentException($"{group.GetType().Name}.{property.Name} is not a {kind} of group classes", nameof(property));
            }
            return member;
        }

        private static IPropertyGroup CreateDefaultChild(IPropertyGroup parent, Type type)
        {
            IPropertyGroup child = PropertyGroupSchema.Construct(type);
            // The parent is set before InitializeProperties, so the child already has its parent
            // while its defaults and its own children are built.
            child.SetParent(parent);
            child.InitializeProperties();
            return child;
        }

        private static IPropertyGroup CreateChildFromData(IPropertyGroup parent, IReadOnlyList<Type> types, JsonObject data, Type fallback)
        {
            // A missing "Type" reads as null; when FindType finds no class the fallback is used.
            Type type = PropertyGroupSchema.FindType(types, data[PropertyGroupSchema.TypeKey].AsString) ?? fallback;
            // The child is fully defaulted first, so anything the data leaves out keeps its
            // default after DeserializeGroup.
            IPropertyGroup child = CreateDefaultChild(parent, type);
            DeserializeGroup(child, data);
            return child;
        }

        private static IPropertyGroup CreateListItem(IPropertyGroup parent, GroupMember member, JsonObject data)
        {
            Type itemType = PropertyGroupSchema.GetListItemType(member.ValueType);
            // The fallback is the first listed class, or the list's item type when the member
            // names none, e.g. a List<T> with no classes builds a T.
            Type fallback = member.Types.Count > 0 ? member.Types[0] : itemType;
            return CreateChildFromData(parent, member.Types, data, fallback);
        }

        private static void SetList(IPropertyGroup group, GroupMember member, IList list)
        {
            // GetSetMethod(true) also finds private and protected setters.
            if (member.Property.GetSetMethod(true) != null)
            {
                member.SetValue(group, list);
                return;
            }

            // A get-only list is refilled in place.
            if (member.GetValue(group) is IList existing)
            {
                // Items are copied into the existing list, so any reference to it held elsewhere
                // sees the new contents.
                existing.Clear();
                foreach (object item in list)
                {
                    existing.Add(item);
                }
            }
        }

        /// <summary>Loads a group through its own Deserialize where its class has one.</summary>
        private static void DeserializeGroup(IPropertyGroup group, JsonObject data)
        {
            // Mirrors Serialize: CommonPropertyGroup first, then a public instance
            // Deserialize(JsonObject) found on the class or its bases, then the attribute-driven
            // load.
            if (group is CommonPropertyGroup common)
            {
                common.Deserialize(data);
                return;
            }

            MethodInfo own = group.GetType().GetMethod("Deserialize", BindingFlags.Instance | BindingFlags.Public, null, new[] { typeof(JsonObject) }, null);
            if (own != null)
            {
                own.Invoke(group, new object[] { data });
                return;
            }

            group.Internal_Deserialize(data);
        }

        private static IEnumerable<IPropertyGroup> GetChildren(IPropertyGroup group, bool forKeySearch)
        {
            foreach (GroupMember member in PropertyGroupSchema.GetMembers(group.GetType()))
            {
                // Terminator properties are skipped only for key searches; GetAll still enters
                // them.
                if (forKeySearch && member.KeySearchTerminator)
                {
                    continue;
                }

                if (member.Kind == GroupMemberKind.Choice)
                {
                    if (member.GetValue(group) is IPropertyGroup child)
                    {
                        yield return child;
                    }
                }
                else if (member.Kind == GroupMemberKind.List && member.GetValue(group) is IList list)
                {
                    // The items are copied before yielding, so a caller that changes the list
                    // while iterating does not break the enumeration.
                    foreach (IPropertyGroup item in list.OfType<IPropertyGroup>().ToList())
                    {
                        yield return item;
                    }
                }
            }
        }

        private static IEnumerable<IPropertyGroup> GetKeySearchGroups(IPropertyGroup group)
        {
            // Pre-order like GetAll; the starting group is always included, since a terminator
            // attribute cuts off only the property it marks.
            yield return group;
            foreach (IPropertyGroup child in GetChildren(group, true))
            {
                foreach (IPropertyGroup found in GetKeySearchGroups(child))
                {
                    yield return found;
                }
            }
        }

        /// <summary>The member of the parent that holds the child, and the child's index when it is a list item.</summary>
        private static GroupMember FindSlot(IPropertyGroup parent, IPropertyGroup child, out int index)
        {
            // index stays -1 for a choice or when the child is not found.
            index = -1;
            foreach (GroupMember member in PropertyGroupSchema.GetMembers(parent.GetType()))
            {
                // Compared by reference: the first member holding this exact instance wins, and an
                // equal copy elsewhere never matches.
                if (member.Kind == GroupMemberKind.Choice && ReferenceEquals(member.GetValue(parent), child))
                {
                    return member;
                }

                if (member.Kind == GroupMemberKind.List && member.GetValue(parent) is IList list)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (ReferenceEquals(list[i], child))
                        {
                            index = i;
                            return member;
                        }
                    }
                }
            }
            // null when the parent holds the child in no attributed slot.
            return null;
        }

        private static string GetSlotName(IPropertyGroup parent, IPropertyGroup child)
        {
            GroupMember slot = FindSlot(parent, child, out int index);
            if (slot == null)
            {
                // A child its parent keeps outside the attributed slots (e.g. a stage's own assessment).
                return PropertyGroupSchema.GetTypeName(child.GetType());
            }
            // A list item's segment carries its index, e.g. "Stimuli[0]"; a choice's is its
            // serialization key.
            return slot.Kind == GroupMemberKind.List
                ? slot.SerializationKey + "[" + index.ToString(CultureInfo.InvariantCulture) + "]"
                : slot.SerializationKey;
        }

        private static string JoinPath(string groupPath, string fieldName)
        {
            // With an empty path, as for a field of the task root, the field name stands alone:
            // "Level" rather than ".Level".
            return string.IsNullOrEmpty(groupPath) ? fieldName : groupPath + "." + fieldName;
        }

        private static void AddKeyType(InputRectificationContainer rectifier, KeyInfo keyInfo, IPropertyGroup group, GroupMember keyMember)
        {
            // The first group to register a key fixes its type; later registrations of the same
            // type are accepted silently, and a different type throws with both types named.
            if (rectifier.typeMapping.TryGetValue(keyInfo.key, out KeyInfo existing))
            {
                if (existing.valueType != keyInfo.valueType)
                {
                    throw new KeyMismatchException(keyInfo.key, JoinPath(group.GetGroupPath(), keyMember.FieldName),
                        keyInfo.valueType, existing.valueType,
                        $"Variable {keyInfo.key} of type {keyInfo.valueType.Name} mismatched existing variable of type {existing.valueType.Name}");
                }
            }
            else
            {
                rectifier.typeMapping.Add(keyInfo.key, keyInfo);
            }
        }

        /// <summary>The type of the script variable a field of this type reads or writes (enums are ints).</summary>
        private static Type GetVariableType(Type valueType)
        {
            // Enums map to int and float to double; every other type is used unchanged, so an int
            // field and a double field sharing a key do not match.
            if (valueType.IsEnum)
            {
                return typeof(int);
            }
            if (valueType == typeof(float))
            {
                return typeof(double);
            }
            return valueType;
        }

        private static string GetDefaultString(GroupMember member)
        {
            // Only string displays supply a default; any other display, or none, gives "".
            return (member.Display as StringFieldDisplayAttribute)?.emptyFieldValue ?? "";
        }

        private static object GetDefaultValue(IPropertyGroup group, GroupMember member)
        {
            object value = member.Display.GetDefaultValue();
            // A dropdown with no fixed default takes the first entry its list method returns; an
            // empty or non-string list, or a missing method, leaves null.
            if (value == null && member.Display is StringDropdownDisplayAttribute dropdown && !string.IsNullOrEmpty(dropdown.modifierMethodName))
            {
                value = (InvokeListMethod(group, dropdown.modifierMethodName) as IEnumerable<string>)?.FirstOrDefault();
            }
            // ConvertValue turns null into the zero value of a value-type property, e.g. 0 for
            // int, and leaves it null for a string.
            return ConvertValue(value, member.ValueType);
        }

        /// <summary>Calls the named choice-list method of the group's class, else of <see cref="GenerationParameters"/>.</summary>
        internal static object InvokeListMethod(IPropertyGroup group, string methodName)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.FlattenHierarchy;
            // The group's class is searched first, including static methods of its bases via
            // FlattenHierarchy, then GenerationParameters; only parameterless methods match.
            MethodInfo method = group.GetType().GetMethod(methodName, flags, null, Type.EmptyTypes, null)
                ?? typeof(GenerationParameters).GetMethod(methodName, flags, null, Type.EmptyTypes, null);
            if (method == null)
            {
                return null;
            }
            return method.Invoke(method.IsStatic ? null : group, null);
        }

        private static object ConvertValue(object value, Type type)
        {
            if (value == null)
            {
                // Null becomes default(T) for value types (0, false, an enum's zero value) and
                // stays null otherwise.
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type.IsEnum)
            {
                // Enums go through an int: a value of 2.0 becomes the member with value 2;
                // Convert.ToInt32 rounds halves to even, so 2.5 gives 2.
                return Enum.ToObject(type, Convert.ToInt32(value, CultureInfo.InvariantCulture));
            }
            if (type == typeof(string))
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            // Anything else is converted with invariant culture; an unconvertible value, such as
            // "abc" for an int, throws.
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private static JsonValue ToJson(object value)
        {
            switch (value)
            {
                case null:
                    return JsonValue.Null;
                // Bool and enum are tested before the numeric case, since both are IConvertible
                // too.
                case bool b:
                    return b;
                case string s:
                    return s;
                case Enum e:
                    return Convert.ToInt32(e, CultureInfo.InvariantCulture);
                case IConvertible number when ScriptValues.IsNumeric(value.GetType()):
                    // Every number is saved as a double, so a float widens: 0.1f is written as
                    // 0.10000000149011612.
                    return number.ToDouble(CultureInfo.InvariantCulture);
                default:
                    // Other types are saved as their ToString text and load back only if
                    // TryFromJson handles their type.
                    return value.ToString();
            }
        }

        private static bool TryFromJson(JsonValue saved, Type type, out object value)
        {
            value = null;
            if (type == typeof(string))
            {
                // Strings and bools take LightJson's As conversions without a type check.
                value = saved.AsString;
                return true;
            }
            if (type == typeof(bool))
            {
                value = saved.AsBoolean;
                return true;
            }
            if (type.IsEnum)
            {
                // An enum accepts its member name (case-sensitive) or a number: "Left" parses by
                // name, 1 maps to the member with value 1.
                if (saved.Type == JsonValueType.String && Enum.GetNames(type).Contains(saved.AsString))
                {
                    value = Enum.Parse(type, saved.AsString);
                }
                else
                {
                    value = Enum.ToObject(type, saved.AsInteger);
                }
                return true;
            }
            if (ScriptValues.IsNumeric(type))
            {
                // Ints read through AsInteger; other numeric types convert the double, e.g. a
                // float property gets 0.1f back from 0.10000000149011612.
                value = type == typeof(int) ? saved.AsInteger : Convert.ChangeType(saved.AsNumber, type, CultureInfo.InvariantCulture);
                return true;
            }
            return false;
        }

        #endregion
    }
}
