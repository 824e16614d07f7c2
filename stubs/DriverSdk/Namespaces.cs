// Stand-in for the programming system's driver SDK. The drivers import these SDK namespaces
// without naming a type from them; C# needs each imported namespace to hold a type.
namespace AlgoBaseInterface { internal static class NamespaceMarker { } }
namespace AlgoSwd.Attributes { internal static class NamespaceMarker { } }
namespace DataIO.Viper { internal static class NamespaceMarker { } }
namespace DataIO.Viper.DriverInterface { internal static class NamespaceMarker { } }
namespace DataIO.Viper.DriverBase { internal static class NamespaceMarker { } }
