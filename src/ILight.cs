/*
 * Sets the contract both lights implement: LightValue mirrors per-channel brightness, InitInternal
 * opens the serial connection, and IsPortErrorInternal reports the communication flag. In ALTLight
 * and ERILight, the set and off methods return 0 on success and negative codes on failure.
 */
using System.Collections.Generic;
using Aurora.Api.Devices;

namespace AuroraLight
{
    interface ILight
    {
        int[] LightValue { get; set; }

        bool InitInternal(SerialConnConfig conn);

        int SetLightValueInternal(List<int> values);
        int SetLightValueInternal(int iChannel, int iValue);
        int OffLightInternal();
        int OffLightInternal(int iChannel);
        bool IsPortErrorInternal();
    }
}
