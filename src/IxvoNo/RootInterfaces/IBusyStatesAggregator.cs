/*
 * Reports a busy progress that may be null, with an event carrying new values.
 */
using IxvoNo.Root;
using IxvoNo.UI.Forms;
using System;

namespace IxvoNo.RootInterfaces
{
    public interface IBusyStatesAggregator
    {
        event Action<float?> OnBusyProgressChanged;
        float? GetBusyProgress();
    }
}
