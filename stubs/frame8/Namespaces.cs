// Stand-in for Optimized ScrollView Adapter (frame8.*): the namespaces the project imports that hold nothing it uses.
namespace frame8.Common
{
    internal static class NamespaceMarker { }
}

namespace frame8.Logic.Misc.Other
{
    internal static class NamespaceMarker { }
}

namespace frame8.Logic.Misc.Visual.UI
{
    internal static class NamespaceMarker { }
}

namespace frame8.Logic.Misc.Visual.UI.MyScrollbar
{
    internal static class NamespaceMarker { }
}

namespace frame8.Logic.Misc.Visual.UI.MyScrollRectExample
{
    internal static class NamespaceMarker { }
}

namespace frame8.ScrollRectItemsAdapter.Common
{
    internal static class NamespaceMarker { }
}

namespace frame8.ScrollRectItemsAdapter.Common.Scripts
{
    internal static class NamespaceMarker { }
}
