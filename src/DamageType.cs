/// <summary>
/// What hurt the player; GameManager maps each type to its DeathType. None is the
/// DamageIndicator's default entry.
/// </summary>
public enum DamageType
{
    None,
    Lava,
    Laser,
    Falling,
    Fire
}
