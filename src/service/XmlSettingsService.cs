/*
 * Saves, compares and loads the on/off state of tweaks through a small XML file. Its root is
 * DoNotSpy78-Settings, and each Setting element carries an ID and an Enabled attribute of "1" or
 * "0". Saving reads each tweak's TweakEnabled from the RegistryTweakService passed in. Comparing
 * and loading work on the check boxes of the ListView or TreeView chosen by
 * GlobalSettings.UseListViewInsteadOfTreeView, matching items by parsing each item's Name as an
 * integer ID. Loading can pass the updated view on to RegistryTweakService.ApplySettings.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using DoNotSpy78.global;

namespace DoNotSpy78.service
{
    internal class XmlSettingsService
    {
        #region public methodes

        /// <summary>
        /// Source of the tweak list written by SaveCurrentSettings, and the target of ApplySettings
        /// after a load.
        /// </summary>
        private readonly RegistryTweakService _registryTweakService;

        public XmlSettingsService(RegistryTweakService registryTweakService)
        {
            _registryTweakService = registryTweakService;
        }

        // get changes from XML and display them in GUI
        public void UseXmlToShowChangedSettings(bool silent, ref ListView listView, ref TreeView treeView,
            ref bool showingSettingComparision)
        {
            // Streams the file beside the executable. For each Setting whose Enabled value
            // disagrees with the matching item's check box, it greys, bolds and pads that item and
            // counts it; check states are left as they are. With no file, nothing happens.
            try
            {
                // Counts every mismatched element, so a file that lists the same ID twice counts
                // that item twice and pads it twice.
                var changedSettings = 0;
                // Only a file named DoNotSpy78-Settings.xml in Application.StartupPath is
                // compared, whereas SaveCurrentSettings writes to whatever path it is given.
                if (File.Exists(Path.Combine(Application.StartupPath, "DoNotSpy78-Settings.xml")))
                {
                    using (var reader = XmlReader.Create(Path.Combine(Application.StartupPath, "DoNotSpy78-Settings.xml")))
                    {
                        while (reader.Read())
                        {
                            // Only start elements matter; end tags, whitespace and text are passed
                            // over by the loop.
                            if (reader.IsStartElement())
                            {
                                switch (reader.Name)
                                {
                                    // The root element carries no data here; the Version attribute
                                    // written by SaveCurrentSettings is not read.
                                    case "DoNotSpy78-Settings":
                                        break;
                                    case "Setting":
                                        var id = reader["ID"];
                                        var enabled = reader["Enabled"];
                                        // Passes when either attribute exists. An element with
                                        // Enabled but no ID throws InvalidOperationException
                                        // below, which the general catch logs, ending the scan
                                        // without the summary dialog.
                                        if (id != null || enabled != null)
                                        {
                                            // A non-numeric ID throws FormatException and likewise
                                            // ends the scan through the general catch.
                                            var settingId = int.Parse(id ?? throw new InvalidOperationException());
                                            // Both paths apply the same rules; only the control
                                            // differs, with ListView items taking Font and
                                            // TreeView nodes taking NodeFont.
                                            if (GlobalSettings.UseListViewInsteadOfTreeView)
                                            {
                                                {
                                                    var foundIndex = -1;
                                                    // Linear search by ID; every item Name must parse as
                                                    // an integer or int.Parse throws, and only the first
                                                    // match is used.
                                                    for (var index = 0;
                                                        index < listView.Items.Count;
                                                        index++)
                                                    {
                                                        // This is an integer equality test, so a Name of
                                                        // "007" matches ID 7 because both sides are parsed.
                                                        if (int.Parse(listView.Items[index].Name).CompareTo(settingId) ==
                                                            0)
                                                        {
                                                            foundIndex = index;
                                                            break;
                                                        }
                                                    }

                                                    // IDs with no matching item are ignored, and so are
                                                    // items the file doesn't mention.
                                                    if (foundIndex != -1)
                                                    {
                                                        var nodeChecked =
                                                            listView.Items[foundIndex].Checked;
                                                        // Only the exact strings "1" and "0" count; any
                                                        // other Enabled value never marks a mismatch.
                                                        if (!nodeChecked && enabled == "1")
                                                        {
                                                            // not enabled but should
                                                            changedSettings += 1;
                                                            // Each run that finds the item still different
                                                            // appends another three spaces to its text.
                                                            listView.Items[foundIndex].ForeColor = Color.Gray;
                                                            listView.Items[foundIndex].Font =
                                                                new Font(listView.Font, FontStyle.Bold);
                                                            listView.Items[foundIndex].Text =
                                                                listView.Items[foundIndex].Text + "   ";
                                                        }
                                                        else if (nodeChecked && enabled == "0")
                                                        {
                                                            // enabled but should not
                                                            changedSettings += 1;
                                                            listView.Items[foundIndex].ForeColor = Color.Gray;
                                                            listView.Items[foundIndex].Font =
                                                                new Font(listView.Font, FontStyle.Bold);
                                                            listView.Items[foundIndex].Text =
                                                                listView.Items[foundIndex].Text + "   ";
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                {
                                                    var foundIndex = -1;
                                                    // Only top-level nodes in treeView.Nodes are
                                                    // searched, so a setting held in a child node is
                                                    // never matched.
                                                    for (var index = 0;
                                                        index < treeView.Nodes.Count;
                                                        index++)
                                                    {
                                                        if (int.Parse(treeView.Nodes[index].Name).CompareTo(settingId) == 0)
                                                        {
                                                            foundIndex = index;
                                                            break;
                                                        }
                                                    }

                                                    if (foundIndex != -1)
                                                    {
                                                        var nodeChecked =
                                                            treeView.Nodes[foundIndex].Checked;
                                                        if (!nodeChecked && enabled == "1")
                                                        {
                                                            // not enabled but should
                                                            changedSettings += 1;
                                                            treeView.Nodes[foundIndex].ForeColor = Color.Gray;
                                                            treeView.Nodes[foundIndex].NodeFont =
                                                                new Font(treeView.Font, FontStyle.Bold);
                                                            treeView.Nodes[foundIndex].Text =
                                                                treeView.Nodes[foundIndex].Text + "   ";
                                                        }
                                                        else if (nodeChecked && enabled == "0")
                                                        {
                                                            // enabled but should not
                                                            changedSettings += 1;
                                                            treeView.Nodes[foundIndex].ForeColor = Color.Gray;
                                                            treeView.Nodes[foundIndex].NodeFont =
                                                                new Font(treeView.Font, FontStyle.Bold);
                                                            treeView.Nodes[foundIndex].Text =
                                                                treeView.Nodes[foundIndex].Text + "   ";
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        break;
                                }
                            }
                        }
                    }

                    // The count is appended directly to the translated text. In silent mode the
                    // flag is not set, even when items were marked.
                    if (changedSettings > 0 &&
                        !silent) // don't show this Xml comparison when silent mode is selected
                    {
                        MessageBox.Show(LocalizationService.GetTranslation("Msg_Text_SettingsChanged") + changedSettings,
                            LocalizationService.GetTranslation("Msg_Title_SettingsChanged"), MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                        showingSettingComparision = true;
                    }
                }
            }
            catch (XmlException xex)
            {
                // A malformed file is logged and deleted, so the next run finds no file and
                // compares nothing; items marked before the bad XML was reached stay marked, and
                // no dialog appears.
                LogService.LogError(xex);
                // delete Settings xml file if there is garbage xml in it
                if (File.Exists(Path.Combine(Application.StartupPath, "DoNotSpy78-Settings.xml")))
                    File.Delete(Path.Combine(Application.StartupPath, "DoNotSpy78-Settings.xml"));
            }
            catch (Exception ex)
            {
                // Any other failure is only logged, and the caller gets no exception.
                LogService.LogError(ex);
            }
        }

        /// <summary>
        /// Copies the Enabled values of the XML file at xmlPath onto the view's check boxes and,
        /// when saveSettings is true, passes the view to RegistryTweakService.ApplySettings. With
        /// parameterSilentXmlApplyDoLog set, it also appends each matched setting's old and new
        /// state to log.txt.
        /// </summary>
        public void LoadAndApplySettingsFromXml(bool parameterSilentXmlApplyDoLog, bool saveSettings, string xmlPath,
            ref ListView listView, ref TreeView treeView, AssemblyInfo assemblyInfo)
        {
            try
            {
                if (parameterSilentXmlApplyDoLog) // replay analyse log
                {
                    // log.txt is a relative path, so it lands in the current working directory
                    // rather than Application.StartupPath; it is opened, and created if absent,
                    // even when the XML file turns out to be missing.
                    using (var logFile = File.AppendText("log.txt"))
                    {
                        // try to read setting from xml
                        if (!File.Exists(xmlPath))
                        {
                            // A missing file only shows this fixed English message; nothing is
                            // changed or applied, and the method returns normally.
                            MessageBox.Show("Settings XML not found!", "XML missing", MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                        }
                        else
                        {
                            // The reader is disposed at the end of this block, before the DONE
                            // line and ApplySettings.
                            using (var reader = XmlReader.Create(xmlPath))
                            {
                                while (reader.Read())
                                {
                                    if (!reader.IsStartElement()) continue;
                                    switch (reader.Name)
                                    {
                                        case "DoNotSpy78-Settings":
                                            break;
                                        case "Setting":
                                            var id = reader["ID"];
                                            var enabled = reader["Enabled"];
                                            // Unlike the compare method, this branch logs an
                                            // invalid entry only when both attributes are missing.
                                            // A missing ID alone throws below, and a missing
                                            // Enabled leaves enabled null, which unchecks the
                                            // item.
                                            if (id == null && enabled == null)
                                            {
                                                logFile.WriteLine("Invalid Settings XML!");
                                            }
                                            else
                                            {
                                                var settingId = int.Parse(id ?? throw new InvalidOperationException());
                                                // The header is written before the lookup, so an ID
                                                // without a matching item leaves a header with no
                                                // status lines.
                                                logFile.WriteLine("");
                                                logFile.WriteLine("--- Setting (" + id + ") ---");
                                                if (GlobalSettings.UseListViewInsteadOfTreeView)
                                                {
                                                    var foundIndex = -1;
                                                    for (var index = 0; index < listView.Items.Count; index++)
                                                    {
                                                        if (int.Parse(listView.Items[index].Name).CompareTo(settingId) == 0)
                                                        {
                                                            foundIndex = index;
                                                            break;
                                                        }
                                                    }

                                                    // Inside the switch, continue jumps to the next read
                                                    // of the while loop, passing over the break below.
                                                    if (foundIndex == -1) continue;
                                                    var nodeChecked = listView.Items[foundIndex].Checked;
                                                    logFile.WriteLine(nodeChecked
                                                        ? LocalizationService.GetTranslation("Log_Status_WasEnabled")
                                                        : LocalizationService.GetTranslation("Log_Status_WasDisabled"));
                                                    // The log records the check state before the change
                                                    // and the value from the file, even when the two
                                                    // agree.
                                                    logFile.WriteLine(enabled == "1"
                                                        ? LocalizationService.GetTranslation("Log_Status_IsEnabled")
                                                        : LocalizationService.GetTranslation("Log_Status_IsDisabled"));
                                                    // Any Enabled value other than "1" clears the check
                                                    // box, so "0", "true" or an empty value all disable
                                                    // the item.
                                                    listView.Items[foundIndex].Checked = enabled == "1";
                                                }
                                                else
                                                {
                                                    var foundIndex = -1;
                                                    for (var index = 0; index < treeView.Nodes.Count; index++)
                                                    {
                                                        if (int.Parse(treeView.Nodes[index].Name).CompareTo(settingId) == 0)
                                                        {
                                                            foundIndex = index;
                                                            break;
                                                        }
                                                    }

                                                    if (foundIndex == -1) continue;
                                                    var nodeChecked = treeView.Nodes[foundIndex].Checked;
                                                    logFile.WriteLine(nodeChecked
                                                        ? LocalizationService.GetTranslation("Log_Status_WasEnabled")
                                                        : LocalizationService.GetTranslation("Log_Status_WasDisabled"));
                                                    logFile.WriteLine(enabled == "1"
                                                        ? LocalizationService.GetTranslation("Log_Status_IsEnabled")
                                                        : LocalizationService.GetTranslation("Log_Status_IsDisabled"));
                                                    treeView.Nodes[foundIndex].Checked = enabled == "1";
                                                }
                                            }

                                            break;
                                    }
                                }
                            }

                            // The log is flushed and closed here, after all elements are read, so
                            // it is complete before ApplySettings runs.
                            logFile.WriteLine("************ DONE **********");
                            logFile.Flush();
                            logFile.Close();

                            if (saveSettings)
                                _registryTweakService.ApplySettings(true, ref treeView,
                                    ref listView, assemblyInfo);
                        }
                    }
                }
                else
                {
                    // Same matching as the logging branch, except that an element missing both
                    // attributes is skipped without a trace; an element missing only ID still
                    // throws.
                    if (!File.Exists(xmlPath))
                    {
                        MessageBox.Show("Settings XML not found!", "XML missing", MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                    }
                    else
                    {
                        using (var reader = XmlReader.Create(xmlPath))
                        {
                            while (reader.Read())
                            {
                                if (!reader.IsStartElement()) continue;
                                switch (reader.Name)
                                {
                                    case "DoNotSpy78-Settings":
                                        break;
                                    case "Setting":
                                        var id = reader["ID"];
                                        var enabled = reader["Enabled"];
                                        if (id != null || enabled != null)
                                        {
                                            var settingId = int.Parse(id ?? throw new InvalidOperationException());
                                            if (GlobalSettings.UseListViewInsteadOfTreeView)
                                            {
                                                var foundIndex = -1;
                                                for (var index = 0; index < listView.Items.Count; index++)
                                                {
                                                    if (int.Parse(listView.Items[index].Name).CompareTo(settingId) == 0)
                                                    {
                                                        foundIndex = index;
                                                        break;
                                                    }
                                                }

                                                if (foundIndex != -1)
                                                {
                                                    listView.Items[foundIndex].Checked = enabled == "1";
                                                }
                                            }
                                            else
                                            {
                                                var foundIndex = -1;
                                                for (var index = 0; index < treeView.Nodes.Count; index++)
                                                {
                                                    if (int.Parse(treeView.Nodes[index].Name).CompareTo(settingId) == 0)
                                                    {
                                                        foundIndex = index;
                                                        break;
                                                    }
                                                }

                                                if (foundIndex != -1)
                                                {
                                                    treeView.Nodes[foundIndex].Checked = enabled == "1";
                                                }
                                            }
                                        }

                                        break;
                                }
                            }
                        }
                        // Runs after the reader is disposed, so the XML file is closed before
                        // ApplySettings starts.
                        if (saveSettings)
                            _registryTweakService.ApplySettings(true, ref treeView,
                                ref listView, assemblyInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the other two methods, this one logs errors, shows them in a raw message
                // box and then rethrows them, so the caller must handle them too.
                LogService.LogError(ex);
                MessageBox.Show(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Writes each tweak's TweakEnabled from RegistryTweakService, not the current check-box
        /// state; both branches of the view switch produce identical output.
        /// </summary>
        public void SaveCurrentSettings(string path, AssemblyInfo assemblyInfo)
        {
            try
            {
                var xmlWriterSettings = new XmlWriterSettings
                {
                    Indent = true
                };

                // XmlWriter.Create replaces any existing file at path, and the using block
                // disposes the writer even when a later step fails.
                using (var writer = XmlWriter.Create(path, xmlWriterSettings))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("DoNotSpy78-Settings");
                    // The Version attribute and the German and English titles are written for
                    // readers of the file; loading and comparing use only ID and Enabled.
                    writer.WriteAttributeString("Version", assemblyInfo.AssemblyVersion);

                    if (GlobalSettings.UseListViewInsteadOfTreeView)
                    {
                        // Each tweak's element is written inside its own try, so one failing title
                        // lookup doesn't stop the rest.
                        foreach (var registryTweak in _registryTweakService.RegistryTweaks)
                        {
                            try
                            {
                                var id = registryTweak.Id;
                                writer.WriteStartElement("Setting");
                                // Titles come from the resource key Tweak_Title_ plus the id,
                                // looked up in the de and en cultures regardless of the current UI
                                // culture.
                                writer.WriteAttributeString("German",
                                    LocalizationService.GetTranslation("Tweak_Title_" + id,
                                        new CultureInfo("de")));
                                writer.WriteAttributeString("English",
                                    LocalizationService.GetTranslation("Tweak_Title_" + id,
                                        new CultureInfo("en")));

                                // Written with the invariant culture so that the integer
                                // round-trips through int.Parse on load.
                                writer.WriteAttributeString("ID",
                                    id.ToString(CultureInfo.InvariantCulture));
                                // "1" and "0" are the exact strings that the load and compare
                                // methods test.
                                writer.WriteAttributeString("Enabled",
                                    registryTweak.TweakEnabled ? "1" : "0");
                                writer.WriteEndElement();
                            }
                            catch (Exception ex)
                            {
                                // When the failure comes after WriteStartElement, this closes that
                                // Setting element so that later entries stay siblings; the failed
                                // entry keeps only the attributes written before the error.
                                writer.WriteEndElement();
                                LogService.LogError(ex);
                            }
                        }
                    }
                    else
                    {
                        foreach (var registryTweak in _registryTweakService.RegistryTweaks)
                        {
                            try
                            {
                                var id = registryTweak.Id;
                                writer.WriteStartElement("Setting");
                                writer.WriteAttributeString("German",
                                    LocalizationService.GetTranslation("Tweak_Title_" + id,
                                        new CultureInfo("de")));
                                writer.WriteAttributeString("English",
                                    LocalizationService.GetTranslation("Tweak_Title_" + id,
                                        new CultureInfo("en")));

                                writer.WriteAttributeString("ID",
                                    id.ToString(CultureInfo.InvariantCulture));
                                writer.WriteAttributeString("Enabled",
                                    registryTweak.TweakEnabled ? "1" : "0");
                                writer.WriteEndElement();
                            }
                            catch (Exception ex)
                            {
                                writer.WriteEndElement();
                                LogService.LogError(ex);
                            }
                        }
                    }

                    // Closes the root element; WriteEndDocument would also close any element still
                    // open.
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Flush();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and shown but not rethrown, so the caller can't tell a
                // failed save from a successful one.
                LogService.LogError(ex);
                MessageBox.Show(ex.Message);
            }
        }

        #endregion
    }
}
