// The Unity engine namespaces that src/ imports (using) but takes nothing from: UnityEngine.UI,
// UnityEngine.EventSystems and UnityEngine.Assertions. A namespace exists only through a type in it,
// so each holds one internal marker type that nothing can see.
namespace UnityEngine.UI
{
	internal static class NamespaceMarker
	{
	}
}

namespace UnityEngine.EventSystems
{
	internal static class NamespaceMarker
	{
	}
}

namespace UnityEngine.Assertions
{
	internal static class NamespaceMarker
	{
	}
}
