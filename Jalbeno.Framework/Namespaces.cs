// Namespaces the code imports and takes nothing from.
namespace Jalbeno.Framework.GridManager { internal static class NamespaceMarker { } }
namespace Jalbeno.Framework.Composite.Unity { internal static class NamespaceMarker { } }
namespace Jalbeno.Framework.Threading.Extentions { internal static class NamespaceMarker { } }
namespace Jalbeno.Framework.Authentication.Entities.Interfaces { internal static class NamespaceMarker { } }
namespace Jalbeno.Framework.TranslationService { internal static class NamespaceMarker { } }
namespace Jalbeno.Framework.Guard { internal static class NamespaceMarker { } }
namespace Jalbeno.Framework.Logging.Core { internal static class NamespaceMarker { } }
