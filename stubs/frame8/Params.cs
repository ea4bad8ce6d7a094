// Stand-in for Optimized ScrollView Adapter (frame8.*): working replacement of the adapter's parameters.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace frame8.Logic.Misc.Visual.UI.ScrollRectItemsAdapter
{
    [Serializable]
    public class BaseParams
    {
        // Null: taken from the ScrollRect the adapter sits on (properties, so the scene filler leaves them alone).
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public RectTransform ScrollViewRT { get; set; }
    }
}

namespace frame8.ScrollRectItemsAdapter.Util
{
    using frame8.Logic.Misc.Visual.UI.ScrollRectItemsAdapter;

    [Serializable]
    public class BaseParamsWithPrefab : BaseParams
    {
        public RectTransform itemPrefab;
    }

    [Serializable]
    public class BaseParamsWithPrefabAndData<TData> : BaseParamsWithPrefab
    {
        public List<TData> Data = new List<TData>();
    }
}
