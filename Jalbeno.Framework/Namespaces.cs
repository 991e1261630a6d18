// Namespaces the code imports and takes nothing from.
namespace Jalbeno.Framework.GridManager { internal static class NamespaceMarker { } }
