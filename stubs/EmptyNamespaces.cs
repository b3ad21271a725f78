// Namespaces of plug-ins and libraries that the game only imports (`using`) and never uses a symbol of.
// An empty `namespace X { }` is not enough: a namespace exists in an assembly's metadata only through a type,
// so `using X;` in the game would still fail. One internal marker class per namespace is the smallest thing that
// makes the directive resolve (checked: the compiler sees the namespace, the type stays invisible to the game).

namespace AlmostEngine.Screenshot { internal static class UnusedNamespaceMarker { } }
namespace DarkTonic.MasterAudio { internal static class UnusedNamespaceMarker { } }
namespace Dreamteck.Splines { internal static class UnusedNamespaceMarker { } }
namespace EasyMobile { internal static class UnusedNamespaceMarker { } }
namespace Encog.ML.Train { internal static class UnusedNamespaceMarker { } }
namespace Encog.Util { internal static class UnusedNamespaceMarker { } }
namespace Encog.Util.Arrayutil { internal static class UnusedNamespaceMarker { } }
namespace Encog.Util.CSV { internal static class UnusedNamespaceMarker { } }
namespace Encog.Util.Normalize { internal static class UnusedNamespaceMarker { } }
namespace Encog.Util.Normalize.Input { internal static class UnusedNamespaceMarker { } }
namespace Encog.Util.Normalize.Output { internal static class UnusedNamespaceMarker { } }
namespace Encog.Util.Normalize.Output.Nominal { internal static class UnusedNamespaceMarker { } }
namespace Encog.Util.Normalize.Target { internal static class UnusedNamespaceMarker { } }
namespace Encog.Util.Simple { internal static class UnusedNamespaceMarker { } }
namespace FullSerializer.Internal { internal static class UnusedNamespaceMarker { } }
namespace Google { internal static class UnusedNamespaceMarker { } }
namespace I2.Loc { internal static class UnusedNamespaceMarker { } }
namespace M2H.MobileMarket { internal static class UnusedNamespaceMarker { } }
namespace M2H.Utils { internal static class UnusedNamespaceMarker { } }
namespace ModestTree { internal static class UnusedNamespaceMarker { } }
namespace Mono.Data.Sqlite { internal static class UnusedNamespaceMarker { } }
namespace Photon { internal static class UnusedNamespaceMarker { } }
namespace Spine.Unity { internal static class UnusedNamespaceMarker { } }
namespace UnityEngine.Analytics { internal static class UnusedNamespaceMarker { } }
namespace UnityEngine.Assertions { internal static class UnusedNamespaceMarker { } }
namespace UnityTmx { internal static class UnusedNamespaceMarker { } }
namespace VoxelBusters.CoreLibrary { internal static class UnusedNamespaceMarker { } }
namespace DebugTools { internal static class UnusedNamespaceMarker { } }
