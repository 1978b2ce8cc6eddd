namespace DarkKingdomCore
{
    public enum EffectType { Normal, Good, Bad, Poison }

    public enum GameState { Nothing, MainMenu, InGame, Win, Lose }

    /// <summary>
    /// StandartGT to FirstHeroGT match the indices of the mode switcher, whose index 0 is the
    /// random mode.
    /// </summary>
    public enum GameType { Battle, StandartGT, OffenceGT, DefenceGT, FirstHeroGT }

    /// <summary>
    /// The first seven are picked at random by index; Square is only the value before the first
    /// pick.
    /// </summary>
    public enum LandscapeType { PlainLS, DesertLS, SwampLS, DeathlandLS, MechanicsLS, ForestLS, InfernoLS, Square }

    public enum UnitMoveType { GroundMT, FlyingMT, HugeMT }
}
