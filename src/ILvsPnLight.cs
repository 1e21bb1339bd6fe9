/*
 * Adds GetMaxValueInternal, which returns an int, to the ILight contract.
 */
namespace AuroraLight
{
    interface ILvsPnLight : ILight 
    {
        int GetMaxValueInternal();
    }
}
