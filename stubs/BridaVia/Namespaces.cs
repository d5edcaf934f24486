// Stand-in for the outside BridaVia library: namespaces the project imports without using any of their types.
namespace BridaVia.CMS { internal static class NamespaceOnly { } }
namespace BridaVia.Politeh { internal static class NamespaceOnly { } }
namespace DigitalSignDSTU { internal static class NamespaceOnly { } }
namespace AdaptLib { internal static class NamespaceOnly { } }
namespace RFSCryptProvider2 { internal static class NamespaceOnly { } }
