/*
 * Keeps a static list of wrappers so the objects they hold stay referenced. Every addItem call
 * adds a new wrapper, even for an object that is already held.
 */
using System;
using System.Collections.Generic;

namespace ralvario
{
    /// The selected items the add-in holds on to

    class Items
    {
        private static List<ItemWrapper> _items = new List<ItemWrapper>();

        public static ItemWrapper addItem(object item)
        {
            ItemWrapper wrapper = new ItemWrapper(item);
            _items.Add(wrapper);
            return wrapper;
        }

        public static void removeItem(ItemWrapper wrapper)
        {
            _items.Remove(wrapper);
            // The wrapper is cleared even when it was not in the list, which drops its hold on the
            // object.
            wrapper._item = null;
        }
    }

    class ItemWrapper
    {
        public object _item;

        public ItemWrapper(object item)
        {
            _item = item;
        }
    }
}
