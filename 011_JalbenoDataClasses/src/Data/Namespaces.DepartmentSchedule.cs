// Namespaces the department schedule service imports and takes nothing from.
namespace Jalbeno.DataTypes { internal static class NamespaceMarker { } }
namespace Jalbeno.DataTypes.Enums { internal static class NamespaceMarker { } }
namespace Jalbeno.DataClasses.Util { internal static class NamespaceMarker { } }
