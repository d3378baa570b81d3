/*
 * A design-time dialog for an Active Directory data flow source component, with tabs for
 * connection details, a search filter with a result preview, attribute selection and page size.
 * The constructor builds the controls and hands the whole form to helper classes, which read its
 * internal controls directly. Those helpers fill the controls from the component's custom
 * properties and write them back on Apply or Save and Exit. Preview runs on a background worker
 * and binds its result to a grid. SchemaHelper opens the forest schema and rebuilds the attribute
 * list, keeping the saved AttributesToLoad entries checked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices.ActiveDirectory;
using System.Drawing;
using System.Windows.Forms;
using ActiveDirectoryETL.DesignTime.CustomPropertiesConfiguration;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Microsoft.SqlServer.Dts.Runtime;

namespace ADSourceUI
{
    /// <summary>
    /// This is the main UI form
    /// </summary>
    internal class ActiveDirectoryDataflowSourceUIForm : Form
    {
        private Connections connections;
        private Variables variables;

        /// <summary>
        /// Component metadata shared with the helpers. SchemaHelper reads the AttributesToLoad
        /// custom property from it to decide which attributes start checked.
        /// </summary>
        internal readonly IDTSComponentMetaData100 ActiveDirectorySourceDesignTimeMetaData;
        internal readonly CustomPropertiesManager CustomPropertiesManager;
        private readonly PropertiesValueApplier propertiesValueApplier;
        private readonly SchemaHelper schemaHelper;
        private readonly QueryPreviewHelper queryPreviewHelper;
        private CManagedComponentWrapper designTimeInstance;

        private Button btnCancel;
        private Button btnApply;
        /// <summary>
        /// Internal so SchemaHelper can disable and re-enable it around the schema fetch.
        /// </summary>
        internal Button BtnGetSchema;
        private Panel panelButtons;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private TabPage tabPage2;
        /// <summary>
        /// Sorted is set to true, so attributes appear alphabetically whatever order the schema
        /// returns them in.
        /// </summary>
        internal CheckedListBox ChkListAttributes;
        internal TextBox TxtSearchFilter;
        private TabPage tabPage3;
        private Label label1;
        /// <summary>
        /// Starts as "1000" from InitializeComponent. The loader runs after that, so it can replace
        /// this default with the stored value.
        /// </summary>
        internal TextBox TxtPageSize;
        private TabPage tabPage4;
        internal TextBox TxtPassword;
        private Label label4;
        internal TextBox TxtAccount;
        private Label label3;
        internal TextBox TxtDomain;
        private Label label2;
        private Label lblForest;
        internal TextBox TxtForest;
        /// <summary>
        /// Chooses which DirectoryContext constructor SchemaHelper uses: with typed credentials, or
        /// without them.
        /// </summary>
        internal CheckBox ChkBoxUseTaskSecurityContext;
        private Panel panel2;
        /// <summary>
        /// Read-only and hidden until the first Preview click. Its DataSource is replaced by each
        /// finished preview.
        /// </summary>
        internal DataGridView DataGridViewQuerySample;
        private Panel panel1;
        private Button btnPreviewQueryResult;
        private Panel panel3;
        private Button btnClose;
        internal TextBox TxtBaseDN;
        private Label label5;
        private Label label6;
        /// <summary>
        /// Allowed range is the control's default minimum of 0 up to the 100000 maximum set in
        /// InitializeComponent, starting at 1. Its value is cast to int and becomes the worker
        /// argument.
        /// </summary>
        private NumericUpDown numericUpDownSearchResultLimit;
        /// <summary>
        /// Runs the query preview off the UI thread. Only one run may be active at a time.
        /// </summary>
        private BackgroundWorker backgroundWorker;

        /// <summary>
        /// Constructor
        /// </summary>
        public ActiveDirectoryDataflowSourceUIForm(Connections cons, Variables vars, IDTSComponentMetaData100 md)
        {
            variables = vars;
            connections = cons; 
            ActiveDirectorySourceDesignTimeMetaData = md;
            // The design-time wrapper is created before any control exists.
            designTimeInstance = ActiveDirectorySourceDesignTimeMetaData.Instantiate();
            // InitializeBackgroundWorker must follow this call, because backgroundWorker is
            // created inside InitializeComponent. The reverse order would subscribe handlers on a
            // null field.
            InitializeComponent();
            InitializeBackgroundWorker();

            // The helpers below take the whole form and read its controls, so they are built only
            // after InitializeComponent. The loader runs last, once the appliers exist, to fill
            // the controls from the stored custom properties.
            CustomPropertiesManager = new CustomPropertiesManager(md);
            var customPropertiesLoader
                = new PropertiesValueLoader(this);

            propertiesValueApplier = new PropertiesValueApplier(this);
            queryPreviewHelper = new QueryPreviewHelper(this);
            schemaHelper = new SchemaHelper(this);

            customPropertiesLoader.PopulateFormWithDataFromCustomProperties();
        }

        /// <summary>
        /// Connection Info is added first, so it is the tab shown on open. AcceptButton is Apply,
        /// so pressing Enter writes the values without closing the dialog. CancelButton is Cancel,
        /// so Escape closes it with DialogResult.Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            backgroundWorker = new BackgroundWorker();
            btnCancel = new Button();
            btnApply = new Button();
            BtnGetSchema = new Button();
            panelButtons = new Panel();
            btnClose = new Button();
            tabControl1 = new TabControl();
            tabPage4 = new TabPage();
            TxtBaseDN = new TextBox();
            label5 = new Label();
            ChkBoxUseTaskSecurityContext = new CheckBox();
            TxtPassword = new TextBox();
            label4 = new Label();
            TxtAccount = new TextBox();
            label3 = new Label();
            TxtDomain = new TextBox();
            label2 = new Label();
            lblForest = new Label();
            TxtForest = new TextBox();
            tabPage1 = new TabPage();
            panel2 = new Panel();
            DataGridViewQuerySample = new DataGridView();
            panel1 = new Panel();
            numericUpDownSearchResultLimit = new NumericUpDown();
            label6 = new Label();
            btnPreviewQueryResult = new Button();
            TxtSearchFilter = new TextBox();
            tabPage2 = new TabPage();
            panel3 = new Panel();
            ChkListAttributes = new CheckedListBox();
            tabPage3 = new TabPage();
            label1 = new Label();
            TxtPageSize = new TextBox();
            panelButtons.SuspendLayout();
            tabControl1.SuspendLayout();
            tabPage4.SuspendLayout();
            tabPage1.SuspendLayout();
            panel2.SuspendLayout();
            ((ISupportInitialize)DataGridViewQuerySample).BeginInit();
            panel1.SuspendLayout();
            ((ISupportInitialize)numericUpDownSearchResultLimit).BeginInit();
            tabPage2.SuspendLayout();
            panel3.SuspendLayout();
            tabPage3.SuspendLayout();
            SuspendLayout();
            // 
            // btnCancel
            // 
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Dock = DockStyle.Top;
            btnCancel.Location = new Point(0, 23);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(93, 23);
            btnCancel.TabIndex = 0;
            btnCancel.Text = "&Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += BtnCancelClick;
            // 
            // btnApply
            // 
            btnApply.Dock = DockStyle.Top;
            btnApply.Location = new Point(0, 0);
            btnApply.Name = "btnApply";
            btnApply.Size = new Size(93, 23);
            btnApply.TabIndex = 1;
            btnApply.Text = "&Apply";
            btnApply.UseVisualStyleBackColor = true;
            btnApply.Click += BtnApplyClick;
            // 
            // BtnGetSchema
            // 
            BtnGetSchema.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            BtnGetSchema.Location = new Point(289, 6);
            BtnGetSchema.Name = "BtnGetSchema";
            BtnGetSchema.Size = new Size(75, 23);
            BtnGetSchema.TabIndex = 7;
            BtnGetSchema.Text = "&Get Schema";
            BtnGetSchema.UseVisualStyleBackColor = true;
            BtnGetSchema.Click += BtnGetSchemaClick;
            // 
            // panelButtons
            // 
            panelButtons.BorderStyle = BorderStyle.Fixed3D;
            panelButtons.Controls.Add(btnClose);
            panelButtons.Controls.Add(btnCancel);
            panelButtons.Controls.Add(btnApply);
            panelButtons.Dock = DockStyle.Right;
            panelButtons.Location = new Point(381, 0);
            panelButtons.Name = "panelButtons";
            panelButtons.Size = new Size(97, 403);
            panelButtons.TabIndex = 10;
            // 
            // btnClose
            // 
            btnClose.DialogResult = DialogResult.OK;
            btnClose.Dock = DockStyle.Top;
            btnClose.Location = new Point(0, 46);
            btnClose.Name = "btnClose";
            btnClose.Size = new Size(93, 23);
            btnClose.TabIndex = 2;
            btnClose.Text = "&Save and Exit";
            btnClose.UseVisualStyleBackColor = true;
            btnClose.Click += BtnCloseClick;
            // 
            // tabControl1
            // 
            tabControl1.Controls.Add(tabPage4);
            tabControl1.Controls.Add(tabPage1);
            tabControl1.Controls.Add(tabPage2);
            tabControl1.Controls.Add(tabPage3);
            tabControl1.Dock = DockStyle.Fill;
            tabControl1.Location = new Point(0, 0);
            tabControl1.Name = "tabControl1";
            tabControl1.SelectedIndex = 0;
            tabControl1.Size = new Size(381, 403);
            tabControl1.TabIndex = 12;
            // 
            // tabPage4
            // 
            tabPage4.Controls.Add(TxtBaseDN);
            tabPage4.Controls.Add(label5);
            tabPage4.Controls.Add(ChkBoxUseTaskSecurityContext);
            tabPage4.Controls.Add(TxtPassword);
            tabPage4.Controls.Add(label4);
            tabPage4.Controls.Add(TxtAccount);
            tabPage4.Controls.Add(label3);
            tabPage4.Controls.Add(TxtDomain);
            tabPage4.Controls.Add(label2);
            tabPage4.Controls.Add(lblForest);
            tabPage4.Controls.Add(TxtForest);
            tabPage4.Location = new Point(4, 22);
            tabPage4.Name = "tabPage4";
            tabPage4.Size = new Size(373, 377);
            tabPage4.TabIndex = 3;
            tabPage4.Text = "Connection Info";
            tabPage4.UseVisualStyleBackColor = true;
            // 
            // TxtBaseDN
            // 
            TxtBaseDN.Location = new Point(89, 116);
            TxtBaseDN.Name = "TxtBaseDN";
            TxtBaseDN.Size = new Size(281, 20);
            TxtBaseDN.TabIndex = 10;
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new Point(9, 119);
            label5.Name = "label5";
            label5.Size = new Size(50, 13);
            label5.TabIndex = 9;
            label5.Text = "Base DN";
            // 
            // ChkBoxUseTaskSecurityContext
            // 
            ChkBoxUseTaskSecurityContext.AutoSize = true;
            ChkBoxUseTaskSecurityContext.Location = new Point(12, 238);
            ChkBoxUseTaskSecurityContext.Name = "ChkBoxUseTaskSecurityContext";
            ChkBoxUseTaskSecurityContext.Size = new Size(159, 17);
            ChkBoxUseTaskSecurityContext.TabIndex = 8;
            ChkBoxUseTaskSecurityContext.Text = "Use Task's Security Context";
            ChkBoxUseTaskSecurityContext.UseVisualStyleBackColor = true;
            ChkBoxUseTaskSecurityContext.CheckedChanged += ChkBoxUseTaskSecurityContextCheckedChanged;
            // 
            // TxtPassword
            // 
            TxtPassword.Location = new Point(89, 196);
            TxtPassword.Name = "TxtPassword";
            TxtPassword.PasswordChar = '*';
            TxtPassword.Size = new Size(281, 20);
            TxtPassword.TabIndex = 7;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new Point(9, 190);
            label4.Name = "label4";
            label4.Size = new Size(53, 13);
            label4.TabIndex = 6;
            label4.Text = "Password";
            // 
            // TxtAccount
            // 
            TxtAccount.Location = new Point(89, 154);
            TxtAccount.Name = "TxtAccount";
            TxtAccount.Size = new Size(281, 20);
            TxtAccount.TabIndex = 5;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(8, 152);
            label3.Name = "label3";
            label3.Size = new Size(47, 13);
            label3.TabIndex = 4;
            label3.Text = "Account";
            // 
            // TxtDomain
            // 
            TxtDomain.Location = new Point(89, 79);
            TxtDomain.Name = "TxtDomain";
            TxtDomain.Size = new Size(281, 20);
            TxtDomain.TabIndex = 3;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(9, 80);
            label2.Name = "label2";
            label2.Size = new Size(43, 13);
            label2.TabIndex = 2;
            label2.Text = "Domain";
            // 
            // lblForest
            // 
            lblForest.AutoSize = true;
            lblForest.Location = new Point(8, 37);
            lblForest.Name = "lblForest";
            lblForest.Size = new Size(36, 13);
            lblForest.TabIndex = 1;
            lblForest.Text = "Forest";
            // 
            // TxtForest
            // 
            TxtForest.Location = new Point(89, 37);
            TxtForest.Name = "TxtForest";
            TxtForest.Size = new Size(281, 20);
            TxtForest.TabIndex = 0;
            // 
            // tabPage1
            // 
            tabPage1.Controls.Add(panel2);
            tabPage1.Controls.Add(panel1);
            tabPage1.Controls.Add(TxtSearchFilter);
            tabPage1.Location = new Point(4, 22);
            tabPage1.Name = "tabPage1";
            tabPage1.Padding = new Padding(3);
            tabPage1.Size = new Size(373, 377);
            tabPage1.TabIndex = 0;
            tabPage1.Text = "Search Filter";
            tabPage1.UseVisualStyleBackColor = true;
            // 
            // panel2
            // 
            panel2.Controls.Add(DataGridViewQuerySample);
            panel2.Dock = DockStyle.Fill;
            panel2.Location = new Point(3, 130);
            panel2.Name = "panel2";
            panel2.Size = new Size(367, 244);
            panel2.TabIndex = 4;
            // 
            // DataGridViewQuerySample
            // 
            DataGridViewQuerySample.AllowUserToAddRows = false;
            DataGridViewQuerySample.AllowUserToDeleteRows = false;
            DataGridViewQuerySample.AllowUserToOrderColumns = true;
            DataGridViewQuerySample.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            DataGridViewQuerySample.Dock = DockStyle.Fill;
            DataGridViewQuerySample.Location = new Point(0, 0);
            DataGridViewQuerySample.Name = "DataGridViewQuerySample";
            DataGridViewQuerySample.ReadOnly = true;
            DataGridViewQuerySample.Size = new Size(367, 244);
            DataGridViewQuerySample.TabIndex = 0;
            DataGridViewQuerySample.Visible = false;
            // 
            // panel1
            // 
            panel1.Controls.Add(numericUpDownSearchResultLimit);
            panel1.Controls.Add(label6);
            panel1.Controls.Add(btnPreviewQueryResult);
            panel1.Dock = DockStyle.Top;
            panel1.Location = new Point(3, 103);
            panel1.Name = "panel1";
            panel1.Size = new Size(367, 27);
            panel1.TabIndex = 3;
            // 
            // numericUpDownSearchResultLimit
            // 
            numericUpDownSearchResultLimit.Dock = DockStyle.Left;
            numericUpDownSearchResultLimit.Location = new Point(80, 0);
            numericUpDownSearchResultLimit.Maximum = new decimal(new[] { 100000, 0, 0, 0 });
            numericUpDownSearchResultLimit.Name = "numericUpDownSearchResultLimit";
            numericUpDownSearchResultLimit.Size = new Size(50, 20);
            numericUpDownSearchResultLimit.TabIndex = 3;
            numericUpDownSearchResultLimit.TextAlign = HorizontalAlignment.Right;
            numericUpDownSearchResultLimit.Value = new decimal(new[] { 1, 0, 0, 0 });
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Dock = DockStyle.Left;
            label6.Location = new Point(0, 0);
            label6.Name = "label6";
            label6.Size = new Size(80, 13);
            label6.TabIndex = 2;
            label6.Text = "Limit preview to";
            // 
            // btnPreviewQueryResult
            // 
            btnPreviewQueryResult.Dock = DockStyle.Right;
            btnPreviewQueryResult.Location = new Point(292, 0);
            btnPreviewQueryResult.Margin = new Padding(20);
            btnPreviewQueryResult.Name = "btnPreviewQueryResult";
            btnPreviewQueryResult.Size = new Size(75, 27);
            btnPreviewQueryResult.TabIndex = 0;
            btnPreviewQueryResult.Text = "&Preview";
            btnPreviewQueryResult.UseVisualStyleBackColor = true;
            btnPreviewQueryResult.Click += BtnPreviewQueryResultClick;
            // 
            // TxtSearchFilter
            // 
            TxtSearchFilter.Dock = DockStyle.Top;
            TxtSearchFilter.Location = new Point(3, 3);
            TxtSearchFilter.Multiline = true;
            TxtSearchFilter.Name = "TxtSearchFilter";
            TxtSearchFilter.ScrollBars = ScrollBars.Both;
            TxtSearchFilter.Size = new Size(367, 100);
            TxtSearchFilter.TabIndex = 0;
            // 
            // tabPage2
            // 
            tabPage2.Controls.Add(panel3);
            tabPage2.Controls.Add(ChkListAttributes);
            tabPage2.Location = new Point(4, 22);
            tabPage2.Name = "tabPage2";
            tabPage2.Padding = new Padding(3);
            tabPage2.Size = new Size(373, 377);
            tabPage2.TabIndex = 1;
            tabPage2.Text = "Attributes";
            tabPage2.UseVisualStyleBackColor = true;
            // 
            // panel3
            // 
            panel3.Controls.Add(BtnGetSchema);
            panel3.Dock = DockStyle.Fill;
            panel3.Location = new Point(3, 337);
            panel3.Name = "panel3";
            panel3.Size = new Size(367, 37);
            panel3.TabIndex = 11;
            // 
            // ChkListAttributes
            // 
            ChkListAttributes.Dock = DockStyle.Top;
            ChkListAttributes.FormattingEnabled = true;
            ChkListAttributes.Location = new Point(3, 3);
            ChkListAttributes.Name = "ChkListAttributes";
            ChkListAttributes.Size = new Size(367, 334);
            ChkListAttributes.Sorted = true;
            ChkListAttributes.TabIndex = 10;
            // 
            // tabPage3
            // 
            tabPage3.Controls.Add(label1);
            tabPage3.Controls.Add(TxtPageSize);
            tabPage3.Location = new Point(4, 22);
            tabPage3.Name = "tabPage3";
            tabPage3.Size = new Size(373, 377);
            tabPage3.TabIndex = 2;
            tabPage3.Text = "Search Options";
            tabPage3.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(9, 26);
            label1.Name = "label1";
            label1.Size = new Size(55, 13);
            label1.TabIndex = 1;
            label1.Text = "Page Size";
            // 
            // TxtPageSize
            // 
            TxtPageSize.Location = new Point(105, 26);
            TxtPageSize.Name = "TxtPageSize";
            TxtPageSize.Size = new Size(81, 20);
            TxtPageSize.TabIndex = 0;
            TxtPageSize.Text = "1000";
            // 
            // ActiveDirectoryDataflowSourceUIForm
            // 
            AcceptButton = btnApply;
            CancelButton = btnCancel;
            ClientSize = new Size(478, 403);
            ControlBox = false;
            Controls.Add(tabControl1);
            Controls.Add(panelButtons);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ActiveDirectoryDataflowSourceUIForm";
            Text = "Active Directory Domain Source";
            panelButtons.ResumeLayout(false);
            tabControl1.ResumeLayout(false);
            tabPage4.ResumeLayout(false);
            tabPage4.PerformLayout();
            tabPage1.ResumeLayout(false);
            tabPage1.PerformLayout();
            panel2.ResumeLayout(false);
            ((ISupportInitialize)DataGridViewQuerySample).EndInit();
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            ((ISupportInitialize)numericUpDownSearchResultLimit).EndInit();
            tabPage2.ResumeLayout(false);
            panel3.ResumeLayout(false);
            tabPage3.ResumeLayout(false);
            tabPage3.PerformLayout();
            ResumeLayout(false);
        }

        /// <summary>
        /// Runs once from the constructor, so each handler is attached a single time and fires once
        /// per run.
        /// </summary>
        private void InitializeBackgroundWorker()
        {
            backgroundWorker.DoWork += BackgroundWorkerDoWork;
            backgroundWorker.RunWorkerCompleted += BackgroundWorkerCompleted;
        }

        /// <summary>
        /// Runs back on the UI thread, so it can touch the grid. The preview button is re-enabled
        /// before the error check, so a failed preview can always be retried.
        /// </summary>
        private void BackgroundWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            btnPreviewQueryResult.Enabled = true;
            // Error is set when GeneratePreview throws on the worker thread. Reading e.Result
            // while Error is set raises an exception, so the method returns before touching it.
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message);
                return;
            }
            // The new result replaces any earlier preview. A failed run leaves the earlier result
            // in place.
            DataGridViewQuerySample.DataSource = e.Result;
            // Columns are sized to their cell contents only. A long header text can therefore be
            // cut off.
            DataGridViewQuerySample.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCellsExceptHeader);
        }

        private void BackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a thread-pool thread. The value returned here reaches
            // BackgroundWorkerCompleted as e.Result, or as e.Error if it throws.
            e.Result = queryPreviewHelper.GeneratePreview((int) e.Argument);
        }

        private void BtnApplyClick(object sender, EventArgs e)
        {
            // Writes the values but leaves the dialog open, so the user can keep editing after
            // Apply.
            propertiesValueApplier.ApplyFormValuesToComponent();
        }

        /// <summary>
        /// Cancel does not undo anything already written by Apply.
        /// </summary>
        private void BtnCancelClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Both Apply and Save and Exit write all form values to the component. Only this one also
        /// closes the dialog.
        /// </summary>
        private void BtnCloseClick(object sender, EventArgs e)
        {
            propertiesValueApplier.ApplyFormValuesToComponent();
            // On a modal form, setting DialogResult closes it, and the caller receives OK.
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Populates the attributes list
        /// </summary>
        private void BtnGetSchemaClick(object sender, EventArgs e)
        {
            // Runs synchronously, so the dialog does not respond until the schema has been read.
            schemaHelper.PopulateSchemaAttributesList();
        }

        /// <summary>
        /// Checking the box wipes the typed account and password. Unchecking it does not bring them
        /// back.
        /// </summary>
        private void ChkBoxUseTaskSecurityContextCheckedChanged(object sender, EventArgs e)
        {
            if (ChkBoxUseTaskSecurityContext.CheckState == CheckState.Checked)
            {
                TxtAccount.Text = "";
                TxtPassword.Text = "";
                TxtAccount.Enabled = false;
                TxtPassword.Enabled = false;
            }
            else
            {
                TxtAccount.Enabled = true;
                TxtPassword.Enabled = true;
            }
        }

        /// <summary>
        /// Preview the query result
        /// </summary>
        private void BtnPreviewQueryResultClick(object sender, EventArgs e)
        {
            btnPreviewQueryResult.Enabled = false;
            // The limit is read here, on the UI thread, and passed as the worker argument. The
            // button is disabled first because RunWorkerAsync throws if the worker is still busy.
            backgroundWorker.RunWorkerAsync((int)numericUpDownSearchResultLimit.Value);
            // The grid becomes visible at once. It shows the previous result, or nothing, until
            // the worker completes.
            DataGridViewQuerySample.Visible = true;
        }
    }

    /// <summary>
    /// Fills the attribute checklist from the forest schema, using the connection details currently
    /// typed on the form rather than the saved ones.
    /// </summary>
    internal class SchemaHelper
    {
        private readonly ActiveDirectoryDataflowSourceUIForm activeDirectoryDataflowSourceUIForm;

        public SchemaHelper(ActiveDirectoryDataflowSourceUIForm activeDirectoryDataflowSourceUIForm)
        {
            this.activeDirectoryDataflowSourceUIForm = activeDirectoryDataflowSourceUIForm;
        }

        public void PopulateSchemaAttributesList()
        {
            // The button is disabled while the synchronous schema fetch blocks the UI thread, so a
            // second click cannot add duplicate items.
            activeDirectoryDataflowSourceUIForm.BtnGetSchema.Enabled = false;
            // The list is cleared before the fetch. If the schema call fails, the list is left
            // empty rather than showing stale entries.
            activeDirectoryDataflowSourceUIForm.ChkListAttributes.Items.Clear();

            try
            {
                // If the schema fetch throws, UpdateForm never runs and the list stays empty.
                UpdateForm(GetAllActiveDirectorySchemaAttributes());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // don't want it disabled if exceptions are raised 
                // because connection information were incorrect.
                activeDirectoryDataflowSourceUIForm.BtnGetSchema.Enabled = true;
            }
        }

        private void UpdateForm(IEnumerable allActiveDirectorySchemaAttributes)
        {
            // If the property holds null, the cast yields null and the List constructor throws
            // ArgumentNullException. That error is then shown in the message box.
            object value = activeDirectoryDataflowSourceUIForm
                .ActiveDirectorySourceDesignTimeMetaData.CustomPropertyCollection["AttributesToLoad"].Value;
            // AttributesToLoad must hold a string array. Any other type makes this cast throw, and
            // the error ends up in the schema message box.
            var alreadyCheckedAttributesFromMetadata = new List<string>((string[]) value);

            // Attributes that were saved before stay checked after the list is rebuilt. Because
            // Contains is case-sensitive, a stored name that differs only in case shows as
            // unchecked.
            foreach (ActiveDirectorySchemaProperty activeDirectoryAttribute in allActiveDirectorySchemaAttributes)
            {
                // Example: with AttributesToLoad holding {"cn", "mail"}, those two entries are
                // added checked and all others unchecked. Because Sorted is true, each entry is
                // inserted at its sorted position.
                activeDirectoryDataflowSourceUIForm.ChkListAttributes.Items.Add(
                    activeDirectoryAttribute.Name,
                    alreadyCheckedAttributesFromMetadata.Contains(activeDirectoryAttribute.Name)
                        ? CheckState.Checked
                        : CheckState.Unchecked);
            }
        }

        /// <summary>
        /// Every property in the forest schema is returned, not only those used by user objects.
        /// </summary>
        private ReadOnlyActiveDirectorySchemaPropertyCollection GetAllActiveDirectorySchemaAttributes()
        {
            DirectoryContext forestContext;
            // With the task's security context, the forest is opened as the current Windows
            // identity. Otherwise the account and password typed on the Connection Info tab are
            // used.
            if (activeDirectoryDataflowSourceUIForm.ChkBoxUseTaskSecurityContext.CheckState == CheckState.Checked)
            {
                forestContext = new DirectoryContext(
                    DirectoryContextType.Forest, activeDirectoryDataflowSourceUIForm.TxtForest.Text);
            }
            else
            {
                // The account and password text is passed as typed, including empty strings.
                forestContext = new DirectoryContext(
                    DirectoryContextType.Forest, 
                    activeDirectoryDataflowSourceUIForm.TxtForest.Text,
                    activeDirectoryDataflowSourceUIForm.TxtAccount.Text,
                    activeDirectoryDataflowSourceUIForm.TxtPassword.Text);
            }

            // The schema and its directory binding are released once the properties are read.
            using (var activeDirectorySchema = ActiveDirectorySchema.GetSchema(forestContext))
            {
                return activeDirectorySchema.FindAllProperties();
            }
        }
    }
}
