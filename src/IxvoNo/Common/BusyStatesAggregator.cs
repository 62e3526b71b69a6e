/*
 * Merges download and server-sync activity into one nullable progress value and raises
 * OnBusyProgressChanged on every change. Start subscribes to the server API monitor, the web
 * downloader and the products bank, and OnDestroy removes the same handlers. Each notification
 * recomputes progress from these sources in a fixed priority and keeps Application.runInBackground
 * on while any of them is busy.
 */
using System;
using IxvoNo.Common.Timers;
using IxvoNo.Interfaces;
using IxvoNo.RootInterfaces;
using UnityEngine;

namespace IxvoNo.Common
{
    public class BusyStatesAggregator : MonoBehaviour, IBusyStatesAggregator
    {
        float? busyProgress;
        IServerAPIMonitor serverAPIMonitor;
        IWebDownloader webDownloader;
        IProductsBank productsBank;

        /// <summary>
        /// Starts with an empty handler so it can be invoked without a null check.
        /// </summary>
        public event Action<float?> OnBusyProgressChanged = x => { };

        public float? GetBusyProgress()
        {
            return busyProgress;
        }

        void Start()
        {
            serverAPIMonitor = Root.Root.ServerConnector.APIMonitor;
            webDownloader = Core_old.GetWebDownloader();
            productsBank = Core_old.GetProductsBank();

            serverAPIMonitor.IsBusy.OnValueChanged += SomeDownloadProgressChanged;
            serverAPIMonitor.SyncProgress.OnValueChanged += SomeDownloadProgressChanged;
            webDownloader.OnDownloadProgressChanged += SomeDownloadProgressChanged;
            productsBank.OnDownloadProgressChanged += SomeDownloadProgressChanged;
        }
       

        void OnDestroy()
        {
            serverAPIMonitor.IsBusy.OnValueChanged -= SomeDownloadProgressChanged;
            serverAPIMonitor.SyncProgress.OnValueChanged -= SomeDownloadProgressChanged;
            webDownloader.OnDownloadProgressChanged -= SomeDownloadProgressChanged;
            productsBank.OnDownloadProgressChanged -= SomeDownloadProgressChanged;
        }

        /// <summary>
        /// Adapters that ignore the event argument; progress is always re-read from the sources.
        /// </summary>
        void SomeDownloadProgressChanged(float a) { SomeDownloadProgressChanged(); }
        void SomeDownloadProgressChanged(bool a) { SomeDownloadProgressChanged(); }

        void SomeDownloadProgressChanged()
        {
            busyProgress = GetCurrentProgress();
            var newValue = GetCurrentProgress();
            OnBusyProgressChanged(newValue);
            
                
            UpdatePreventSleepMode(newValue.HasValue);
        }

        float? GetCurrentProgress()
        {
            // Priority: product bundle download first, then web download, then server sync
            // progress, which counts only while IsBusy is true. Null means idle.
            float? p = null;
            

            if (!p.HasValue)
            {
                p = productsBank.CurrentDownloadProgress;
            }

            if (!p.HasValue)
            {
                p = webDownloader.CurrentDownloadProgress;
            }

            if (!p.HasValue && serverAPIMonitor.IsBusy.Value)
            {
                p = serverAPIMonitor.SyncProgress.Value;
            }

            return p;
        }
         
        
        bool preventSleep;
        /// <summary>
        /// Acts only when the busy state flips. Turning background running off waits for
        /// Timers.Wait(3) and is skipped if work restarted meanwhile: progress going from 0.5 to
        /// null starts the wait, and a new download before it ends sets preventSleep back to true.
        /// In the editor, background running stays on.
        /// </summary>
        void UpdatePreventSleepMode(bool preventSleep)
        {
            if (this.preventSleep != preventSleep)
            {
                this.preventSleep = preventSleep; 
                if (this.preventSleep || Application.isEditor)
                {
                    Application.runInBackground = true;
                }
                else
                {
                    
                    Timers.Timers.Wait(3, null).Done(() =>
                    {
                        if(!this.preventSleep) Application.runInBackground = false;
                    });
                }
            }
        }
    }

   
}
