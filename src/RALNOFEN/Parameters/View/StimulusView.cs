/*
 * Builds the battery editor's widgets for a property group by reflection. Members come from
 * PropertyGroupSchema in its order, and each kind goes to one spawner: fields and keys to
 * SpawnMemberWidget, choices to SpawnPropertyGroup, lists to SpawnListWidgets. The choice and list
 * spawners call SpawnPropertyWidgets again for nested groups. Every widget callback writes the
 * edit straight into the group through GroupMember.SetValue, so the group objects are the only
 * model. VisualizePropertyGroup has to run first, because it sets the redraw action that
 * refresh-on-change string dropdowns call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace RALNOFEN.Parameters.View
{
    /// <summary>
    /// The battery editor's view of a property group: it spawns one widget per displayed property (by the class's
    /// field displays), a titled container per choice (with the dropdown of its classes) and per list (with add and
    /// remove buttons), recursively, and writes each edit back into the group.
    /// </summary>
    public abstract class StimulusView : MonoBehaviour
    {
        /// <summary>
        /// Every container and widget of this view is created through this one factory.
        /// </summary>
        protected readonly WidgetFactory widgetFactory = new WidgetFactory();

        /// <summary>The class searched for a choice-list method that the group's own class lacks (before <see cref="GenerationParameters"/>).</summary>
        protected abstract Type FallbackSetupMethodsClass { get; }

        /// <summary>Redraws the group last visualized (a field displayed with refreshOnChange asks for it).</summary>
        private Action redraw;

        /// <summary>Clears the parent and spawns the group's widgets with spawnWidgets; edits that change what is shown redraw it the same way.</summary>
        protected void VisualizePropertyGroup(IPropertyGroup propertyGroup, Transform parentTransform, Action spawnWidgets)
        {
            // Each call replaces redraw, so a refresh always rebuilds the group and parent of the
            // most recent call, whichever group's field asked for it.
            redraw = () =>
            {
                ClearChildren(parentTransform);
                // The order matters: old widgets are discarded, then the group is rebuilt, then
                // the new widgets read its values.
                propertyGroup.BuildPartialPropertyGroup();
                spawnWidgets();
            };
            // The first draw runs at once; later draws happen only through redraw.
            redraw();
        }

        /// <summary>A new, unparented container: title box (label and class dropdown) over a property frame.</summary>
        protected PropertyGroupContainer SpawnPropertyGroupContainer()
        {
            return widgetFactory.CreatePropertyGroupContainer();
        }

        /// <summary>
        /// The container of a choice (the group filling the property of parentGroup): its title, the dropdown of the
        /// slot's classes, whose change replaces the group with a new initialized instance, and the group's widgets.
        /// Returns null when the behaviour leaves the slot out.
        /// </summary>
        protected PropertyGroupContainer SpawnPropertyGroup(IPropertyGroup propertyGroup, PropertyInfo property,
            IPropertyGroup parentGroup, Transform parentTransform, SpawningBehavior spawningBehavior)
        {
            // This is the parent's member holding this group. It is null when the parent's schema
            // lists no such choice; then the slot offers only the group's current class, and a
            // pick is not stored back.
            GroupMember member = FindMember(parentGroup, property.Name, GroupMemberKind.Choice);
            IReadOnlyList<Type> types = member != null && member.Types.Count > 0 ? member.Types : new[] { propertyGroup.GetType() };
            // In Default mode a slot with one class and nothing to draw is left out. For example,
            // a class whose members are all Output gives one type and HasWidgets false, so the
            // method returns null.
            if (spawningBehavior == SpawningBehavior.Default && types.Count == 1 && !HasWidgets(propertyGroup))
            {
                return null;
            }

            PropertyGroupContainer container = SpawnPropertyGroupContainer();
            container.transform.SetParent(parentTransform, false);
            string title = GetSlotTitle(property);
            container.name = title;
            container.label.text = title;

            // FullSelection always shows the class dropdown and HideSelection never does. Default
            // shows it only when two or more classes fill the slot.
            bool showSelection = spawningBehavior == SpawningBehavior.FullSelection
                || (spawningBehavior != SpawningBehavior.HideSelection && types.Count > 1);
            container.options.gameObject.SetActive(showSelection);
            container.options.name = title;

            Transform frame = container.propertyFrame.transform;
            // The dropdown opens on the current class. If that class is not in the list, IndexOf
            // gives -1 and Max turns it into 0, so the first class is shown while the group itself
            // stays unchanged until the user picks.
            widgetFactory.SetupDropdown(container.options, types.Select(GetChoiceTitle).ToList(),
                Math.Max(0, IndexOf(types, propertyGroup.GetType())), index =>
                {
                    // A pick builds a fresh instance, so no values carry over from the previous
                    // group; it is parented and initialized before it is stored and drawn.
                    IPropertyGroup replacement = PropertyGroupSchema.Construct(types[index]);
                    replacement.SetParent(parentGroup);
                    replacement.InitializeProperties();
                    member?.SetValue(parentGroup, replacement);

                    // The title box keeps only its label and dropdown. Anything else, such as the
                    // old group's item title widget, is discarded so the replacement doesn't show
                    // it twice.
                    ClearChildren(frame);
                    foreach (Transform widget in container.titleBox.transform.Cast<Transform>().ToList())
                    {
                        if (widget != container.label.transform && widget != container.options.transform)
                        {
                            Discard(widget.gameObject);
                        }
                    }
                    // The rebuild covers only this container; the redraw action is not used.
                    SpawnPropertyWidgets(replacement, frame, container.titleBox);
                });

            SpawnPropertyWidgets(propertyGroup, frame, container.titleBox);
            return container;
        }

        /// <summary>The widget of one displayed property of the group, under the parent.</summary>
        protected GameObject SpawnPropertyWidget(IPropertyGroup propertyGroup, PropertyInfo property, GameObject parent)
        {
            // The member is matched by property name alone. A property the schema doesn't list
            // gets no widget, and the method returns null.
            GroupMember member = PropertyGroupSchema.GetMembers(propertyGroup.GetType()).FirstOrDefault(x => x.Property.Name == property.Name);
            return member != null ? SpawnMemberWidget(propertyGroup, member, parent) : null;
        }

        /// <summary>
        /// The widgets of every displayed property of the group, in the editor's order: fields and keys under the
        /// parent, its list item title in the title box (when given), choices and lists as nested containers
        /// (choices rendered as the behaviour says).
        /// </summary>
        protected void SpawnPropertyWidgets(IPropertyGroup propertyGroup, Transform parentTransform, GameObject titleBox = null,
            SpawningBehavior spawningBehavior = SpawningBehavior.Default)
        {
            // This overload has no filter, so every schema member of the group is drawn.
            SpawnPropertyWidgets(propertyGroup, parentTransform, titleBox, spawningBehavior, member => true);
        }

        /// <summary>
        /// The widgets of a controlled parameter's template in its container: a "Controller" dropdown of the control
        /// sources (options, with the source path and index each stands for), then the template's own properties.
        /// </summary>
        protected void SpawnParameterTemplateWidgets(ControlledParameterTemplate template, List<string> options,
            List<(string, int)> sourcePathIndices, PropertyGroupContainer container)
        {
            // An empty controller selects the first option. Otherwise the pair of path and
            // parameter index is looked up, and a miss (-1) becomes 0, which shows the first
            // option without writing it to the template.
            int selected = string.IsNullOrEmpty(template.Controller)
                ? 0
                : sourcePathIndices.FindIndex(x => x.Item1 == template.Controller && x.Item2 == template.ControllerParameter);
            // options and sourcePathIndices must be parallel, because the dropdown index picks the
            // pair at the same position.
            widgetFactory.CreateDropdownWidget(container.propertyFrame, "Controller", options, Math.Max(0, selected), index =>
            {
                template.Controller = sourcePathIndices[index].Item1;
                template.ControllerParameter = sourcePathIndices[index].Item2;
            });

            // Controller and ControllerParameter are left out of the generic pass because the
            // dropdown above edits both together.
            SpawnPropertyWidgets(template, container.propertyFrame.transform, container.titleBox, SpawningBehavior.Default,
                member => member.FieldName != nameof(ControlledParameterTemplate.Controller)
                    && member.FieldName != nameof(ControlledParameterTemplate.ControllerParameter));
        }

        private void SpawnPropertyWidgets(IPropertyGroup propertyGroup, Transform parentTransform, GameObject titleBox,
            SpawningBehavior spawningBehavior, Func<GroupMember, bool> include)
        {
            // The filter is applied once, so the key pairing below only sees members that passed
            // include.
            List<GroupMember> members = PropertyGroupSchema.GetMembers(propertyGroup.GetType()).Where(include).ToList();
            foreach (GroupMember member in members)
            {
                // The key of a field goes right after the field.
                GroupMember key = members.FirstOrDefault(x => x.Kind == GroupMemberKind.InputKey && x.FieldName == member.FieldName);
                switch (member.Kind)
                {
                    case GroupMemberKind.Field:
                        SpawnMemberWidget(propertyGroup, member, parentTransform.gameObject);
                        // A field with no key member spawns just its own widget.
                        if (key != null)
                        {
                            SpawnMemberWidget(propertyGroup, key, parentTransform.gameObject);
                        }
                        break;

                    case GroupMemberKind.InputKey:
                        // A key whose field is shown was already spawned right after it; only a
                        // key with no field member gets a widget of its own here.
                        if (!members.Any(x => x.Kind == GroupMemberKind.Field && x.FieldName == member.FieldName))
                        {
                            SpawnMemberWidget(propertyGroup, member, parentTransform.gameObject);
                        }
                        break;

                    case GroupMemberKind.OutputKey:
                        SpawnMemberWidget(propertyGroup, member, parentTransform.gameObject);
                        break;

                    case GroupMemberKind.ItemTitle:
                        // The item title goes into the container's title box when one is passed,
                        // otherwise among the fields.
                        SpawnMemberWidget(propertyGroup, member, titleBox != null ? titleBox : parentTransform.gameObject);
                        break;

                    case GroupMemberKind.Choice:
                        // A choice member holding null spawns nothing.
                        if (member.GetValue(propertyGroup) is IPropertyGroup child)
                        {
                            SpawnPropertyGroup(child, member.Property, propertyGroup, parentTransform, spawningBehavior);
                        }
                        break;

                    case GroupMemberKind.List:
                        // A list is shown only when the schema names at least one class it can add
                        // and the value is a non-null IList; otherwise no container appears.
                        if (member.Types != null && member.Types.Count > 0 && member.GetValue(propertyGroup) is IList list)
                        {
                            SpawnListWidgets(propertyGroup, member, list, parentTransform);
                        }
                        break;
                }
            }
        }

        /// <summary>A list's container: a dropdown of the classes that can be added and an Add button, then one container per item with a Remove button.</summary>
        private void SpawnListWidgets(IPropertyGroup propertyGroup, GroupMember member, IList list, Transform parentTransform)
        {
            PropertyGroupContainer container = SpawnPropertyGroupContainer();
            container.transform.SetParent(parentTransform, false);
            // Lists are titled by the member's field name, while choices are titled through
            // attributes in GetSlotTitle.
            string title = member.FieldName;
            container.name = title;
            container.label.text = title;
            container.options.name = title;
            // The dropdown only picks the class that the Add button adds.
            widgetFactory.SetupDropdown(container.options, member.Types.Select(GetChoiceTitle).ToList(), 0);
            // With one class there is nothing to pick, so the dropdown is hidden; it still holds
            // index 0 for Add.
            container.options.gameObject.SetActive(member.Types.Count > 1);

            // When the list's attribute requires at least one item, Remove appears only while more
            // than one item exists. A list of one item shows no Remove button, and a list of two
            // shows one on each item.
            bool requireAtLeastOne = member.Property.GetCustomAttribute<PropertyGroupListAttribute>(true)?.requireAtLeastOne ?? false;
            Transform frame = container.propertyFrame.transform;
            // The delegate is declared before it is assigned so it can call itself after a Remove.
            Action spawnItems = null;
            spawnItems = () =>
            {
                ClearChildren(frame);
                // The loop runs over a snapshot of the items, not the live list.
                foreach (IPropertyGroup item in list.OfType<IPropertyGroup>().ToList())
                {
                    PropertyGroupContainer itemContainer = SpawnPropertyGroupContainer();
                    itemContainer.transform.SetParent(frame, false);
                    string itemTitle = item.GetSelectionTitle();
                    itemContainer.name = itemTitle;
                    itemContainer.label.text = itemTitle;
                    // List items keep their class, so their class dropdown is hidden.
                    itemContainer.options.gameObject.SetActive(false);
                    if (!requireAtLeastOne || list.Count > 1)
                    {
                        widgetFactory.CreateButtonWidget(itemContainer.titleBox, "Remove", () =>
                        {
                            // After a removal all items are drawn again, which also rechecks the
                            // at-least-one rule; only this list's frame is rebuilt.
                            list.Remove(item);
                            spawnItems();
                        });
                    }
                    SpawnPropertyWidgets(item, itemContainer.propertyFrame.transform, itemContainer.titleBox);
                }
            };

            widgetFactory.CreateButtonWidget(container.titleBox, "Add " + title, () =>
            {
                // The new item's class is the one the dropdown shows when Add is clicked.
                IPropertyGroup item = PropertyGroupSchema.Construct(member.Types[container.options.value]);
                item.SetParent(propertyGroup);
                item.InitializeProperties();
                list.Add(item);
                spawnItems();
            });
            // The items are drawn once now; Add and Remove draw them again.
            spawnItems();
        }

        private GameObject SpawnMemberWidget(IPropertyGroup propertyGroup, GroupMember member, GameObject parent)
        {
            string title = GetTitle(propertyGroup, member);
            object value = member.GetValue(propertyGroup);
            Type type = member.ValueType;
            // Only a Field member's display can pick a special widget. Keys and item titles fall
            // through to the type-based widgets below.
            FieldDisplayAttribute display = member.Kind == GroupMemberKind.Field ? member.Display : null;

            // The checks run in order and the first match wins: toggle, attribute choice list,
            // plain enum, string list, multi-line text, plain string, then number. Any other type
            // gets no widget, and the method returns null.
            if (type == typeof(bool))
            {
                return widgetFactory.CreateToggleWidget(parent, title, (bool)value, isOn => member.SetValue(propertyGroup, isOn)).gameObject;
            }

            // If the named list method isn't found, the field falls through to the plain enum or
            // number widget below.
            if (display is EnumDropdownDisplayAttribute enumDisplay
                && InvokeChoiceList(propertyGroup, enumDisplay.choiceListMethodName) is IEnumerable<ValueNamePair> pairs)
            {
                List<ValueNamePair> choices = pairs.ToList();
                // The current value is read as an int and matched against the pairs' values. For
                // example, an enum member with value 2 selects the pair whose value is 2, and an
                // unlisted value selects the first entry.
                int current = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                return widgetFactory.CreateDropdownWidget(parent, title, choices.Select(x => x.name).ToList(),
                    Math.Max(0, choices.FindIndex(x => x.value == current)),
                    index => member.SetValue(propertyGroup, ToValue(choices[index].value, type))).gameObject;
            }

            if (type.IsEnum)
            {
                List<string> names = Enum.GetNames(type).ToList();
                // The selection is matched by enum member name; a null or unknown value selects
                // the first name.
                return widgetFactory.CreateDropdownWidget(parent, title, names, Math.Max(0, names.IndexOf(value?.ToString())),
                    index => member.SetValue(propertyGroup, Enum.Parse(type, names[index]))).gameObject;
            }

            if (display is StringDropdownDisplayAttribute stringDisplay
                && InvokeChoiceList(propertyGroup, stringDisplay.modifierMethodName) is IEnumerable<string> strings)
            {
                List<string> choices = strings.ToList();
                return widgetFactory.CreateDropdownWidget(parent, title, choices, Math.Max(0, choices.IndexOf((string)value)), index =>
                {
                    member.SetValue(propertyGroup, choices[index]);
                    // With refreshOnChange the whole visualized group is redrawn after the value
                    // is set, so widgets that depend on this choice show its effect.
                    if (stringDisplay.refreshOnChange)
                    {
                        redraw?.Invoke();
                    }
                }).gameObject;
            }

            if (display is MultiLineStringFieldDisplayAttribute)
            {
                GameObject box = widgetFactory.GetContainerWidget(WidgetFactory.PANEL_CONTAINER, 1, parent);
                box.name = title;
                widgetFactory.CreateLabelWidget(box, title);
                // Multi-line fields get a label above a large input box instead of an inline
                // title.
                InputField field = widgetFactory.CreateLargeInputFieldWidget(box, (string)value, text => member.SetValue(propertyGroup, text));
                field.name = title;
                return field.gameObject;
            }

            if (type == typeof(string))
            {
                return widgetFactory.CreateInputFieldWidget(parent, title, (string)value, InputField.ContentType.Standard,
                    text => member.SetValue(propertyGroup, text)).gameObject;
            }

            if (type == typeof(int) || type == typeof(double) || type == typeof(float))
            {
                // The field is declared first so its own callback can rewrite its text.
                InputField field = null;
                field = widgetFactory.CreateInputFieldWidget(parent, title, FormatNumber(value),
                    type == typeof(int) ? InputField.ContentType.IntegerNumber : InputField.ContentType.DecimalNumber,
                    text =>
                    {
                        // A comma is read as the decimal point, so "2,5" parses as 2.5. Text that
                        // doesn't parse leaves the stored value unchanged.
                        if (double.TryParse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                        {
                            // The number is clamped to the display's range before conversion. For
                            // example, an int field with min 0 and max 10 given 12.6 rounds to 13,
                            // which clamps to 10.
                            member.SetValue(propertyGroup, ToValue(Clamp(number, display), type));
                        }
                        // The box then shows the stored value, so text that didn't parse or a
                        // clamped entry is replaced by what was kept.
                        field.text = FormatNumber(member.GetValue(propertyGroup));
                    });
                return field.gameObject;
            }

            return null;
        }

        /// <summary>The named choice-list method of the group's class, else of the fallback class, else of <see cref="GenerationParameters"/>.</summary>
        private object InvokeChoiceList(IPropertyGroup propertyGroup, string methodName)
        {
            // A display with no method name has no list, so the caller falls through to the next
            // widget kind.
            if (string.IsNullOrEmpty(methodName))
            {
                return null;
            }

            // FlattenHierarchy lets public and protected static methods declared on base classes
            // be found too.
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.FlattenHierarchy;
            // The search order is the group's class, then the view's fallback class, then
            // GenerationParameters; the owner?. check skips a null fallback.
            foreach (Type owner in new[] { propertyGroup.GetType(), FallbackSetupMethodsClass, typeof(GenerationParameters) })
            {
                MethodInfo method = owner?.GetMethod(methodName, flags, null, Type.EmptyTypes, null);
                // The method must take no parameters and return an IEnumerable. An instance method
                // only counts on the group's own class, where the group itself is the receiver.
                if (method != null && typeof(IEnumerable).IsAssignableFrom(method.ReturnType) && (method.IsStatic || owner == propertyGroup.GetType()))
                {
                    return method.Invoke(method.IsStatic ? null : propertyGroup, null);
                }
            }
            return null;
        }

        private static string GetTitle(IPropertyGroup propertyGroup, GroupMember member)
        {
            switch (member.Kind)
            {
                case GroupMemberKind.Field:
                    // A field without a display attribute is titled by its field name.
                    return member.Display != null ? member.Display.displayTitle : member.FieldName;
                case GroupMemberKind.ItemTitle:
                    return "Title";
                default:
                    if (member.Display != null)
                    {
                        return member.Display.displayTitle;
                    }
                    // The key of a displayed field: the name of the script variable it is read from or written to.
                    FieldDisplayAttribute fieldDisplay = PropertyGroupSchema.GetDisplay(propertyGroup.GetType(), member.FieldName);
                    // For example, the key of a field displayed as "Level" is titled "Level Key".
                    return (fieldDisplay != null ? fieldDisplay.displayTitle : member.FieldName) + " Key";
            }
        }

        private static string GetSlotTitle(PropertyInfo property)
        {
            // A title attribute on the property wins over one on its declared type; with neither,
            // the property name is used.
            PropertyGroupTitleAttribute title = property.GetCustomAttribute<PropertyGroupTitleAttribute>(true)
                ?? property.PropertyType.GetCustomAttribute<PropertyGroupTitleAttribute>(true);
            return title != null ? title.title : property.Name;
        }

        private static string GetChoiceTitle(Type type)
        {
            // A class with no choice title is shown by its type name.
            return PropertyGroupSchema.GetChoiceTitle(type)?.title ?? type.Name;
        }

        private static bool HasWidgets(IPropertyGroup propertyGroup)
        {
            // Output members are never drawn, so a group whose members are all Output counts as
            // having no widgets.
            return PropertyGroupSchema.GetMembers(propertyGroup.GetType()).Any(x => x.Kind != GroupMemberKind.Output);
        }

        private static GroupMember FindMember(IPropertyGroup propertyGroup, string propertyName, GroupMemberKind kind)
        {
            return PropertyGroupSchema.GetMembers(propertyGroup.GetType()).FirstOrDefault(x => x.Kind == kind && x.Property.Name == propertyName);
        }

        private static int IndexOf(IReadOnlyList<Type> types, Type type)
        {
            // Types are compared exactly, so a subclass of a listed type gives -1.
            for (int i = 0; i < types.Count; i++)
            {
                if (types[i] == type)
                {
                    return i;
                }
            }
            return -1;
        }

        private static double Clamp(double number, FieldDisplayAttribute display)
        {
            switch (display)
            {
                case IntFieldDisplayAttribute intDisplay:
                    // Int fields round before clamping. Math.Round rounds halves to even, so 4.5
                    // becomes 4 and 5.5 becomes 6.
                    return Math.Max(intDisplay.min, Math.Min(intDisplay.max, Math.Round(number)));
                case DoubleFieldDisplayAttribute doubleDisplay:
                    return Math.Max(doubleDisplay.min, Math.Min(doubleDisplay.max, number));
                default:
                    return number;
            }
        }

        private static object ToValue(double number, Type type)
        {
            if (type.IsEnum)
            {
                return Enum.ToObject(type, (int)number);
            }
            if (type == typeof(int))
            {
                // The value is clamped to the int range before the cast, so an entry like 1e12
                // becomes int.MaxValue instead of overflowing.
                return (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, Math.Round(number)));
            }
            // Other numeric types, such as double and float, are converted with the invariant
            // culture.
            return Convert.ChangeType(number, type, CultureInfo.InvariantCulture);
        }

        private static string FormatNumber(object value)
        {
            // The invariant culture keeps a dot as the decimal separator, which matches how
            // entries are parsed.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static void ClearChildren(Transform parentTransform)
        {
            // The children are copied to a list first because Discard unparents each one, which
            // changes the collection being walked.
            foreach (Transform child in parentTransform.Cast<Transform>().ToList())
            {
                Discard(child.gameObject);
            }
        }

        /// <summary>Takes a widget off the screen now; it is destroyed at the end of the frame.</summary>
        private static void Discard(GameObject widget)
        {
            widget.SetActive(false);
            // Destroy takes effect only at the end of the frame, so unparenting now keeps a
            // rebuild in the same frame from laying out beside the dead widget.
            widget.transform.SetParent(null, false);
            Destroy(widget);
        }
    }
}
