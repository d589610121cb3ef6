// Stands in for plug-ins that src/ names only in `using` directives and never calls: MEC and MovementEffects
// (More Effective Coroutines), UniRx, DG.Tweening (DOTween), Holoville.HOTween, MiniJSON and GameDataEditor.
// Each namespace holds the library's main type, empty, so that the directives resolve.
namespace MEC { public static class Timing { } }

namespace MovementEffects { public static class Timing { } }

namespace UniRx { public static class Observable { } }

namespace DG.Tweening { public static class DOTween { } }

namespace Holoville.HOTween { public static class HOTween { } }

namespace MiniJSON { public static class Json { } }

namespace GameDataEditor { public static class GDEDataManager { } }
