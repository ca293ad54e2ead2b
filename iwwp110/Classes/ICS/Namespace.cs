// The namespace Tool.Classes.ICS, which HttpOperationWrapper imports but uses no type of.
namespace Tool.Classes.ICS { internal static class NamespacePlaceholder { } }
