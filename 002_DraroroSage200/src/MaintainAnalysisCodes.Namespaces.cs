// The namespaces MaintainAnalysisCodes (MaintainAnalysisCodes.cs) imports; nothing of them is left in the source.
namespace Draroro.Sage200.Constants.SystemManager { internal static class NamespaceMarker { } }
namespace Draroro.Sage200.Customisations.BusinessCentral { internal static class NamespaceMarker { } }
namespace Draroro.Sage200.Data_Access.PersistentObjects.Extensions { internal static class NamespaceMarker { } }
namespace Draroro.Sage200.Data_Access.Queries.Extensions { internal static class NamespaceMarker { } }
namespace Draroro.Sage200.UI.Handlers.SystemManager.Mapping { internal static class NamespaceMarker { } }
