// Stand-in for Optimized ScrollView Adapter (frame8.Logic.Misc.Visual.UI.ScrollRectItemsAdapter): working replacement of the item sizes list.
using System.Collections.Generic;

namespace frame8.Logic.Misc.Visual.UI.ScrollRectItemsAdapter
{
    public enum ItemCountChangeMode
    {
        RESET,
        INSERT,
        REMOVE
    }

    /// <summary>The size of each item along the scroll axis.</summary>
    public class ItemsDescriptor
    {
        public float defaultSize;

        readonly List<float> sizes = new List<float>();

        public ItemsDescriptor(float defaultSize)
        {
            this.defaultSize = defaultSize;
        }

        public int itemsCount
        {
            get { return sizes.Count; }
        }

        public float this[int itemIndex]
        {
            get { return sizes[itemIndex]; }
            set { sizes[itemIndex] = value; }
        }

        /// <summary>Applies a count change; the affected items get <paramref name="newDefaultSize"/> (or the default size).</summary>
        public void ReinitializeSizes(ItemCountChangeMode changeMode, int count, int indexIfInsertingOrRemoving = -1, float? newDefaultSize = null)
        {
            // A size of zero or less would make an item that is never visible: the default stays then.
            if (newDefaultSize.HasValue && newDefaultSize.Value > 0f)
                defaultSize = newDefaultSize.Value;

            switch (changeMode)
            {
                case ItemCountChangeMode.RESET:
                    sizes.Clear();
                    for (int i = 0; i < count; i++)
                        sizes.Add(defaultSize);
                    break;
                case ItemCountChangeMode.INSERT:
                    for (int i = 0; i < count; i++)
                        sizes.Insert(indexIfInsertingOrRemoving, defaultSize);
                    break;
                case ItemCountChangeMode.REMOVE:
                    sizes.RemoveRange(indexIfInsertingOrRemoving, count);
                    break;
            }
        }

        /// <summary>Distance from the content's start to the item's start.</summary>
        public float GetItemStart(int itemIndex)
        {
            float start = 0f;
            for (int i = 0; i < itemIndex; i++)
                start += sizes[i];
            return start;
        }

        public float GetContentSize()
        {
            return GetItemStart(sizes.Count);
        }
    }
}
