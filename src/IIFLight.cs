/*
 * Declares IIFLight, an interface that adds nothing to ILight.
 */
namespace AuroraLight
{
    interface IIFLight : ILight
    {
    }
}
