// Namespaces of the tool that its files import but use no type of.
namespace Tool.Data { internal static class NamespacePlaceholder { } }
namespace Tool.DtlMapping { internal static class NamespacePlaceholder { } }
namespace Tool.XmlSchemaEditorUI { internal static class NamespacePlaceholder { } }
namespace Tool.Windows { internal static class NamespacePlaceholder { } }
namespace Tool.Helpers.OAuth2 { internal static class NamespacePlaceholder { } }
namespace Controls { internal static class NamespacePlaceholder { } }
namespace Lanrinex.Web { internal static class NamespacePlaceholder { } }
namespace Lanrinex.Interfaces { internal static class NamespacePlaceholder { } }
