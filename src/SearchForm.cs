/*
 * Collects search entries (keyword, tag or illustrator ID) in a grid and downloads the matching
 * images on a background thread. Start copies every grid entry as a clone into a synchronized
 * queue. The worker takes the head of the queue, fetches its result pages one at a time, parses
 * them with regular expressions and saves each image into a folder for that entry, then removes
 * the head and moves to the next. The worker never changes the grid itself: state, detail text,
 * progress and folder path go back through BeginInvoke to setters that find the bound entry by
 * Identifier. Stopping sets a volatile flag that the worker polls between network calls and
 * images, then joins the thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Threading;
using System.Net;
using System.IO;
using System.Web;
using System.Diagnostics;

using niconicoSeigaGetter.Loggers;

namespace niconicoSeigaGetter
{
    /// <summary>
    /// Owns the bound list, the shared queue and the worker thread; grid rows and controls are
    /// changed only on the UI thread.
    /// </summary>
    public sealed class SearchForm : Form
    {
        #region デリゲート定義
        /// <summary>
        /// Signatures of the grid updates that the worker posts with BeginInvoke; each one names
        /// its row by the entry's Identifier.
        /// </summary>
        delegate void SetStateToDataGridViewDelegate(int identifier, int state);
        delegate void SetDetailToDataGridViewDelegate(int identifier, string description);
        delegate void SetProgressToDataGridViewDelegate(int identifier, int progress);
        delegate void SetFolderPathToDataGridViewDelegate(int identifier, string folderPath);
        /// <summary>
        /// Matches the stop button's click handler, so the worker can queue that handler on the UI
        /// thread when it finishes.
        /// </summary>
        delegate void StopSearchDelegate(object sender, EventArgs e);
        #endregion
        #region コントロール
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox textBoxSearchWord;
        private System.Windows.Forms.Button buttonAddSearchWord;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.Button buttonStartSearch;
        private System.Windows.Forms.Button buttonStopSearch;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Button buttonDeleteList;
        private System.Windows.Forms.RadioButton radioButtonKeyword;
        private System.Windows.Forms.RadioButton radioButtonTag;
        private System.Windows.Forms.TextBox textBoxIllustratorID;
        private System.Windows.Forms.Button buttonAddIllustratorID;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonOpenFolder;
        private System.Windows.Forms.Button buttonSelectFolder;
        private System.Windows.Forms.Button buttonAccountSetting;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem;
        private System.Windows.Forms.Button buttonDemand;
        #endregion
        #region インスタンス変数
        /// <summary>
        /// Volatile because the UI thread writes it and the worker polls it without a lock.
        /// </summary>
        private volatile bool bThreadEnd;                       //保存スレッドを終了させるかどうか
        private Thread thread;                                  //保存処理スレッド

        /// <summary>
        /// Holds clones, not the bound objects, so the worker never touches what the grid shows.
        /// The head entry is the one being processed, and it is removed only after its search ends.
        /// </summary>
        private SynchronizedCollection<SearchWordInfo> safeCollection;   //スレッド間で共有する保存ワードリスト

        /// <summary>
        /// Read and written only on the UI thread; it decides whether a newly added entry also goes
        /// into the running queue.
        /// </summary>
        private bool bDownloadProcessing;                       //保存処理中かどうか

        private bool closeFlag;                                 //ウィンドウ終了を指示するかどうか

        /// <summary>
        /// Created once in the constructor and reused for every BeginInvoke from the worker.
        /// </summary>
        private SetStateToDataGridViewDelegate setStateToDataGridViewDelegate;
        private SetDetailToDataGridViewDelegate setDetailToDataGridViewDelegate;
        private SetProgressToDataGridViewDelegate setProgressToDataGridViewDelegate;
        private SetFolderPathToDataGridViewDelegate setFolderPathToDataGridViewDelegate;

        #endregion
        #region プロパティ
        public bool CloseFlag
        {
            set { closeFlag = value; }
        }

        #endregion
        public SearchForm()
        {
            // Must run before InitDataGridView, which uses the grid this call creates.
            InitializeComponent();

            bThreadEnd = false;

            thread = null;

            safeCollection = new SynchronizedCollection<SearchWordInfo>();

            bDownloadProcessing = false;

            closeFlag = false;

            setStateToDataGridViewDelegate = SetStateToDataGridView;
            setDetailToDataGridViewDelegate = SetDetailToDataGridView;
            setProgressToDataGridViewDelegate = SetProgressToDataGridView;
            setFolderPathToDataGridViewDelegate = SetFolderPathToDataGridView;

            // Sets up the bound list that every handler below casts DataSource back to.
            InitDataGridView();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls and wires each event handler; the grid's columns are
        /// added later by InitDataGridView.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SearchForm));
            this.textBoxSearchWord = new System.Windows.Forms.TextBox();
            this.buttonAddSearchWord = new System.Windows.Forms.Button();
            this.buttonStopSearch = new System.Windows.Forms.Button();
            this.buttonStartSearch = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.buttonDeleteList = new System.Windows.Forms.Button();
            this.radioButtonKeyword = new System.Windows.Forms.RadioButton();
            this.radioButtonTag = new System.Windows.Forms.RadioButton();
            this.textBoxIllustratorID = new System.Windows.Forms.TextBox();
            this.buttonAddIllustratorID = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonOpenFolder = new System.Windows.Forms.Button();
            this.buttonSelectFolder = new System.Windows.Forms.Button();
            this.buttonAccountSetting = new System.Windows.Forms.Button();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.buttonDemand = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBoxSearchWord
            // 
            this.textBoxSearchWord.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxSearchWord.Location = new System.Drawing.Point(139, 14);
            this.textBoxSearchWord.Name = "textBoxSearchWord";
            this.textBoxSearchWord.Size = new System.Drawing.Size(364, 19);
            this.textBoxSearchWord.TabIndex = 0;
            // 
            // buttonAddSearchWord
            // 
            this.buttonAddSearchWord.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonAddSearchWord.Location = new System.Drawing.Point(509, 12);
            this.buttonAddSearchWord.Name = "buttonAddSearchWord";
            this.buttonAddSearchWord.Size = new System.Drawing.Size(119, 23);
            this.buttonAddSearchWord.TabIndex = 1;
            this.buttonAddSearchWord.Text = "検索キーワード追加";
            this.buttonAddSearchWord.UseVisualStyleBackColor = true;
            this.buttonAddSearchWord.Click += new System.EventHandler(this.buttonAddSearchWord_Click);
            // 
            // buttonStopSearch
            // 
            this.buttonStopSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonStopSearch.Location = new System.Drawing.Point(536, 407);
            this.buttonStopSearch.Name = "buttonStopSearch";
            this.buttonStopSearch.Size = new System.Drawing.Size(92, 23);
            this.buttonStopSearch.TabIndex = 7;
            this.buttonStopSearch.Text = "保存停止";
            this.buttonStopSearch.UseVisualStyleBackColor = true;
            this.buttonStopSearch.Click += new System.EventHandler(this.buttonStopSearch_Click);
            // 
            // buttonStartSearch
            // 
            this.buttonStartSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonStartSearch.Location = new System.Drawing.Point(438, 407);
            this.buttonStartSearch.Name = "buttonStartSearch";
            this.buttonStartSearch.Size = new System.Drawing.Size(92, 23);
            this.buttonStartSearch.TabIndex = 6;
            this.buttonStartSearch.Text = "保存開始";
            this.buttonStartSearch.UseVisualStyleBackColor = true;
            this.buttonStartSearch.Click += new System.EventHandler(this.buttonStartSearch_Click);
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            // 
            // buttonDeleteList
            // 
            this.buttonDeleteList.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonDeleteList.Location = new System.Drawing.Point(12, 360);
            this.buttonDeleteList.Name = "buttonDeleteList";
            this.buttonDeleteList.Size = new System.Drawing.Size(92, 23);
            this.buttonDeleteList.TabIndex = 11;
            this.buttonDeleteList.Text = "選択項目削除";
            this.buttonDeleteList.UseVisualStyleBackColor = true;
            this.buttonDeleteList.Click += new System.EventHandler(this.buttonDeleteSearchWord_Click);
            // 
            // radioButtonKeyword
            // 
            this.radioButtonKeyword.AutoSize = true;
            this.radioButtonKeyword.Checked = true;
            this.radioButtonKeyword.Location = new System.Drawing.Point(16, 15);
            this.radioButtonKeyword.Name = "radioButtonKeyword";
            this.radioButtonKeyword.Size = new System.Drawing.Size(71, 16);
            this.radioButtonKeyword.TabIndex = 12;
            this.radioButtonKeyword.TabStop = true;
            this.radioButtonKeyword.Text = "キーワード";
            this.radioButtonKeyword.UseVisualStyleBackColor = true;
            this.radioButtonKeyword.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // radioButtonTag
            // 
            this.radioButtonTag.AutoSize = true;
            this.radioButtonTag.Location = new System.Drawing.Point(93, 15);
            this.radioButtonTag.Name = "radioButtonTag";
            this.radioButtonTag.Size = new System.Drawing.Size(40, 16);
            this.radioButtonTag.TabIndex = 13;
            this.radioButtonTag.Text = "タグ";
            this.radioButtonTag.UseVisualStyleBackColor = true;
            this.radioButtonTag.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // textBoxIllustratorID
            // 
            this.textBoxIllustratorID.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxIllustratorID.Location = new System.Drawing.Point(168, 39);
            this.textBoxIllustratorID.Name = "textBoxIllustratorID";
            this.textBoxIllustratorID.Size = new System.Drawing.Size(362, 19);
            this.textBoxIllustratorID.TabIndex = 14;
            // 
            // buttonAddIllustratorID
            // 
            this.buttonAddIllustratorID.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonAddIllustratorID.Location = new System.Drawing.Point(536, 37);
            this.buttonAddIllustratorID.Name = "buttonAddIllustratorID";
            this.buttonAddIllustratorID.Size = new System.Drawing.Size(92, 23);
            this.buttonAddIllustratorID.TabIndex = 15;
            this.buttonAddIllustratorID.Text = "絵師ID追加";
            this.buttonAddIllustratorID.UseVisualStyleBackColor = true;
            this.buttonAddIllustratorID.Click += new System.EventHandler(this.buttonAddIllustratorID_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(14, 42);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(148, 12);
            this.label1.TabIndex = 16;
            this.label1.Text = "絵師検索 ID(6～8桁の数字):";
            // 
            // buttonOpenFolder
            // 
            this.buttonOpenFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonOpenFolder.Location = new System.Drawing.Point(99, 407);
            this.buttonOpenFolder.Name = "buttonOpenFolder";
            this.buttonOpenFolder.Size = new System.Drawing.Size(37, 23);
            this.buttonOpenFolder.TabIndex = 17;
            this.buttonOpenFolder.Text = "...";
            this.buttonOpenFolder.UseVisualStyleBackColor = true;
            this.buttonOpenFolder.Click += new System.EventHandler(this.button_Click);
            // 
            // buttonSelectFolder
            // 
            this.buttonSelectFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonSelectFolder.Location = new System.Drawing.Point(12, 407);
            this.buttonSelectFolder.Name = "buttonSelectFolder";
            this.buttonSelectFolder.Size = new System.Drawing.Size(81, 23);
            this.buttonSelectFolder.TabIndex = 18;
            this.buttonSelectFolder.Text = "フォルダ選択";
            this.buttonSelectFolder.UseVisualStyleBackColor = true;
            this.buttonSelectFolder.Click += new System.EventHandler(this.button_Click);
            // 
            // buttonAccountSetting
            // 
            this.buttonAccountSetting.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonAccountSetting.Location = new System.Drawing.Point(168, 407);
            this.buttonAccountSetting.Name = "buttonAccountSetting";
            this.buttonAccountSetting.Size = new System.Drawing.Size(88, 23);
            this.buttonAccountSetting.TabIndex = 19;
            this.buttonAccountSetting.Text = "アカウント設定";
            this.buttonAccountSetting.UseVisualStyleBackColor = true;
            this.buttonAccountSetting.Click += new System.EventHandler(this.button_Click);
            // 
            // dataGridView1
            // 
            this.dataGridView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridView1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.dataGridView1.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Location = new System.Drawing.Point(12, 64);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.RowTemplate.Height = 21;
            this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView1.Size = new System.Drawing.Size(616, 290);
            this.dataGridView1.TabIndex = 5;
            this.dataGridView1.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellDoubleClick);
            this.dataGridView1.RowContextMenuStripNeeded += new System.Windows.Forms.DataGridViewRowContextMenuStripNeededEventHandler(this.dataGridView1_RowContextMenuStripNeeded);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.deleteToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(101, 26);
            this.contextMenuStrip1.Click += new System.EventHandler(this.contextMenuStrip1_Click);
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.Size = new System.Drawing.Size(100, 22);
            this.deleteToolStripMenuItem.Text = "削除";
            // 
            // buttonDemand
            // 
            this.buttonDemand.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonDemand.Location = new System.Drawing.Point(262, 407);
            this.buttonDemand.Name = "buttonDemand";
            this.buttonDemand.Size = new System.Drawing.Size(84, 23);
            this.buttonDemand.TabIndex = 20;
            this.buttonDemand.Text = "不具合・要望";
            this.buttonDemand.UseVisualStyleBackColor = true;
            this.buttonDemand.Click += new System.EventHandler(this.button_Click);
            // 
            // SearchForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(640, 442);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonDemand);
            this.Controls.Add(this.buttonAccountSetting);
            this.Controls.Add(this.buttonAddIllustratorID);
            this.Controls.Add(this.buttonOpenFolder);
            this.Controls.Add(this.textBoxIllustratorID);
            this.Controls.Add(this.buttonSelectFolder);
            this.Controls.Add(this.radioButtonTag);
            this.Controls.Add(this.radioButtonKeyword);
            this.Controls.Add(this.buttonStopSearch);
            this.Controls.Add(this.buttonStartSearch);
            this.Controls.Add(this.buttonDeleteList);
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.buttonAddSearchWord);
            this.Controls.Add(this.textBoxSearchWord);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SearchForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ニコニコ静画保存くん(仮)";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.SearchForm_FormClosed);
            this.Load += new System.EventHandler(this.SearchForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        //データグリッドビューの初期化処理
        private void InitDataGridView()
        {
            // With automatic columns off, only the five columns added here appear, each bound by
            // DataPropertyName to a SearchWordInfo property. Other handlers cast DataSource to
            // BindingList<SearchWordInfo>, so DataSource must stay this list.
            dataGridView1.AutoGenerateColumns = false;

            BindingList<SearchWordInfo> bindingList = new BindingList<SearchWordInfo>();
            dataGridView1.DataSource = bindingList;

            DataGridViewImageColumn imageColumn = new DataGridViewImageColumn();
            imageColumn.DataPropertyName = "StateImage";
            imageColumn.Name = "StateImage";
            imageColumn.HeaderText = "状態";
            imageColumn.ReadOnly = true;
            imageColumn.MinimumWidth = 50;
            dataGridView1.Columns.Add(imageColumn);

            DataGridViewTextBoxColumn searchWordColumn = new DataGridViewTextBoxColumn();
            searchWordColumn.DataPropertyName = "SearchWord";
            searchWordColumn.Name = "SearchWord";
            searchWordColumn.HeaderText = "検索ワード";
            searchWordColumn.ReadOnly = true;
            searchWordColumn.MinimumWidth = 100;
            dataGridView1.Columns.Add(searchWordColumn);

            DataGridViewTextBoxColumn typeColumn = new DataGridViewTextBoxColumn();
            typeColumn.DataPropertyName = "Type";
            typeColumn.Name = "Type";
            typeColumn.HeaderText = "検索種別";
            typeColumn.ReadOnly = true;
            typeColumn.MinimumWidth = 80;
            dataGridView1.Columns.Add(typeColumn);

            DataGridViewTextBoxColumn decColumn = new DataGridViewTextBoxColumn();
            decColumn.DataPropertyName = "Description";
            decColumn.Name = "Description";
            decColumn.HeaderText = "詳細";
            decColumn.ReadOnly = true;
            decColumn.MinimumWidth = 200;
            dataGridView1.Columns.Add(decColumn);

            DataGridViewProgressBarColumn progressBarColumn = new DataGridViewProgressBarColumn();
            progressBarColumn.DataPropertyName = "Progress";
            progressBarColumn.Name = "Progress";
            progressBarColumn.HeaderText = "プログレス";
            progressBarColumn.ReadOnly = true;
            progressBarColumn.MinimumWidth = 100;
            dataGridView1.Columns.Add(progressBarColumn);
        }

        #region イベント

        private void SearchForm_Load(object sender, EventArgs e)
        {

        }

        //検索ワード追加ボタンイベント
        private void buttonAddSearchWord_Click(object sender, EventArgs e)
        {
            // Empty text is ignored, but whitespace-only text is accepted as an entry.
            if (!string.IsNullOrEmpty(textBoxSearchWord.Text))
            {
                BindingList<SearchWordInfo> bindingList = (BindingList<SearchWordInfo>)dataGridView1.DataSource;
                // The radio buttons decide whether the text is searched as a keyword or as a tag.
                SearchWordInfo info = new SearchWordInfo(textBoxSearchWord.Text, (radioButtonKeyword.Checked) ? SearchType.Keyword : SearchType.Tag);
                bindingList.Add(info);

                // Before a run, start copies the whole list into the queue, so queueing here only
                // during a run keeps an entry from being queued twice.
                if (bDownloadProcessing)
                {
                    safeCollection.Add((SearchWordInfo)info.Clone());
                }

                textBoxSearchWord.Text = "";
            }
        }

        //絵師ID追加ボタンイベント
        private void buttonAddIllustratorID_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(textBoxIllustratorID.Text))
            {
                BindingList<SearchWordInfo> bindingList = (BindingList<SearchWordInfo>)dataGridView1.DataSource;
                // The ID entry always uses IllustratorList, whatever the radio buttons show.
                SearchWordInfo info = new SearchWordInfo(textBoxIllustratorID.Text, SearchType.IllustratorList);
                bindingList.Add(info);

                if (bDownloadProcessing)
                {
                    safeCollection.Add((SearchWordInfo)info.Clone());
                }

                textBoxIllustratorID.Text = "";
            }
        }

        //選択行削除ボタンクリックイベント
        private void buttonDeleteSearchWord_Click(object sender, EventArgs e)
        {
            // Works in two passes: first drop the queued clones of the selected rows, then drop
            // the bound entries. Both passes skip an entry whose grid state is Processing, so the
            // entry being worked on stays in the queue and in the grid.
            BindingList<SearchWordInfo> bindingList = (BindingList<SearchWordInfo>)dataGridView1.DataSource;

            for (int i = 0; i < dataGridView1.SelectedRows.Count; i++)
            {
                int index = dataGridView1.SelectedRows[i].Index;

                SearchWordInfo info = bindingList[index];
                // Holding SyncRoot for the whole scan keeps it from interleaving with the worker's
                // read of the queue head.
                lock (((ICollection)safeCollection).SyncRoot)
                {
                    for (int j = 0; j < safeCollection.Count; j++)
                    {
                        SearchWordInfo wordInfo = safeCollection[j];
                        if (info.Identifier == wordInfo.Identifier && info.State != (int)SearchWordInfo.ProcessingState.Processing)
                        {
                            safeCollection.Remove(wordInfo);

                            // Only the first queued clone with that Identifier is removed.
                            break;
                        }
                    }
                }
            }

            foreach (DataGridViewRow row in dataGridView1.SelectedRows)
            {
                // The placeholder new row has no bound item to remove.
                if (!row.IsNewRow)
                {
                    SearchWordInfo info = (SearchWordInfo)row.DataBoundItem;
                    if (info.State != (int)SearchWordInfo.ProcessingState.Processing)
                    {
                        // Removed from the bound list, which removes the row too. Mono's grid
                        // removes only the row from Rows.Remove and leaves the list behind.
                        bindingList.Remove(info);
                    }
                }
            }
        }

        //保存開始ボタンクリックイベント
        private void buttonStartSearch_Click(object sender, EventArgs e)
        {
            // Reset so that a worker started after an earlier stop does not exit at once.
            bThreadEnd = false;

            // This loop re-shows the account dialog until both the address and the password are
            // non-empty. Cancelling it gives up the start.
            while (string.IsNullOrEmpty(DataManager.GetInstance().MailAddress) || string.IsNullOrEmpty(DataManager.GetInstance().Password))
            {
                //アカウント情報の入力を促す
                AccountForm accountForm = new AccountForm();
                accountForm.Owner = this;
                accountForm.MailAddress = DataManager.GetInstance().MailAddress;
                accountForm.Password = DataManager.GetInstance().Password;

                // A modal dialog; its result decides whether the credentials are stored or the
                // start is abandoned.
                DialogResult result = accountForm.ShowDialog();
                if (result == DialogResult.OK)
                {
                    DataManager.GetInstance().MailAddress = accountForm.MailAddress;
                    DataManager.GetInstance().Password = accountForm.Password;
                }
                else
                {
                    return;
                }
            }

            BindingList<SearchWordInfo> bindingList = (BindingList<SearchWordInfo>)dataGridView1.DataSource;
            // Every listed entry is queued in grid order, whatever its state, so pressing start
            // again also reruns entries that already finished.
            for (int i = 0; i < dataGridView1.Rows.Count; i++)
            {
                SearchWordInfo info = bindingList[i];
                safeCollection.Add((SearchWordInfo)info.Clone());
            }

            thread = new Thread(WorkerThread);
            // As a background thread it does not keep the process alive after the window's
            // application ends.
            thread.IsBackground = true;
            thread.Start();

            // Start stays disabled until the stop handler runs, so only one worker exists at a
            // time.
            buttonStartSearch.Enabled = false;

            bDownloadProcessing = true;
        }

        //保存停止ボタンクリックイベント
        private void buttonStopSearch_Click(object sender, EventArgs e)
        {
            // Blocks until the worker returns; only then is the queue cleared and start enabled
            // again.
            EndThread();

            safeCollection.Clear();

            bDownloadProcessing = false;

            buttonStartSearch.Enabled = true;
        }

        //Stateを設定する
        private void SetStateToDataGridView(int identifier, int state)
        {
            // Runs on the UI thread through BeginInvoke. It changes the first bound entry whose
            // Identifier matches; if that row has been deleted, nothing changes. The three setters
            // below work the same way.
            BindingList<SearchWordInfo> bindingList = (BindingList<SearchWordInfo>)dataGridView1.DataSource;
            for (int i = 0; i < bindingList.Count; i++)
            {
                SearchWordInfo info = bindingList[i];
                if (identifier == info.Identifier)
                {
                    info.State = state;
                    break;
                }
            }
        }

        //Descriptionを設定する
        private void SetDetailToDataGridView(int identifier, string description)
        {
            BindingList<SearchWordInfo> bindingList = (BindingList<SearchWordInfo>)dataGridView1.DataSource;
            for (int i = 0; i < bindingList.Count; i++)
            {
                SearchWordInfo info = bindingList[i];
                if (identifier == info.Identifier)
                {
                    info.Description = description;
                    break;
                }
            }
        }

        //Progressを設定する
        private void SetProgressToDataGridView(int identifier, int progress)
        {
            BindingList<SearchWordInfo> bindingList = (BindingList<SearchWordInfo>)dataGridView1.DataSource;
            for (int i = 0; i < bindingList.Count; i++)
            {
                SearchWordInfo info = bindingList[i];
                if (identifier == info.Identifier)
                {
                    info.Progress = progress;
                    break;
                }
            }
        }

        //FolderPathを設定する
        private void SetFolderPathToDataGridView(int identifier, string folderPath)
        {
            BindingList<SearchWordInfo> bindingList = (BindingList<SearchWordInfo>)dataGridView1.DataSource;
            for (int i = 0; i < bindingList.Count; i++)
            {
                SearchWordInfo info = bindingList[i];
                if (identifier == info.Identifier)
                {
                    info.FolderPath = folderPath;
                    break;
                }
            }
        }

        /// <summary>
        /// Runs on the background thread. For each queue head it marks the row Processing, runs the
        /// whole search, marks the row Stopped or Finished depending on the flag, and then removes
        /// the head. When the queue is empty or the flag is set, it queues the stop handler, which
        /// joins this thread and re-enables start. BeginInvoke returns without waiting, so the
        /// worker is not held up while the UI thread sits in Join.
        /// </summary>
        private void WorkerThread()
        {
            //要素の先頭をコピー
            do
            {
                SearchWordInfo info = null;
                // The lock keeps a delete from the UI from emptying the queue between the count
                // and the read.
                lock (((ICollection)safeCollection).SyncRoot)
                {
                    if (safeCollection.Count > 0)
                    {
                        info = safeCollection[0];
                    }
                }

                // An empty queue ends the run normally, with the flag still false.
                if (info == null)
                { 
                    break;
                }

                //保存処理中
                BeginInvoke(setStateToDataGridViewDelegate, info.Identifier, (int)SearchWordInfo.ProcessingState.Processing);

                //情報を取得する
                GetImagesBySearchWord(info);

                //終了
                BeginInvoke(setStateToDataGridViewDelegate, info.Identifier, (int)((bThreadEnd) ? SearchWordInfo.ProcessingState.Stopped : SearchWordInfo.ProcessingState.Finished));

                //コレクション内の要素を削除
                safeCollection.Remove(info);

            }while (!bThreadEnd);

            //処理が中止されたらbThreadEndはtrueのままループを抜けるので、ボタンを操作するメソッドを呼ぶ
            BeginInvoke(new StopSearchDelegate(buttonStopSearch_Click), null, EventArgs.Empty);
        }

        /// <summary>
        /// Fetches result pages 1, 2, 3 and so on for one entry until a page carries the last-page
        /// marker, and saves every image listed on each page. It returns early when the stop flag
        /// is set or when the total image count is zero.
        /// </summary>
        private void GetImagesBySearchWord(SearchWordInfo info)
        {
            int nPage = 1;
            // This starting value is replaced by a random delay before each sleep.
            int nSleepTime = 5000;
            Random rand = new Random();

            SearchType searchType = info.SearchType;
            string searchWord = info.SearchWord;

            int nSaveImagesCount = 0;

            bool bEndProcessing;
            do
            {
                //Cookieを作成
                string mail = DataManager.GetInstance().MailAddress;
                string pass = DataManager.GetInstance().Password;
                CookieContainer cookieContainer;
                // A new cookie container is built from the stored credentials at the start of
                // every page, so an account change during a run takes effect on the next page.
                NiconicoSeigaHelper.GetCookieContainer(mail, pass, out cookieContainer);

                // The flag is checked after each network call, so a stop waits at most for the
                // current request to finish.
                if (bThreadEnd)
                {
                    return;
                }

                //html取得
                string html = NiconicoSeigaHelper.GetPage(cookieContainer, searchWord, searchType, nPage);
                if (bThreadEnd)
                {
                    return;
                }

                bEndProcessing = false;

                //次ページの確認
                string endingString = "";
                // Keyword and tag results step by 20 and illustrator lists by 25. The "next" text
                // shown as plain text instead of a link marks the last page, so the loop ends
                // after this page is saved.
                if (searchType == SearchType.Keyword || searchType == SearchType.Tag)
                {
                    endingString = @"<span class=""nolink"">&nbsp;次の20件&gt;&gt;</span>";
                }
                else if (searchType == SearchType.IllustratorList)
                {
                    endingString = @"<span class=""nolink"">&nbsp;次の25件&gt;&gt;</span>";
                }

                Regex regexEnding = new Regex(endingString, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                MatchCollection matchesEnding = regexEnding.Matches(html);

                // The loop only tests whether there is at least one match.
                foreach (Match matchEnding in matchesEnding)
                {
                    bEndProcessing = true;
                    break;
                }

                //絵師かどうか
                string illustratorName = "";
                if (searchType == SearchType.IllustratorList)
                {
                    // The illustrator's name is read from the title attribute of the link whose id
                    // carries the searched ID.
                    string patternIllustrator = string.Format(@"<a id=""nicodic_user_{0:s}"" title=""([^""]+)""", info.SearchWord);
                    Regex regexIllustrator = new Regex(patternIllustrator, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    MatchCollection matchesIllustrator = regexIllustrator.Matches(html);

                    //データが見つかれば繰り返し
                    foreach (Match match in matchesIllustrator)
                    {
                        illustratorName = match.Groups[1].Value;
                        break;
                    }
                }

                //総画像数を取得
                int nImagesCountTotal = 0;
                {
                    string patternTotal = "";

                    // Each search type reads the total from a different place: keyword from the
                    // illustration tab link, tag from the search total, and illustrator from the
                    // list heading.
                    if (searchType == SearchType.Keyword)
                    {
                        // The href must match the encoded form exactly, so the keyword is encoded
                        // here the same way the page encodes it, then escaped so that characters
                        // such as '+' and '(' match literally.
                        patternTotal = @"<a href=""/search/" + Regex.Escape(HttpUtility.UrlEncode(searchWord)) + @"\?track=seiga_illust_keyword&target=illust"">イラスト\(([0-9]+)\)</a></div>";
                    }
                    else if (searchType == SearchType.Tag)
                    {
                        patternTotal = @"画像数：<strong class=""search_total"">([0-9]+)件</strong>";
                    }
                    else if (searchType == SearchType.IllustratorList)
                    {
                        patternTotal = @"<span class=""title_text"">このユーザーの投稿イラスト一覧&nbsp;\(([0-9]+)枚\)";
                    }

                    Regex regexTotal = new Regex(patternTotal, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    MatchCollection matchesTotal = regexTotal.Matches(html);

                    //データが見つかれば繰り返し
                    foreach (Match match in matchesTotal)
                    {
                        // A failed parse leaves the total at 0.
                        int.TryParse(match.Groups[1].Value, out nImagesCountTotal);
                        break;
                    }

                    // A missing or zero total ends the search before any folder is made, and the
                    // worker then marks the entry Finished. It also keeps the progress division
                    // below from dividing by zero.
                    if (nImagesCountTotal == 0)
                    {
                        //結果なしなら抜ける
                        return;
                    }
                }

                //ユーザー情報を抽出
                List<string> listUrlUser = new List<string>();
                List<string> listThumbnailNumber = new List<string>();
                {
                    // Group 1 is the image page path and group 2 is the thumbnail number that
                    // names the image to fetch. Keyword results carry an extra track parameter,
                    // so that case uses its own pattern.
                    string patternImage = @"<a href=""(/seiga/im[0-9]{6,8})"" ><img src=""http://lohas\.nicoseiga\.jp/thumb/([0-9]{6,8})q\?([0-9]{10})?"" alt="""">";
                    if (searchType == SearchType.Keyword)
                    {
                        patternImage = @"<a href=""(/seiga/im[0-9]{6,8})\?track=seiga_illust_keyword"" ><img src=""http://lohas\.nicoseiga\.jp/thumb/([0-9]{6,8})q\?([0-9]{10})?"" alt="""">";
                    }
                    Regex regexImage = new Regex(patternImage, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    MatchCollection matchesImage = regexImage.Matches(html);

                    //データが見つかれば繰り返し
                    foreach (Match match in matchesImage)
                    {
                        //ユーザーページURLを取得
                        string urlUser = @"http://seiga.nicovideo.jp" + match.Groups[1].Value;
                        // Both lists get one item per match, so index i in one pairs with index i
                        // in the other.
                        listUrlUser.Add(urlUser);

                        //サムネイル番号を取得
                        listThumbnailNumber.Add(match.Groups[2].Value);
                    }
                }

                // Checked before any folder is created or image is fetched for this page.
                if (bThreadEnd)
                {
                    return;
                }

                // No separator is added here, so FolderPath must already end with one for the
                // search to get its own subfolder. An illustrator folder is "<ID>_<name>", or
                // "<ID>_" when no name was found. The name comes from the page and the word from
                // the user, so both are made into one valid folder name.
                string folderPath = DataManager.GetInstance().FolderPath + ToFolderName(searchWord);
                if (searchType == SearchType.IllustratorList)
                {
                    folderPath = DataManager.GetInstance().FolderPath + ToFolderName(searchWord + "_" + illustratorName);
                }

                //検索ワードディレクトリ作成
                Directory.CreateDirectory(folderPath);

                // Sending the folder path lets a double-click on the row open it. It is sent again
                // on every page with the same value, and CreateDirectory above leaves an existing
                // folder as it is.
                BeginInvoke(setFolderPathToDataGridViewDelegate, info.Identifier, folderPath);

                //ユーザーページを取得して保存
                string progressStatus = "";
                // Each image is fetched in page order. For example, the third image on page 2
                // gives i = 2 and is shown as "[3枚目 / 2ページ目]".
                for (int i = 0; i < listUrlUser.Count; i++)
                {
                    string urlUser = listUrlUser[i];
                    string thumbnailNumber = listThumbnailNumber[i];

                    //サムネイル画像取得
                    bool bRes = NiconicoSeigaHelper.GetImage(urlUser, thumbnailNumber, cookieContainer, folderPath);

                    // The count goes up for every attempted image, whether or not GetImage
                    // reported success. For example, 23 attempts out of a total of 45 show
                    // "保存画像数:23 / 画像総数:45".
                    nSaveImagesCount++;

                    //保存完了を表示
                    progressStatus = string.Format("[{0:d}枚目 / {1:d}ページ目] [保存画像数:{2:d} / 画像総数:{3:d}]", i + 1, nPage, nSaveImagesCount, nImagesCountTotal);
                    if (searchType == SearchType.IllustratorList)
                    {
                        progressStatus = "[絵師:" + illustratorName + "] " + progressStatus;
                    }

                    BeginInvoke(setDetailToDataGridViewDelegate, info.Identifier, progressStatus);
                    // Integer percentage: 23 * 100 / 45 = 2300 / 45 = 51.
                    BeginInvoke(setProgressToDataGridViewDelegate, info.Identifier, nSaveImagesCount * 100 / nImagesCountTotal);
                    // A failed image is only logged; the loop goes on to the next one.
                    if (!bRes)
                    {
                        progressStatus = string.Format("保存失敗 {0:d}枚目 / {1:d}ページ目 画像URL:{2:s}", i + 1, nPage, urlUser);
                        if (searchType == SearchType.IllustratorList)
                        {
                            progressStatus = "[絵師:" + illustratorName + "] " + progressStatus;
                        }

                        //保存失敗
                        Loggers.DebugLog.Info(progressStatus);
                    }

                    //読み込み遅延調整
                    nSleepTime = rand.Next(1000, 5000);
                    // Random.Next's upper bound is exclusive, so each pause lasts 1000 to 4999 ms
                    // between images.
                    Thread.Sleep(nSleepTime);

                    //処理中止確認
                    if (bThreadEnd)
                    {
                        // Leaves only the image loop. The page summary below is still posted, and
                        // the outer loop returns at its next flag check unless this was the last
                        // page.
                        break;
                    }
                }

                // Posted once per page, after the image loop ends.
                progressStatus = string.Format("[{0:d}ページ目完了] [保存画像数:{1:d} / 画像総数:{2:d}]", nPage, nSaveImagesCount, nImagesCountTotal);
                if (searchType == SearchType.IllustratorList)
                {
                    progressStatus = "[絵師:" + illustratorName + "] " + progressStatus;
                }

                BeginInvoke(setDetailToDataGridViewDelegate, info.Identifier, progressStatus);

                //ページ数プラス
                nPage++;
            }while (!bEndProcessing);
        }

        //フォームが閉じられた時のイベント
        private void SearchForm_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        #endregion

        //スレッドを終了させる
        private void EndThread()
        {
            // The flag is set before Join so that the worker sees it at its next check.
            bThreadEnd = true;
            if (thread != null)
            {
                // Blocks the UI thread until the worker returns. That can mean waiting out one
                // network request or one pause of up to five seconds.
                thread.Join();
                thread = null;
            }
        }

        //フォルダ名に使えない文字を置き換える
        private static string ToFolderName(string name)
        {
            // Separators are among the invalid characters, so the result is a single path segment.
            return string.Join("_", name.Split(Path.GetInvalidFileNameChars()));
        }

        private void buttonSetAccount_Click(object sender, EventArgs e)
        {
        }

        //検索種別ラジオボタン切り替えイベント
        private void radioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Both radio buttons share this handler; the sender decides the add button's caption.
            if (sender.Equals(radioButtonKeyword))
            {
                buttonAddSearchWord.Text = "検索キーワード追加";
            }
            else if (sender.Equals(radioButtonTag))
            {
                buttonAddSearchWord.Text = "検索タグ追加";
            }
        }

        //Clickイベント
        private void button_Click(object sender, EventArgs e)
        {
            // Shared by the folder select, folder open, account and feedback buttons; the sender
            // decides which action runs.
            if (sender.Equals(buttonSelectFolder))
            {
                StoringFolderForm form = new StoringFolderForm();
                form.Owner = this;
                form.FolderPath = DataManager.GetInstance().FolderPath;

                DialogResult result = form.ShowDialog();
                if (result == DialogResult.OK)
                {
                    // The new folder is used from the worker's next page onward, because the
                    // worker reads FolderPath on every page.
                    DataManager.GetInstance().FolderPath = form.FolderPath;
                }
            }
            else if (sender.Equals(buttonOpenFolder))
            {
                try
                {
                    // Opens the folder in the shell. Any exception, for example from an empty or
                    // missing path, is swallowed, so nothing visible happens.
                    Process.Start(DataManager.GetInstance().FolderPath);
                }
                catch (Exception)
                {
                }

            }
            else if (sender.Equals(buttonAccountSetting))
            {
                AccountForm form = new AccountForm();
                form.Owner = this;
                form.MailAddress = DataManager.GetInstance().MailAddress;
                form.Password = DataManager.GetInstance().Password;

                DialogResult result = form.ShowDialog();
                if (result == DialogResult.OK)
                {
                    // Stored only on OK. The worker logs in again on every page, so a running
                    // search picks up the new account on its next page.
                    DataManager.GetInstance().MailAddress = form.MailAddress;
                    DataManager.GetInstance().Password = form.Password;
                }
            }
            else if (sender.Equals(buttonDemand))
            {
                // Shown modally, so this window waits until the form is closed.
                MailForm form = new MailForm();
                form.Owner = this;

                form.ShowDialog();
            }
        }

        //パスを開くイベント
        private void dataGridView1_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // A header cell reports a row index of -1.
            if (e.RowIndex >= 0)
            {
                DataGridViewRow row = dataGridView1.Rows[e.RowIndex];

                SearchWordInfo info = (SearchWordInfo)row.DataBoundItem;

                try
                {
                    // FolderPath stays empty until a page has been fetched for the entry, so a
                    // double-click before then does nothing.
                    if (!string.IsNullOrEmpty(info.FolderPath))
                    {
                        Process.Start(info.FolderPath);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// The menu's delete item reuses the delete button handler, which does not read its
        /// arguments, so null is passed for both.
        /// </summary>
        private void contextMenuStrip1_Click(object sender, EventArgs e)
        {
            buttonDeleteSearchWord_Click(null, null);
        }

        private void dataGridView1_RowContextMenuStripNeeded(object sender, DataGridViewRowContextMenuStripNeededEventArgs e)
        {
            // The menu appears only when at least one row is selected.
            if (dataGridView1.SelectedRows.Count > 0)
            {
                e.ContextMenuStrip = contextMenuStrip1;
            }
        }
    }
}
