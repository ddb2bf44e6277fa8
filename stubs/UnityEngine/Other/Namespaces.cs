// Stand-ins for namespaces the project imports and uses nothing of: UnityEngine.Assertions (Unity) and
// PathologicalGames (a third-party pooling package).
namespace UnityEngine.Assertions
{
	internal static class Unused { }
}

namespace PathologicalGames
{
	internal static class Unused { }
}
