/*
 * Enum naming two explosion damage kinds: Bullet and Glue.
 */
namespace GTFOGlobalOffensive.Enums
{
    public enum ExplosionDamageType
    {
        Bullet,
        Glue
    }
}
