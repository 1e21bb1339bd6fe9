/*
 * Declares ILCPLight, an interface that adds nothing to ILight.
 */
namespace AuroraLight
{
    interface ILCPLight : ILight
    {
    }
}
