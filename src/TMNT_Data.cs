// The game's data namespace, imported by FightManager.9.cs; nothing in src reads a type from it.
namespace TMNT_Data
{
}
