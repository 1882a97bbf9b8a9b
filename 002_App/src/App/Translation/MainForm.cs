/*
 * A Windows Forms window that manages the local translation engine. It lists every catalog
 * language with its install status and description, and has buttons to install the engine, install
 * a language pair, import files, open the pack folder, refresh and close. Each handler calls
 * ArgosEngine or PackPaths on the UI thread and then calls LoadModels, so the grid and status line
 * show the new state. Errors from engine calls appear in a message box, and the status label then
 * shows a failure text.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace App.Translation
{
    internal class MainForm : Form
    {
        /// <summary>
        /// Read-only grid with four columns. LoadModels adds cells by position, so the column order
        /// set in BuildInterface must match the order of values in each row.
        /// </summary>
        private DataGridView _grid;
        private ComboBox _sourceCombo;
        private ComboBox _targetCombo;
        private Label _statusLabel;

        /// <summary>
        /// BuildInterface must run before LoadModels, because LoadModels clears and fills _grid.
        /// </summary>
        public MainForm()
        {
            Text = Resources.UiStrings.ox();
            Width = 760;
            Height = 590;
            StartPosition = FormStartPosition.CenterParent;

            BuildInterface();
            LoadModels();
        }

        private void BuildInterface()
        {
            var instructions = new Label { Left = 14, Top = 12, Width = 700, Height = 34, Text = Resources.UiStrings.oY() };
            _grid = new DataGridView { Left = 14, Top = 52, Width = 710, Height = 345, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
            _grid.Columns.Add(new DataGridViewTextBoxColumn { Name = Resources.UiStrings.kJ(), HeaderText = Resources.UiStrings.kJ(), Width = 190, ReadOnly = true, FillWeight = 23 });
            _grid.Columns.Add(new DataGridViewTextBoxColumn { Name = Resources.UiStrings.oy(), HeaderText = Resources.UiStrings.oy(), Width = 80, ReadOnly = true });
            _grid.Columns.Add(new DataGridViewTextBoxColumn { Name = Resources.UiStrings.DW(), HeaderText = Resources.UiStrings.DW(), Width = 105, ReadOnly = true, FillWeight = 15 });
            _grid.Columns.Add(new DataGridViewTextBoxColumn { Name = Resources.UiStrings.cP(), HeaderText = Resources.UiStrings.cP(), Width = 420, ReadOnly = true, FillWeight = 52 });

            var install = new Button { Left = 14, Top = 410, Width = 145, Height = 30, Text = Resources.UiStrings.oZ() };
            install.Click += InstallRuntime;

            var pairLabel = new Label { Left = 175, Top = 416, Width = 45, Text = Resources.UiStrings.oz() };
            _sourceCombo = new ComboBox { Left = 220, Top = 412, Width = 145, DropDownStyle = ComboBoxStyle.DropDownList };
            var toLabel = new Label { Left = 375, Top = 416, Width = 30, Text = Resources.UiStrings.PA() };
            _targetCombo = new ComboBox { Left = 405, Top = 412, Width = 145, DropDownStyle = ComboBoxStyle.DropDownList };
            // Both combo boxes get the same LanguageOption objects, in catalog order. SelectCode
            // and InstallLanguage later read them back by their Code.
            foreach (var language in LanguageCatalog.GetLanguages())
            {
                _sourceCombo.Items.Add(language);
                _targetCombo.Items.Add(language);
            }
            // Preselects the codes held in resources. SelectCode falls back to the first item when
            // no code matches.
            SelectCode(_sourceCombo, Resources.UiStrings.nt());
            SelectCode(_targetCombo, Resources.UiStrings.jp());
            var installPair = new Button { Left = 565, Top = 410, Width = 160, Height = 30, Text = Resources.UiStrings.Pa() };
            installPair.Click += InstallLanguage;

            var importPackage = new Button { Left = 14, Top = 450, Width = 120, Height = 30, Text = Resources.UiStrings.PB() };
            importPackage.Click += ImportPackage;
            var openFolder = new Button { Left = 144, Top = 450, Width = 120, Height = 30, Text = Resources.UiStrings.Pb() };
            openFolder.Click += OpenLanguageFolder;
            var refresh = new Button { Left = 274, Top = 450, Width = 90, Height = 30, Text = Resources.UiStrings.Ks() };
            refresh.Click += delegate { LoadModels(); };
            var close = new Button { Left = 634, Top = 450, Width = 90, Height = 30, Text = Resources.UiStrings.r() };
            close.Click += delegate { Close(); };
            _statusLabel = new Label { Left = 14, Top = 495, Width = 710, Height = 36, Text = ArgosEngine.DescribeEngineStatus() };

            Controls.AddRange(new Control[] { instructions, _grid, install, pairLabel, _sourceCombo, toLabel, _targetCombo, installPair, importPackage, openFolder, refresh, close, _statusLabel });
        }

        /// <summary>
        /// Rebuilds the grid from scratch, with one row per catalog language: name, code, install
        /// status and description. The status label is refreshed as well, because installs change
        /// whether the engine is present.
        /// </summary>
        private void LoadModels()
        {
            _grid.Rows.Clear();
            foreach (var item in LanguageCatalog.GetLanguages())
            {
                _grid.Rows.Add(new object[] { item.Name, item.Code, LanguageCatalog.GetInstallStatus(item.Code), LanguageCatalog.DescribeLanguage(item.Code) });
            }
            if (_statusLabel != null) _statusLabel.Text = ArgosEngine.DescribeEngineStatus();
        }

        /// <summary>
        /// Selects the first LanguageOption whose Code equals the given code, ignoring case; for
        /// example "EN" matches an item with Code "en". With no match the first item is selected,
        /// and an empty list is left with no selection.
        /// </summary>
        private static void SelectCode(ComboBox combo, string code)
        {
            for (int i = 0; i < combo.Items.Count; i++)
            {
                if (combo.Items[i] is LanguageOption item && string.Equals(item.Code, code, StringComparison.OrdinalIgnoreCase))
                {
                    combo.SelectedIndex = i;
                    return;
                }
            }
            if (combo.Items.Count > 0) combo.SelectedIndex = 0;
        }

        private void InstallRuntime(object sender, EventArgs e)
        {
            try
            {
                _statusLabel.Text = Resources.UiStrings.PC();
                // DoEvents lets the new status text paint before the install call blocks the UI
                // thread, which can take minutes.
                Application.DoEvents();
                ArgosEngine.InstallEngine(this);
                LoadModels();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Resources.UiStrings.ox(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                _statusLabel.Text = Resources.UiStrings.Pc();
            }
        }

        /// <summary>
        /// Does nothing when either combo box has no selection. The engine itself refuses a pair
        /// whose codes normalize to the same value; any exception is shown, and a failure text
        /// replaces the status.
        /// </summary>
        private void InstallLanguage(object sender, EventArgs e)
        {
            var from = _sourceCombo.SelectedItem as LanguageOption;
            var to = _targetCombo.SelectedItem as LanguageOption;
            if (from == null || to == null) return;
            try
            {
                _statusLabel.Text = Resources.UiStrings.PD() + from.Code + Resources.UiStrings.Pd() + to.Code + Resources.UiStrings.gl();
                Application.DoEvents();
                ArgosEngine.InstallLanguagePair(this, from.Code, to.Code);
                LoadModels();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Resources.UiStrings.ox(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                _statusLabel.Text = Resources.UiStrings.PE();
            }
        }

        /// <summary>
        /// The user can pick several files, and each is handled by its extension. A file whose
        /// extension matches the resource value (ignoring case) is passed to
        /// ArgosEngine.InstallLanguagePackage. Any other file is copied into the pack folder under
        /// its own base name, overwriting a file with the same name.
        /// </summary>
        private void ImportPackage(object sender, EventArgs e)
        {
            // Creates the pack folders first, so GetPackPath points into an existing directory
            // when files are copied.
            PackPaths.EnsureDirectories();
            using (var dialog = new OpenFileDialog())
            {
                dialog.Title = Resources.UiStrings.Pe();
                dialog.Filter = Resources.UiStrings.PF();
                dialog.Multiselect = true;
                // Cancelling returns before LoadModels, so the grid is not refreshed.
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                foreach (var file in dialog.FileNames)
                {
                    if (string.Equals(System.IO.Path.GetExtension(file), Resources.UiStrings.Pf(), StringComparison.OrdinalIgnoreCase))
                    {
                        ArgosEngine.InstallLanguagePackage(this, file);
                    }
                    else
                    {
                        string baseName = System.IO.Path.GetFileNameWithoutExtension(file);
                        string destination = PackPaths.GetPackPath(baseName);
                        System.IO.File.Copy(file, destination, true);
                    }
                }
            }
            LoadModels();
        }

        /// <summary>
        /// Passes the folder path to Process.Start, which opens it with the shell; any failure is
        /// ignored.
        /// </summary>
        private void OpenLanguageFolder(object sender, EventArgs e)
        {
            PackPaths.EnsureDirectories();
            try { System.Diagnostics.Process.Start(PackPaths.LanguagePackDirectory); }
            catch { }
        }
    }
}
