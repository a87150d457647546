// Stand-in for Alexandria, the modding helper library: namespaces the plug-in imports and uses
// nothing from.
namespace Alexandria.NPCAPI { internal static class NamespaceMarker { } }
namespace Alexandria.HelpersAPI { internal static class NamespaceMarker { } }
namespace Alexandria.TextAPI { internal static class NamespaceMarker { } }
namespace Alexandria.VisualAPI { internal static class NamespaceMarker { } }
namespace Alexandria.Misc.CustomActions { internal static class NamespaceMarker { } }
namespace Alexandria.ChallengeAPI { internal static class NamespaceMarker { } }
namespace Alexandria.BreakableAPI { internal static class NamespaceMarker { } }
namespace Alexandria.Assetbundle { internal static class NamespaceMarker { } }
namespace Alexandria.BossAPI { public static class BossesTemplateUtility { } }
