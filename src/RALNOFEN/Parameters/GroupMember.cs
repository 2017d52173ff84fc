using System;
using System.Collections.Generic;
using System.Reflection;

namespace RALNOFEN.Parameters
{
    /// <summary>What an attributed property of a property group is.</summary>
    internal enum GroupMemberKind
    {
        /// <summary>[DisplayInputField]: an edited value.</summary>
        Field,
        /// <summary>[DisplayInputFieldKey]: the script variable a field is read from.</summary>
        InputKey,
        /// <summary>[DisplayOutputFieldKey]: the script variable a result is written to.</summary>
        OutputKey,
        /// <summary>[OutputField]: a result.</summary>
        Output,
        /// <summary>[PropertyGroupItemTitle]: the title of a list item.</summary>
        ItemTitle,
        /// <summary>[AppendSelection]: a slot filled by one of several group classes.</summary>
        Choice,
        /// <summary>[PropertyGroupList] / [AppendAddition]: a list of groups.</summary>
        List
    }

    /// <summary>One attributed property of a property group class, as the parameter system reads it.</summary>
    internal sealed class GroupMember
    {
        public PropertyInfo Property;
        public GroupMemberKind Kind;
        /// <summary>The name in the attribute (field name, list name, item title key).</summary>
        public string FieldName;
        /// <summary>The key the member is saved under.</summary>
        public string SerializationKey;
        /// <summary>The class's field display for this member, if any.</summary>
        public FieldDisplayAttribute Display;
        /// <summary>The classes a choice or list may hold.</summary>
        public IReadOnlyList<Type> Types;
        public bool KeySearchTerminator;
        public int Order;

        public Type ValueType => Property.PropertyType;

        public object GetValue(object group)
        {
            return Property.GetValue(group);
        }

        public void SetValue(object group, object value)
        {
            MethodInfo setter = Property.GetSetMethod(true);
            if (setter != null)
            {
                setter.Invoke(group, new[] { value });
            }
        }
    }
}
