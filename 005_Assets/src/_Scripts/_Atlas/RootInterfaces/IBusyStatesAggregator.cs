using IxvoNo.Root;
using IxvoNo.Scenarios;
using IxvoNo.UI.Forms;
using IxvoNo.UI.Forms.Dialogs;
using System;

namespace IxvoNo.RootInterfaces
{
    public interface IBusyStatesAggregator
    {
        event Action<float?> OnBusyProgressChanged;
        float? GetBusyProgress();
    }
}
