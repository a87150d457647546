// Stand-in for namespaces that the plug-in only imports (other mods' helper libraries): empty, so
// that the using lines compile.
namespace GungeonAPI { internal static class NamespaceMarker { } }
namespace ItemAPI { internal static class NamespaceMarker { } }
namespace MonsterAPI { internal static class NamespaceMarker { } }
namespace OtherTools { internal static class NamespaceMarker { } }
namespace SGUI { internal static class NamespaceMarker { } }
namespace ModTheGungeon { internal static class NamespaceMarker { } }
namespace HutongGames.PlayMaker.Actions { internal static class NamespaceMarker { } }
namespace tk2dRuntime.TileMap { internal static class NamespaceMarker { } }
