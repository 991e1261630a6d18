// Namespaces the code imports and takes nothing from.
namespace Jalbeno.Core.Attachments { internal static class NamespaceMarker { } }
namespace Jalbeno.Core.Channel { internal static class NamespaceMarker { } }
namespace Jalbeno.Core.Forms { internal static class NamespaceMarker { } }
namespace Jalbeno.Core.Helpers { internal static class NamespaceMarker { } }
namespace Jalbeno.Core.Helper { internal static class NamespaceMarker { } }
namespace Jalbeno.Core.Mailing { internal static class NamespaceMarker { } }
namespace Jalbeno.Core.Messaging.Composite { internal static class NamespaceMarker { } }
namespace Jalbeno.Core.Sec.Composite { internal static class NamespaceMarker { } }
namespace Jalbeno.Core.Timings { internal static class NamespaceMarker { } }
namespace Jalbeno.Disposition.Mail { internal static class NamespaceMarker { } }
namespace Jalbeno.Kontakt { internal static class NamespaceMarker { } }
namespace Jalbeno.Kontakt.Services { internal static class NamespaceMarker { } }
namespace Jalbeno.Perso { internal static class NamespaceMarker { } }
