// Namespaces of solvelio that the tool's files import but use no type of.
namespace solvelio.Constants { internal static class NamespacePlaceholder { } }
namespace solvelio.Helper { internal static class NamespacePlaceholder { } }
namespace solvelio.Framework { internal static class NamespacePlaceholder { } }
namespace solvelio.Controls { internal static class NamespacePlaceholder { } }
namespace solvelio.RestWrappers { internal static class NamespacePlaceholder { } }
namespace solvelio.Interfaces.Wizard { internal static class NamespacePlaceholder { } }
namespace solvelio.Interfaces.UrlComponents { internal static class NamespacePlaceholder { } }
