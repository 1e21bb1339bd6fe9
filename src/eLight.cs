/*
 * Lists the light kinds; LvsPn is 0 and the other members number upward from 1 in declaration
 * order.
 */
namespace AuroraLight
{
    public enum eLight
    {
        LvsPn = 0,
        ALT_4CH,
        ALT_8CH,
        ERI,
        LCP,
        IF,
        EN,
        PN,
    }
}
