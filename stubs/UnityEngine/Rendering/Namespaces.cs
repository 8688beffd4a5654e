// Stand-in for namespaces the game only imports (TMPro, UnityEngine.U2D, UnityEngine.PlayerLoop,
// UnityEngine.Assertions): nothing in them is used, a namespace must merely exist, so each holds a placeholder type.
namespace TMPro
{
    internal static class Placeholder { }
}

namespace UnityEngine.U2D
{
    internal static class Placeholder { }
}

namespace UnityEngine.PlayerLoop
{
    internal static class Placeholder { }
}

namespace UnityEngine.Assertions
{
    internal static class Placeholder { }
}
