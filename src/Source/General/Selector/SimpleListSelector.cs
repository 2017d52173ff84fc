/*
 * Picks an item from a list by index. The list comes from a config or from SetList, a key carries
 * the index, and SelectWithKey wraps the item in an output object. It returns null when there is
 * no list, the key is missing or of another type, or the index is out of range, so callers must
 * check for null.
 */
using System;
using System.Collections.Generic;

namespace GenericTask.Selector
{
        public class SimpleListSelectorConfig<TItemType> : IGeneralSelectorConfig
        {
                /// <summary>
                /// Holds the caller's list by reference, so later changes to that list are seen by
                /// the selector.
                /// </summary>
                public List<TItemType> Items { get; private set; }
                public SimpleListSelectorConfig(List<TItemType> items)
                {
                        Items = items;
                }
        }

        public class SimpleListSelectorKey : IGeneralSelectorKey
        {
                public int ListIndex { get; private set; }
                public SimpleListSelectorKey(int listIndex)
                {
                        ListIndex = listIndex;
                }
        }

        public class SimpleListSelectorOutput<TItemType> : IGeneralSelectorOutput
        {
                public TItemType Item { get; private set; }
                public SimpleListSelectorOutput(TItemType item)
                {
                        Item = item;
                }
        }

        public class SimpleListSelector<TItemType> : IGeneralSelector
        {
                protected List<TItemType> _items = null;
                public int Count
                {
                        get
                        {
                                // Reports 0 when no list has been set, rather than throwing.
                                return _items != null ? _items.Count : 0;
                        }
                }

                public IGeneralSelector Configure(IGeneralSelectorConfig config)
                {
                        SimpleListSelectorConfig<TItemType> c = config as SimpleListSelectorConfig<TItemType>;
                        // A config of another type, including one for a different item type,
                        // leaves the current list unchanged.
                        if (c == null) return this;
                        _items = c.Items;
                        return this;
                }

                public SimpleListSelector<TItemType> SetList(List<TItemType> items)
                {
                        _items = items;
                        return this;
                }

                public IGeneralSelectorOutput SelectWithKey(IGeneralSelectorKey key)
                {
                        if (key == null || _items == null) return null;
                        SimpleListSelectorKey k = key as SimpleListSelectorKey;
                        if (k == null) return null;
                        int index = k.ListIndex;
                        // For example, with 3 items, index 2 returns the third item, while -1 or 3
                        // returns null.
                        if (index < 0 || index >= _items.Count) return null;
                        return new SimpleListSelectorOutput<TItemType>(_items[index]);
                }
        }
}
