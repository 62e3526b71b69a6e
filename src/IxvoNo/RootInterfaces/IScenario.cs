/*
 * Something runnable with a single Run call and no result.
 */
using IxvoNo.Root;
using IxvoNo.UI.Forms;
using UnityEngine;

namespace IxvoNo.RootInterfaces
{
    public interface IScenario
    {
        void Run();
    }
}
