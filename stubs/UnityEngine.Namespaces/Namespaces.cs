// Empty declarations for namespaces of outside code that the scripts only name in a using. A
// namespace needs a type to exist in an assembly, so each holds an internal, empty one.
namespace UnityEngine.SceneManagement
{
    internal static class Namespace
    {
    }
}

namespace UnityEngine.Networking
{
    internal static class Namespace
    {
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
    internal static class Namespace
    {
    }
}

namespace UnityEngine.SocialPlatforms.Impl
{
    internal static class Namespace
    {
    }
}

namespace MoreMountains.InventoryEngine
{
    internal static class Namespace
    {
    }
}
