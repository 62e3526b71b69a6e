/*
 * Runs the app's startup order: base services, the log keeper, data services wired to the products
 * bank and localization, a login lock that follows the bank's busy state, the welcome screen and
 * UI switch. It then hands control to FlowController once the splash animation completes or
 * Timers.Wait(10) finishes, whichever comes first. Whenever a user exists, product, report-config
 * and team client data are requested.
 */
using UnityEngine;
using IxvoNo.Root;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.Common.Timers;
using IxvoNo.RootInterfaces;
using IxvoNo.NodeSystem;

namespace IxvoNo.Common
{
    public class Scenario : MonoBehaviour, IScenario
    {
        public void Run()
        {
            IxvoNo.Root.Root.RunBaseServices();

            IxvoNo.Core_old.GetLogKeeper();

            IxvoNo.Core_old.GetProductsBank().OnBusyStateChanged += isBusy =>
            {
                if (isBusy)
                {
                    // While the products bank is busy the screen is kept awake; when it goes idle
                    // the system sleep setting returns and unused assets are unloaded.
                    Screen.sleepTimeout = SleepTimeout.NeverSleep;
                }
                else
                {
                    Screen.sleepTimeout = SleepTimeout.SystemSetting;
                    Resources.UnloadUnusedAssets();
                }
            };

            IxvoNo.Root.Root.RunDataServices(IxvoNo.Core_old.GetProductsBank(), IxvoNo.Core_old.GetLocalization());

            // Login is locked first, then set to the bank's current busy state, and the handler
            // below keeps it in step with every later change.
            IxvoNo.Root.Root.Profile.Authentication.SetLoginLock(true);
            IxvoNo.Root.Root.Profile.Authentication.SetLoginLock(IxvoNo.Core_old.GetProductsBank().IsBusyNow);

            IxvoNo.Core_old.GetProductsBank().OnBusyStateChanged += isBusy =>
            {
                IxvoNo.Root.Root.Profile.Authentication.SetLoginLock(isBusy);
            };

            IxvoNo.Core_old.GetUIRoot().ShowWelcomeScreen();

            IxvoNo.Core_old.UIController.Switch();

            IxvoNo.Root.Root.Profile.UserExists.OnValueChanged += UserExists_OnValueChanged;
            // Called once with the current value so data is requested even when a user already
            // existed before the subscription.
            UserExists_OnValueChanged(IxvoNo.Root.Root.Profile.UserExists.Value);

            WaitForSplashAndGo();
        }

        private void UserExists_OnValueChanged(bool userExists)
        {
            if (userExists)
            {
                UserInfo user;
                TeamInfo team;
                if (IxvoNo.Root.Root.Profile.TryGetCurrents(out user, out team))
                {
                    IxvoNo.Root.Root.Data.Products.GetAll();
                    IxvoNo.Root.Root.Data.Products.GetSummaryReportConfig();

                    foreach (var clientId in team.clientIds)
                    {
                        IxvoNo.Root.Root.Data.Clients.Get(clientId);
                    }
                }
            }
        }

        private void WaitForSplashAndGo()
        {
            var animationCompleted = false;

            IxvoNo.Core_old.GetUIRoot().OnSplashScreenAnimationCompleted += () =>
            {
                animationCompleted = true;
            };

            var timeout = false;
            Timers.Timers.Wait(10).Done(() =>
            {
                timeout = true;
            });

            // Go runs once the splash animation ends or the timer fires, whichever is first, so
            // startup does not depend on the animation event alone.
            Timers.Timers.WaitForTrue(() => animationCompleted || timeout)
                .Done(() =>
                {
                    GetComponent<FlowController>().Go();
                });
        }
    }
}
