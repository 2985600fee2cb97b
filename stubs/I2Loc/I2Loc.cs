// Stand-in for I2 Localization (I2.Loc): imported by the game and never used; the smallest declaration for the using.
namespace I2.Loc
{
    public static class LocalizationManager { }
}
