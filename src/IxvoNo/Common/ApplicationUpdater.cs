/*
 * Checks whether a newer client build has been published and, if so, downloads its installer so
 * the app can close and run it. CheckThatMyAppVersionIsRecent reads a version string from shared
 * settings. On a mismatch, DownloadNewVersion reads a URL setting and passes it to DownloadFile,
 * which saves the bytes to the temp cache. Each step reports through Deferred promises, and a
 * failure anywhere resolves the outer promise so startup carries on. A rejected outer promise is
 * the only outcome that fills commandsToStartInstaller, which CloseApplicationAndStartInstaller
 * later runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.Configuration;
using IxvoNo.DTS.Localization;
using IxvoNo.Root;
using IxvoNo.RootInterfaces;
using UnityEngine;

namespace IxvoNo.Common {

    public class ApplicationUpdater : MonoBehaviour, IApplicationUpdater  {

        /// <summary>
        /// Filled only after an installer has been saved; CloseApplicationAndStartInstaller starts
        /// each entry in array order.
        /// </summary>
        ShellCommand[] commandsToStartInstaller;
       
        /// <summary>
        /// Resolves when no update is needed or possible, and rejects once an installer is ready,
        /// so a rejection here means "quit and install" rather than an error.
        /// </summary>
        public IPromise CheckThatMyAppVersionIsRecent()
        {
            if (!Core_old.GetConfiguration().GetAutoUpdateClientFlag())
            {
                return Deferred.Resolved();
            }
            // A cached TestTools record can turn updating off in this build; the user then sees a
            // popup and the check resolves. With no cached record the check goes on.
            IxvoNo.Configuration.TestTools testTools;
            if (Root.Root.LocalCache.Typed.TryLoad(out testTools))
            {
                if (!testTools.enableAutoupdateInBuild)
                {
                    Core_old.GetUIRoot().ShowErrorPopup(LocalizationKey.WayToDeactivateClientPopup);
                    return Deferred.Resolved();
                }
            }

          
            Deferred deferred = new Deferred();
            Root.Root.Data.Settings.GetShared(Core_old.GetConfiguration().GetSettingsKeyForWindowsVersionAvailableCheck())
                .Done(ver =>
                {

                    // Any string difference starts an update, not only a higher number. With
                    // appVersion "1.10" and a setting of "1.9", the ordinal Equals fails and the
                    // 1.9 installer is fetched. An empty setting counts as up to date.
                    if (string.IsNullOrEmpty(ver) || Root.Root.GlobalConfig.appVersion.Equals(ver))
                    {
                        deferred.Resolve();
                        return;
                    }
                    else
                    {
                        LogHelper.Collector.LogInfo(this, "updating client " + Root.Root.GlobalConfig.appVersion + " to " + ver);
                        // The Windows download-link key and the "exe" extension are hard-coded
                        // here for every platform.
                        DownloadNewVersion( Core_old.GetConfiguration().GetSettingsKeyForWindowsVersionDownloadLink(), "exe")
                            .Done(installerPath =>
                            {
                                this.commandsToStartInstaller = new[]
                                {
                                    new ShellCommand {fileName = installerPath, arguments = ""}
                                };
                                // Rejecting is the signal that commandsToStartInstaller is now
                                // ready.
                                deferred.Reject();
                                return;
                            })
                            .Fail(() =>
                            {
                                // A failed download counts as "no update", so the app keeps
                                // running on the current version.
                                deferred.Resolve();
                                return;
                            });
                    }
                })
                .Fail(() =>
                {
                    deferred.Resolve();
                    return;
                });
            return deferred;
        }

        /// <summary>
        /// Returns the first subdirectory of parentFolder whose name ends in ".app", ignoring case,
        /// or null if there is none; the order is whatever Directory.GetDirectories returns.
        /// </summary>
        string FindDotAppDirectory(string parentFolder)
        {
            string[] directories = Directory.GetDirectories(parentFolder);
            foreach (var directory in directories)
            {
                if (directory.EndsWith(".app", StringComparison.OrdinalIgnoreCase)) 
                {
                    return directory;
                }
            }
            return null;
        }

        /// <summary>
        /// Looks up the download URL stored under urlSettingId and forwards DownloadFile's result;
        /// an empty URL, a failed lookup or a failed download all reject.
        /// </summary>
        IPromise<string> DownloadNewVersion(string urlSettingId, string fileExtension)
        {
            Deferred<string> deferred = new Deferred<string>();
            Root.Root.Data.Settings.GetShared(urlSettingId)
                .Done(downloadURL =>
                {
                    if (string.IsNullOrEmpty(downloadURL))
                    {
                        deferred.Reject();
                        return;
                    }

                    DownloadFile(downloadURL, fileExtension)
                        .Done(filePath =>
                        {
                            deferred.Resolve(filePath);
                            return;
                        })
                        .Fail(() =>
                        {
                            deferred.Reject();
                            return;
                        });

                    return;
                })
                .Fail(() =>
                {
                    deferred.Reject();
                    return;
                });
            return deferred;
        }

        IPromise<string> DownloadFile(string downloadURL, string fileExtension)
        {
            Deferred<string> deferred = new Deferred<string>();
            Core_old.GetWebDownloader().DownloadFileBinary(downloadURL)
                .Done(bytes =>
                {
                  
                    // Named after the running version, not the new one: appVersion "2.3" with
                    // "exe" gives "installer_2.3.exe" under Application.temporaryCachePath.
                    string fileName = "installer_" + Root.Root.GlobalConfig.appVersion + "." + fileExtension;
                    string filePath = Path.Combine(Application.temporaryCachePath, fileName);
                    Root.Root.FileSystemIO.SaveFile(bytes, filePath, true)
                        .Done(()=>
                        {
                            deferred.Resolve(filePath);
                            return;
                        })
                        .Fail(() =>
                        {
                            deferred.Reject();
                            return;
                        });
                    return;

                })
                .Fail(() =>
                {
                    deferred.Reject();
                    return;
                });
            return deferred;
        }




        /// <summary>
        /// If no installer was prepared, commandsToStartInstaller is null and the loop throws; the
        /// exception is logged and the finally block still quits the application.
        /// </summary>
        public void CloseApplicationAndStartInstaller()
        {
            try
            {
                foreach (var command in commandsToStartInstaller)
                {
                    var proc = new System.Diagnostics.Process();
                    // Shell execution lets the OS open the file by its path, with the arguments
                    // passed as given (empty for the installer).
                    proc.StartInfo.UseShellExecute = true;
                    proc.StartInfo.FileName = command.fileName;
                    proc.StartInfo.Arguments = command.arguments;
                    proc.Start();
                }                
            }
            catch (Exception e)
            {
                LogHelper.Collector.LogException(e);
            }
            finally
            {
                Application.Quit();
            }
        }
        

        class ShellCommand
        {
            public string fileName;
            public string arguments;
        }
    }
}
