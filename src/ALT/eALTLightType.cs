/*
 * Each member's value equals its channel count, which ALTLight uses directly as the array length
 * and the channel bound.
 */
namespace AuroraLight.ALT
{
    public enum eALTLightType
    {
        Light_4CH = 4,
        Light_8CH = 8,
    }
}
