/*
 * Declares IPNLight, an interface that adds nothing to ILight.
 */
namespace AuroraLight
{
    interface IPNLight : ILight
    {
    }
}
