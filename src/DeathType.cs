/// <summary>
/// What killed the player. Unknown is given for a damage type GameManager does not map; None is
/// the DamageIndicator's default entry.
/// </summary>
public enum DeathType
{
    None,
    Unknown,
    Lava,
    Laser,
    Falling,
    Fire
}
