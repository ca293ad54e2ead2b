// Stand-in for the Atom library Argotic: namespaces that the web-service core imports but uses no type of.
namespace Argotic { internal static class NamespacePlaceholder { } }
namespace Argotic.Extensions.Core { internal static class NamespacePlaceholder { } }
