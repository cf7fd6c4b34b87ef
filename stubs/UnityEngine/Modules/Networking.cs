// Stands in for the Unity engine (UnityEngine.Networking): the game only names the namespace (a `using`); it calls
// nothing in it. A namespace only exists in a compiled assembly while it holds a type, hence the one marker below.
namespace UnityEngine.Networking
{
    internal static class EngineNetworkingNamespace
    {
    }
}
