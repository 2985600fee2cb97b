// Stand-in for libraries the game imports and never uses (BayatGames.SaveGameFree, FortressCore, NetworkTime,
// ProductConfiguration) and for the game's data namespace that FightManager.TypesAndPublicMethods.cs imports and never
// reads: the smallest declaration that lets each using compile.
namespace BayatGames.SaveGameFree { public static class SaveGame { } }
namespace FortressCore { public static class Placeholder { } }
namespace NetworkTime { public static class Placeholder { } }
namespace ProductConfiguration { public static class Placeholder { } }
namespace TMNT_Data { public static class Placeholder { } }
