namespace DarkKingdomCommon
{
    /// <summary>
    /// Frames of the "small_icons" sheet. HP, Armor and Speed must stay consecutive.
    /// </summary>
    public enum SmallIcons { Sword = 3, HP, Armor, Speed, Ruby, Skull, Snowflake, X }

    /// <summary>
    /// Frames of the "medium_icons" sheet.
    /// </summary>
    public enum MediumIcons { PauseBtn = 0, ExitBtn = 4, SettingsBtn = 5 }

    /// <summary>
    /// Frames of the "big_icons" sheet.
    /// </summary>
    public enum BigIcons { BattleBtn = 0, ProfileBtn = 1 }
}
