/*
 * Declares IALTLight, an interface that adds nothing to ILight.
 */
namespace AuroraLight
{
    interface IALTLight : ILight
    {
    }
}
