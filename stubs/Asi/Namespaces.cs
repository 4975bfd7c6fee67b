// Namespaces of the host SDK that the parts name in usings; the stand-in has no types of its own there.
namespace Asi.Common { public static class NamespaceMarker { } }
namespace Asi.BusinessRules { public static class NamespaceMarker { } }
namespace Asi.Content { public static class NamespaceMarker { } }
namespace Asi.UserInterface { public static class NamespaceMarker { } }
namespace Asi.WebCSF { public static class NamespaceMarker { } }
namespace Asi.Web { public static class NamespaceMarker { } }
namespace Asi.Business.ContentManagement.Utility { public static class NamespaceMarker { } }
