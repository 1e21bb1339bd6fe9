/*
 * Declares IENLight, an interface that adds nothing to ILight.
 */
namespace AuroraLight
{
    interface IENLight : ILight
    {
    }
}
