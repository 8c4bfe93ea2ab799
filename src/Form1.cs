/*
 * Main window that lists the registry tweaks described in Tweaks.txt beside the program as
 * checkable entries, then applies them, loads XML settings or relabels them in another language
 * through services. The constructor builds the repository, restore point service, tweak service
 * and XML settings service in that order, because each later service takes the one before it.
 * Entries go into either a list view or a tree view, chosen by a global setting, and each entry's
 * Name holds its tweak Id so SetLanguage can find the tweak again. Both view fields are passed by
 * ref, so the services may replace the instances the form holds.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using DoNotSpy78.global;
using DoNotSpy78.repository;
using DoNotSpy78.service;
using static DoNotSpy78.global.Sys;

namespace DoNotSpy78
{
    internal class Form1 : Form
    {
        #region Public Variables

        /// <summary>
        /// Static, so it is built once, when the class is first used, and its constructor reads the
        /// licence from the registry.
        /// </summary>
        public static LicenseManager Licman = new LicenseManager();

        #endregion Public Variables

        #region Private Variables

        private readonly AssemblyInfo _assemblyInfo = new AssemblyInfo();
        private readonly RestorePointService _restorePointService;
        private readonly RegistryTweakService _registryTweakService;
        private readonly XmlSettingsService _xmlSettingsService;
        /// <summary>
        /// Both views are always created, but only one is added to the window; the other stays
        /// empty and is still handed to the services.
        /// </summary>
        private TreeView _treeView = new TreeView { Dock = DockStyle.Fill, CheckBoxes = true, ShowNodeToolTips = true };
        private ListView _listView = new ListView { Dock = DockStyle.Fill, CheckBoxes = true, ShowItemToolTips = true, View = View.List };
        /// <summary>
        /// Passed by ref when the form is shown, so the XML settings service sets this flag, not
        /// the form.
        /// </summary>
        private bool _showingSettingComparision;

        #endregion Private Variables

        #region Public Functions

        public Form1()
        {
            // Runs before the services are built, so it only wires handlers and must not call
            // them.
            InitializeComponent();

            // ReadAllLines throws if Tweaks.txt is missing, and then the form cannot be
            // constructed.
            var tweakLines = File.ReadAllLines(Path.Combine(Application.StartupPath, "Tweaks.txt"));
            var registryTweakRepository = new RegistryTweakRepository(SysInfo.Info.Os, false, tweakLines, null);
            _restorePointService = new RestorePointService();
            _registryTweakService = new RegistryTweakService(registryTweakRepository, _restorePointService);
            _xmlSettingsService = new XmlSettingsService(_registryTweakService);

            foreach (var registryTweak in _registryTweakService.RegistryTweaks)
            {
                // Unsupported tweaks get no entry, so later loops over the views only see
                // supported ones.
                if (!registryTweak.SupportedOnThisMachine)
                {
                    continue;
                }

                // For example, Id 12 becomes "12", which SetLanguage turns back into 12 with
                // int.Parse.
                var id = registryTweak.Id.ToString(CultureInfo.InvariantCulture);
                if (GlobalSettings.UseListViewInsteadOfTreeView)
                {
                    _listView.Items.Add(new ListViewItem(registryTweak.Title) { Name = id, Checked = registryTweak.TweakEnabled, ToolTipText = registryTweak.Text });
                }
                else
                {
                    _treeView.Nodes.Add(new TreeNode(registryTweak.Title) { Name = id, Checked = registryTweak.TweakEnabled, ToolTipText = registryTweak.Text });
                }
            }
        }

        /// <summary>
        /// Same call as the Load settings menu item, except the second flag is true and doLog comes
        /// from the caller.
        /// </summary>
        public void ApplySettingsFromXmlSilently(string xmlPath, bool doLog)
        {
            _xmlSettingsService.LoadAndApplySettingsFromXml(doLog, true, xmlPath, ref _listView, ref _treeView, _assemblyInfo);
        }

        #endregion Public Functions

        #region Private Functions

        private void InitializeComponent()
        {
            var menuStrip = new MenuStrip();
            var fileMenu = new ToolStripMenuItem("File");
            fileMenu.DropDownItems.Add("Load settings...", null, LoadSettings_Click);
            var languageMenu = new ToolStripMenuItem("Language");
            languageMenu.DropDownItems.Add("English", null, (sender, e) => SetLanguage("en"));
            languageMenu.DropDownItems.Add("Deutsch", null, (sender, e) => SetLanguage("de"));
            menuStrip.Items.Add(fileMenu);
            menuStrip.Items.Add(languageMenu);

            var buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            var applyButton = new Button { Text = "Apply", AutoSize = true };
            applyButton.Click += Apply_Click;
            var restorePointButton = new Button { Text = "Restore point", AutoSize = true };
            restorePointButton.Click += (sender, e) => _restorePointService.RestorePoint(true);
            buttonPanel.Controls.Add(applyButton);
            buttonPanel.Controls.Add(restorePointButton);

            Controls.Add(GlobalSettings.UseListViewInsteadOfTreeView ? (Control)_listView : _treeView);
            Controls.Add(buttonPanel);
            Controls.Add(menuStrip);
            MainMenuStrip = menuStrip;
            Text = "DoNotSpy78";
            Width = 560;
            Height = 420;
            Shown += (sender, e) => _xmlSettingsService.UseXmlToShowChangedSettings(false, ref _listView, ref _treeView, ref _showingSettingComparision);
        }

        private void Apply_Click(object sender, EventArgs e)
        {
            try
            {
                _registryTweakService.ApplySettings(false, ref _treeView, ref _listView, _assemblyInfo);
            }
            catch (Exception ex)
            {
                // Only the exception message is shown; nothing is logged here.
                MessageBox.Show(ex.Message, "DoNotSpy78", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void LoadSettings_Click(object sender, EventArgs e)
        {
            using (var openFileDialog = new OpenFileDialog { Filter = "Settings XML (*.xml)|*.xml" })
            {
                // Cancelling the dialog leaves the settings untouched.
                if (openFileDialog.ShowDialog(this) == DialogResult.OK)
                {
                    try
                    {
                        _xmlSettingsService.LoadAndApplySettingsFromXml(false, false, openFileDialog.FileName, ref _listView, ref _treeView, _assemblyInfo);
                    }
                    catch (Exception)
                    {
                        // the service has already logged the error and shown its message
                    }
                }
            }
        }

        private void SetLanguage(string cultureName)
        {
            // The culture must change before the tweaks are reloaded, so the service reads texts
            // in the new language.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureName);
            _registryTweakService.GetRegistryTweaksWithDifferentLanguage();

            foreach (TreeNode treeNode in _treeView.Nodes)
            {
                // Entries whose Name is not a number would make int.Parse throw here.
                var registryTweak = _registryTweakService.GetRegistryTweakById(int.Parse(treeNode.Name));
                treeNode.Text = registryTweak.Title;
                treeNode.ToolTipText = registryTweak.Text;
            }

            foreach (ListViewItem listViewItem in _listView.Items)
            {
                var registryTweak = _registryTweakService.GetRegistryTweakById(int.Parse(listViewItem.Name));
                listViewItem.Text = registryTweak.Title;
                listViewItem.ToolTipText = registryTweak.Text;
            }
        }

        #endregion Private Functions
    }
}
