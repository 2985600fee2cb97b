// Stand-in for libraries the game imports and never uses (BayatGames.SaveGameFree, FortressCore, NetworkTime,
// ProductConfiguration): the smallest declaration that lets each using compile.
namespace BayatGames.SaveGameFree { public static class SaveGame { } }
namespace FortressCore { public static class Placeholder { } }
namespace NetworkTime { public static class Placeholder { } }
namespace ProductConfiguration { public static class Placeholder { } }
