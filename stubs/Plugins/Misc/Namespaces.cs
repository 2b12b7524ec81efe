// Stand-in for the TextMesh Pro and SimpleJSON namespaces: the project only imports them.
namespace TMPro
{
    internal static class Placeholder { }
}

namespace SimpleJSON
{
    internal static class Placeholder { }
}
