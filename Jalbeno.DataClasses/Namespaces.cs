// Namespaces the code imports and takes nothing from.
namespace Jalbeno.DataClasses.Contact { internal static class NamespaceMarker { } }
namespace Jalbeno.DataClasses.Conveyor { internal static class NamespaceMarker { } }
namespace Jalbeno.DataClasses.Interfaces { internal static class NamespaceMarker { } }
namespace Jalbeno.DataClasses.Perso.DutyRosterPolicies { internal static class NamespaceMarker { } }
namespace Jalbeno.DataClasses.Perso.Report { internal static class NamespaceMarker { } }
namespace Jalbeno.DataClasses.Security.Entities { internal static class NamespaceMarker { } }
namespace Jalbeno.DataClasses.Security.Entities.Interfaces { internal static class NamespaceMarker { } }
namespace Jalbeno.DataTypes { internal static class NamespaceMarker { } }
namespace Jalbeno.DataTypes.Enums { internal static class NamespaceMarker { } }
namespace Jalbeno.DataClasses.Util { internal static class NamespaceMarker { } }
namespace Jalbeno.DataClasses.Data { internal static class NamespaceMarker { } }
