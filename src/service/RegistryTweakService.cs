/*
 * Keeps the list of registry tweaks on offer, decides which ones apply to this machine, and
 * applies the user's choices from the list or tree view to the registry. Loading goes through the
 * repository, then a license check, then either an OS build range check or a product check. Only
 * tweaks still marked supported get translated text and an enabled state. A tweak counts as
 * enabled when every one of its settings reads as enabled. ApplySettings refuses to run twice at
 * once, may create a restore point first, writes only tweaks whose checkbox differs from their
 * recorded state, and re-reads each one to confirm.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using DoNotSpy78.global;
using static DoNotSpy78.global.Sys;
using DoNotSpy78.model;
using DoNotSpy78.repository;

namespace DoNotSpy78.service
{
    internal class RegistryTweakService
    {
        #region Private Variables

        private readonly RegistrySettingService _registrySettingService;
        private readonly RegistryService _registryService;
        private readonly RegistryTweakRepository _registryTweakRepository;
        private readonly XmlSettingsService _xmlSettingsService;
        private readonly RestorePointService _restorePointService;

        #endregion Private Variables

        #region Public Variables

        /// <summary>
        /// Replaced as a whole by PrepareAndGetRegistryTweaks; GetRegistryTweakById and
        /// ApplySettings look tweaks up here.
        /// </summary>
        public List<RegistryTweak> RegistryTweaks;
        /// <summary>
        /// True while ApplySettings runs, so a second call made meanwhile does nothing.
        /// </summary>
        public bool CurrentlyApplying;

        #endregion Public Variables

        #region Public Functions

        /// <summary>
        /// Loading runs at the end of construction, so the repository and restore point service are
        /// assigned before PrepareAndGetRegistryTweaks is called. An exception while loading is
        /// rethrown out of the constructor.
        /// </summary>
        public RegistryTweakService(RegistryTweakRepository registryTweakRepository, RestorePointService restorePointService)
        {
            _registryService = new RegistryService();
            _registrySettingService = new RegistrySettingService();
            _xmlSettingsService = new XmlSettingsService(this);
            RegistryTweaks = new List<RegistryTweak>();

            _registryTweakRepository = registryTweakRepository;
            _restorePointService = restorePointService;

            PrepareAndGetRegistryTweaks();
        }

        /// <summary>
        /// Linear search that returns the first tweak with that id, or null when none matches.
        /// ApplySettings passes each view item's Name parsed as the id.
        /// </summary>
        public RegistryTweak GetRegistryTweakById(int id)
        {
            try
            {
                foreach (var registryTweak in RegistryTweaks)
                {
                    if (registryTweak.Id == id)
                    {
                        return registryTweak;
                    }
                }
                
                return null;
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
                throw;
            }
        }

        public void PrepareAndGetRegistryTweaks()
        {
            try
            {
                // The old list is emptied before the reference is replaced, so any code still
                // holding the old list sees it empty.
                RegistryTweaks.Clear();
                RegistryTweaks = _registryTweakRepository.GetRegistryTweaks();

                foreach (var rt in RegistryTweaks)
                {
                    var curTweak = rt;

                    // first check license status... if pro is needed and lic is home, nothing will happen lol
                    CheckIfSupportedLicenseExists(ref curTweak);

                    // Tweaks not supported after the license check skip the product and build
                    // checks and never get text or an enabled state.
                    if (curTweak.SupportedOnThisMachine)
                    {
                        if (rt.SupportedProduct == SupportedProduct.Any)
                        {
                            // check if build id is supported, then show
                            CheckIfSupportedOnThisMachineByOsBuild(ref curTweak);
                        }
                        else
                        {
                            // check if one of the programs is installed, if yes, get build and then set flag to show it
                            CheckIfSupportedProductExists(ref curTweak);
                        }

                        // only get strings and check if enabled if it should be shown
                        if (curTweak.SupportedOnThisMachine)
                        {
                            // Hidden tweaks keep the Title, Text and TweakEnabled they were loaded
                            // with.
                            GetLocalizedStringsForSetting(ref curTweak);
                            CheckIfEnabled(ref curTweak);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
                throw;
            }
        }
        
        /// <summary>
        /// Only SupportedProduct.Any sets the tweak supported, and every other product leaves the
        /// flag as it is. When called from PrepareAndGetRegistryTweaks, that flag is already true
        /// from the license check.
        /// </summary>
        public void CheckIfSupportedProductExists(ref RegistryTweak curTweak)
        {
            try
            {
                switch (curTweak.SupportedProduct)
                {
                    case SupportedProduct.Any:
                        curTweak.SupportedOnThisMachine = true;
                        break;

                    case SupportedProduct.Office2013:
                        break;
                }
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
                throw;
            }
        }

        /// <summary>
        /// Any license marks the tweak supported, and Pro does so only when the running license is
        /// Pro; neither case ever sets the flag to false.
        /// </summary>
        public void CheckIfSupportedLicenseExists(ref RegistryTweak curTweak)
        {
            try
            {
                switch (curTweak.SupportedUserLicense)
                {
                    case SupportedUserLicense.Any:
                        curTweak.SupportedOnThisMachine = true;
                        break;

                    case SupportedUserLicense.Pro:
                        if (Form1.Licman.LicenseIsPro)
                        {
                            curTweak.SupportedOnThisMachine = true;
                        }
                        
                        break;
                }
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
                throw;
            }
        }

        /// <summary>
        /// Refreshes Title and Text for every tweak, including those hidden as unsupported, without
        /// touching support flags or enabled state.
        /// </summary>
        public void GetRegistryTweaksWithDifferentLanguage()
        {
            try
            {
                foreach (var rt in RegistryTweaks)
                {
                    var curTweak = rt;
                    GetLocalizedStringsForSetting(ref curTweak);
                }
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
                throw;
            }
        }

        /// <summary>
        /// Re-reads every setting straight from the registry and records the tweak as enabled only
        /// if each result is true; an undecided (null) result counts against it. A tweak with no
        /// settings counts as enabled. Unlike the other checks in this class, an exception here is
        /// logged and answered with false.
        /// </summary>
        public bool TweakIsEnabledAndShouldBeChecked(ref RegistryTweak registryTweak) // should be checked / is applied
        {
            try
            {
                var tweakEnabled = true;
                var count = registryTweak.RegistrySettings.Count;
                var currentSettingStatus = new bool?[count];

                for (int i = 0; i < count; i++)
                {
                    // The same order as RegistrySettingService: the HKEY_CURRENT_USER copy decides
                    // when it exists, and the machine value is read only if the user copy matches
                    // neither data.
                    if(registryTweak.RegistrySettings[i].RegistryKey.Contains("HKEY_LOCAL_MACHINE")) // Microsoft.Win32.Registry.LocalMachine.Name == "HKEY_LOCAL_MACHINE" and Microsoft.Win32.Registry.CurrentUser.Name == "HKEY_CURRENT_USER"
                    {
                        string regKeyHKCUModded = registryTweak.RegistrySettings[i].RegistryKey.Replace("HKEY_LOCAL_MACHINE", "HKEY_CURRENT_USER");
                        
                        if (_registryService.RegistryValueExists(regKeyHKCUModded, registryTweak.RegistrySettings[i].RegistryValue))
                        {
                            var status = _registryService.SettingIsEnabled(regKeyHKCUModded, registryTweak.RegistrySettings[i].RegistryValue, registryTweak.RegistrySettings[i].ValueDataEnabled.ToString(), registryTweak.RegistrySettings[i].ValueDataDisabled.ToString());
                            
                            if(status == null)
                            {
                                currentSettingStatus[i] = _registryService.SettingIsEnabled(registryTweak.RegistrySettings[i].RegistryKey, registryTweak.RegistrySettings[i].RegistryValue, registryTweak.RegistrySettings[i].ValueDataEnabled.ToString(), registryTweak.RegistrySettings[i].ValueDataDisabled.ToString());
                            }
                            else
                            {
                                currentSettingStatus[i] = status;
                            }
                        }
                        else
                        {
                            currentSettingStatus[i] = _registryService.SettingIsEnabled(registryTweak.RegistrySettings[i].RegistryKey, registryTweak.RegistrySettings[i].RegistryValue, registryTweak.RegistrySettings[i].ValueDataEnabled.ToString(), registryTweak.RegistrySettings[i].ValueDataDisabled.ToString());
                        }
                    }
                    else
                    {
                        currentSettingStatus[i] = _registryService.SettingIsEnabled(registryTweak.RegistrySettings[i].RegistryKey, registryTweak.RegistrySettings[i].RegistryValue, registryTweak.RegistrySettings[i].ValueDataEnabled.ToString(), registryTweak.RegistrySettings[i].ValueDataDisabled.ToString());
                    }
                }

                // Readings of true, null, true stop the loop at the null, so the tweak counts as
                // not enabled.
                foreach (var cur in currentSettingStatus)
                {
                    if (cur != true)
                    {
                        tweakEnabled = false;
                        break;
                    }
                }

                registryTweak.TweakEnabled = tweakEnabled;
                return tweakEnabled;
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
                return false;
            }
        }

        /// <summary>
        /// Asks RegistrySettingService about each setting, which already turns undecided into
        /// false, and sets TweakEnabled only when every setting reports true; an empty setting list
        /// gives true.
        /// </summary>
        public void CheckIfEnabled(ref RegistryTweak registryTweak)
        {
            try
            {
                var currentSettingStatus = new bool?[registryTweak.RegistrySettings.Count];

                for (var i = 0; i < registryTweak.RegistrySettings.Count; i++)
                {
                    var curRegistrySetting = registryTweak.RegistrySettings[i];
                    _registrySettingService.CheckIfRegistrySettingIsEnabled(ref curRegistrySetting);
                    currentSettingStatus[i] = curRegistrySetting.SettingEnabled;
                }

                var tweakEnabled = true;

                foreach (var cur in currentSettingStatus)
                {
                    if (cur != true)
                    {
                        tweakEnabled = false;
                        break;
                    }
                }

                registryTweak.TweakEnabled = tweakEnabled;
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
                throw;
            }
        }

        /// <summary>
        /// Translation keys are built from the id, so tweak 12 reads Tweak_Title_12 and
        /// Tweak_Text_12.
        /// </summary>
        public void GetLocalizedStringsForSetting(ref RegistryTweak registryTweak)
        {
            try
            {
                registryTweak.Title = LocalizationService.GetTranslation("Tweak_Title_" + registryTweak.Id);
                registryTweak.Text = LocalizationService.GetTranslation("Tweak_Text_" + registryTweak.Id);
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
                throw;
            }
        }

        /// <summary>
        /// A bound of -1 means no bound, and both bounds are exclusive. With SupportedBuildAfter
        /// 10000 and SupportedBuildBefore 15000, build 14393 is supported while 10000 and 15000 are
        /// not. With only SupportedBuildAfter 10000, any build above 10000 is supported.
        /// </summary>
        public void CheckIfSupportedOnThisMachineByOsBuild(ref RegistryTweak registryTweak)
        {
            try
            {
                // Starts from unsupported, so this result replaces whatever the license check set.
                registryTweak.SupportedOnThisMachine = false;

                // With the fake-build setting on, the shared build number is overwritten for the
                // rest of the run, not only for this tweak.
                if (GlobalSettings.DevFakeBuildNumber)
                {
                    SysInfo.Info.Build = GlobalSettings.DevFakeBuild;
                }

                if (registryTweak.SupportedBuildBefore == -1 && registryTweak.SupportedBuildAfter == -1)
                {
                    registryTweak.SupportedOnThisMachine = true; // should work on all windows versions
                }
                else if (registryTweak.SupportedBuildAfter == -1)
                {
                    if (SysInfo.Info.Build < registryTweak.SupportedBuildBefore) // "<" because SupportedBuildBefore is the next versions RELEASE/"live" build number and if machine has a lower build number it can get patched
                    {
                        registryTweak.SupportedOnThisMachine = true;
                    }
                }
                else if (registryTweak.SupportedBuildBefore == -1)
                {
                    if (SysInfo.Info.Build > registryTweak.SupportedBuildAfter)
                    {
                        registryTweak.SupportedOnThisMachine = true;
                    }
                }
                else
                {
                    if (SysInfo.Info.Build > registryTweak.SupportedBuildAfter && SysInfo.Info.Build < registryTweak.SupportedBuildBefore)
                    {
                        registryTweak.SupportedOnThisMachine = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
                throw;
            }
        }

        // for button pressed and silent applying
        public void ApplySettings(bool silent, ref TreeView treeView, ref ListView listView, AssemblyInfo assemblyInfo)
        {
            try
            {
                // A call made while another apply is running returns at once. In interactive mode
                // a restore point is attempted first; when RestorePoint returns false, the apply
                // stops and the flag is cleared.
                if (!CurrentlyApplying)
                {
                    CurrentlyApplying = true;

                    if (!silent)
                    {
                        if (!_restorePointService.RestorePoint(false))
                        {
                            CurrentlyApplying = false;
                            return;
                        }
                    }

                    // Only the view chosen by the global setting is read, and the other one is
                    // ignored. An item whose Name is not an integer makes int.Parse throw, and
                    // that exception leaves this method.
                    if (GlobalSettings.UseListViewInsteadOfTreeView)
                    {
                        // Get the list view
                        for (var i = 0; i < listView.Items.Count; i++)
                        {
                            try
                            {
                                var cur = listView.Items[i];
                                var registryTweak = GetRegistryTweakById(int.Parse(cur.Name));

                                if (!cur.Checked)
                                {
                                    // ignore tasks, the task queue can't be applied here, applying happens in the Form1-Class after the settings are saved
                                    if (registryTweak.TweakEnabled && (cur.Tag == null || !cur.Tag.Equals("task")))
                                    {
                                        // Passing true writes each setting's disabled data and
                                        // sets TweakEnabled to false. The re-read below sets
                                        // TweakEnabled back to true if the registry still reads as
                                        // enabled.
                                        _registryService.SetRegistryTweak(ref registryTweak, true);

                                        // bugfix: registry settings can be changed outside of this app (e.g. by the telemetry service/usoclient), that's why I have to check if the setting is actually disabled
                                        if (TweakIsEnabledAndShouldBeChecked(ref registryTweak))
                                        {
                                            cur.Checked = true;
                                            MessageBox.Show("error saving: " + registryTweak.Id.ToString());
                                        }
                                    }
                                }
                                else
                                {
                                    // cur.Checked is already true in this branch, so only the
                                    // TweakEnabled test decides; a checked item whose tweak is
                                    // already enabled is left alone.
                                    if (cur.Checked && !registryTweak.TweakEnabled)
                                    {
                                        // ignore tasks, the task queue can't be applied here, applying happens in the Form1-Class after the settings are saved
                                        if (cur.Tag == null || !cur.Tag.Equals("task"))
                                        {
                                            // Passing false writes the enabled data. If the
                                            // re-read finds the tweak still not fully enabled, the
                                            // checkbox is cleared to match the registry.
                                            _registryService.SetRegistryTweak(ref registryTweak, false);

                                            // bugfix: registry settings can be changed outside of this app (e.g. by the telemetry service/usoclient), that's why I have to check if the setting is actually disabled
                                            if (!TweakIsEnabledAndShouldBeChecked(ref registryTweak))
                                            {
                                                cur.Checked = false;
                                                MessageBox.Show("error saving: " + registryTweak.Id.ToString());
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                LogService.LogError(ex);
                                throw;
                            }
                        }
                    }
                    else
                    {
                        // Get the tree view
                        for (int i = 0; i < treeView.Nodes.Count; i++)
                        {
                            try
                            {
                                // Only top-level nodes are visited, because Nodes holds just the
                                // tree's first level.
                                var cur = treeView.Nodes[i];
                                var registryTweak = GetRegistryTweakById(int.Parse(cur.Name));

                                // Makes the same decisions as the list view branch, with the two
                                // tests of the unchecked case joined in one condition.
                                if (!cur.Checked && registryTweak.TweakEnabled)
                                {
                                    // ignore tasks, the task queue can't be applied here, applying happens in the Form1-Class after the settings are saved
                                    if (cur.Tag == null || !cur.Tag.Equals("task"))
                                    {
                                        _registryService.SetRegistryTweak(ref registryTweak, true);

                                        // bugfix: registry settings can be changed outside of this app (e.g. by the telemetry service/usoclient), that's why I have to check if the setting is actually disabled
                                        if (TweakIsEnabledAndShouldBeChecked(ref registryTweak))
                                        {
                                            cur.Checked = true;
                                            MessageBox.Show("error saving: " + registryTweak.Id.ToString());
                                        }
                                    }
                                }
                                else
                                {
                                    if (cur.Checked && !registryTweak.TweakEnabled)
                                    {
                                        // ignore tasks, the task queue can't be applied here, applying happens in the Form1-Class after the settings are saved
                                        if (cur.Tag == null || !cur.Tag.Equals("task"))
                                        {
                                            _registryService.SetRegistryTweak(ref registryTweak, false);

                                            // bugfix: registry settings can be changed outside of this app (e.g. by the telemetry service/usoclient), that's why I have to check if the setting is actually disabled
                                            if (!TweakIsEnabledAndShouldBeChecked(ref registryTweak))
                                            {
                                                cur.Checked = false;
                                                MessageBox.Show("error saving: " + registryTweak.Id.ToString());
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                LogService.LogError(ex);
                                throw;
                            }
                        }
                    }

                    // Settings are saved to an XML file beside the executable only in interactive
                    // runs under a Pro license, after all tweaks were written.
                    if (!silent && Form1.Licman.LicenseIsPro)
                    {
                        _xmlSettingsService.SaveCurrentSettings(Path.Combine(Application.StartupPath, "DoNotSpy78-Settings.xml"), assemblyInfo);
                    }

                    if (!silent)
                    {
                        MessageBox.Show(LocalizationService.GetTranslation("Msg_Text_SuccessfullyApplied"), LocalizationService.GetTranslation("Msg_Title_SuccessfullyApplied"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        // Silent start sets all values and then exits, because Task can't close the app after the timespan elapsed
                        Environment.Exit(0);
                    }

                    // Only interactive runs reach this line, because silent mode has already
                    // exited the process; clearing the flag allows the next apply.
                    CurrentlyApplying = false;
                }
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
                throw;
            }
        }

        #endregion Public Functions
    }
}
