/*
 * Lets the user view and change the print client's stored settings: port, log days, an isUseCatch
 * flag, queue size, pause-on-failure, resource cache strategy and auto-startup. On load,
 * DictManager entries are copied into CachUtile and shown in the controls. On confirm, each
 * control value is compared with its cached value, and only values that differ go through
 * SetValue, which writes both the database row and the cache. A changed port ends the message loop
 * and relaunches the executable as a new process. Auto-startup is saved as soon as its checkbox
 * changes, and status text reaches labelStatus through BeginInvoke.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.DataAccess;
using TELVOVIO.OpenCloudPrint.DataAccess.Entities;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;


namespace TELVOVIO.OpenCloudPrint.PrintClient.UI
{
  public class Settings:Form
  {
    public Settings()
    {
      this.InitializeComponent();
    }

    /// <summary>
    /// When the dictionary list is null or empty, nothing is filled in and the designer defaults
    /// stay: log 7, queue 500, LocalMore, and auto-startup checked.
    /// </summary>
    private void Settings_Load(object sender, EventArgs e)
    {
      LanguageHelper.SetLang(this,typeof(Settings));
      var dictMgr = new DictManager();
      var exeCfg = dictMgr.GetList();
      if (exeCfg != null && exeCfg.Count >= 1)
      {
        foreach (var entry in exeCfg)
        {
          // Entries without a name or value are kept out of the cache, so GetValue treats them as
          // absent; the Where lookups below still scan them.
          if (string.IsNullOrEmpty(entry.name) || string.IsNullOrEmpty(entry.value))
            continue;
          CachUtile.Add(entry.name, entry.value);
        }
        // These three are read from the cache by literal key, while the remaining settings are
        // looked up in the list by their GlobalConstants names.
        textPort.Text = CachUtile.GetValue("port");
        numericUpDownLog.Text = CachUtile.GetValue("log");
        comboCatch.Text = CachUtile.GetValue("isUseCatch");
        // An unrecognized strategy value falls to the default branch and checks RealTime here.
        var cache = exeCfg.Where(s => s.name.Equals(GlobalConstants.ResourceCacheStrategy)).FirstOrDefault();
        if (cache != null)
        {
          switch (cache.value)
          {
            case "RealTime":
            default:
              radioButtonCacheStrategyRealTime.Checked = true;
              break;
            case "CheckLatest":
              radioButtonCacheStrategyCheckLatest.Checked = true;
              break;
            case "LocalMore":
              radioButtonCacheStrategyLocalMore.Checked = true;
              break;
            case "LocalOnly":
              radioButtonCacheStrategyLocalOnly.Checked = true;
              break;
          }
        }
        var autoStatup = exeCfg.Where(s => s.name.Equals(GlobalConstants.AutoStartup)).FirstOrDefault();
        if (autoStatup != null)
        {
          // Setting Checked raises checkBoxAutoStartup_CheckedChanged whenever the stored value
          // differs from the current state. For example, a stored "false" against the designer's
          // checked default writes false back and calls AutoStartup.SetAutoBootup(false).
          checkBoxAutoStartup.Checked = Convert.ToBoolean(autoStatup.value);
        }
        var queueSize = exeCfg.Where(s => s.name.Equals(GlobalConstants.QueueSize)).FirstOrDefault();
        if (queueSize != null)
        {
          // NumericUpDown.Value rejects numbers outside Minimum..Maximum, and the designer sets
          // Maximum to 1000.
          numericUpDownQueueSize.Value = Convert.ToInt32(queueSize.value);
        }

        var pausePrint = exeCfg.Where(s => s.name.Equals(GlobalConstants.PausePrint)).FirstOrDefault();
        if (pausePrint != null)
        {
          checkBoxPauseWhenFailed.Checked = Convert.ToBoolean(pausePrint.value);
        }
        // This runs after the first switch on the same entry, so its choice is the one that
        // remains. For an unrecognized value the first switch checks RealTime, then this one
        // checks LocalOnly.
        var cacheStrategyEntry = exeCfg.Where(s => s.name.Equals(GlobalConstants.ResourceCacheStrategy)).FirstOrDefault();
        if (cacheStrategyEntry != null)
        {
          switch (cacheStrategyEntry.value)
          {
            case "RealTime":
              radioButtonCacheStrategyRealTime.Checked = true;
              break;
            case "CheckLatest":
              radioButtonCacheStrategyCheckLatest.Checked = true;
              break;
            case "LocalMore":
              radioButtonCacheStrategyLocalMore.Checked = true;
              break;
            case "LocalOnly":
            default:
              radioButtonCacheStrategyLocalOnly.Checked = true;
              break;
          }
        }

      }
    }

    /// <summary>
    /// Settings are saved in a fixed order. Each block writes only when its trimmed text is
    /// non-empty and differs from the cached value, so unchanged settings cause no database update.
    /// </summary>
    private void buttonConfirmSettings_Click(object sender, EventArgs e)
    {
      string logDays = numericUpDownLog.Text.Trim();
      if (!string.IsNullOrEmpty(logDays) &&
          logDays != CachUtile.GetValue("log"))
      {
        SetValue("log", logDays);
      }
      string isUseCatch = comboCatch.Text.Trim();
      if (!string.IsNullOrEmpty(isUseCatch) &&
          isUseCatch != CachUtile.GetValue("isUseCatch"))
      {
        SetValue("isUseCatch", isUseCatch);
      }
      var queueSize = numericUpDownQueueSize.Text.Trim();
      // A queue size of 0 is shown as 1 and the click ends here, so the user must confirm again.
      // By then log and isUseCatch are already saved, but queue size and every later setting are
      // not.
      if(System.Convert.ToInt32(queueSize)==0)
      {
        queueSize = "1";
        numericUpDownQueueSize.Text = "1";
        return;
      }
      if (!string.IsNullOrEmpty(queueSize) &&
          queueSize != CachUtile.GetValue("queueSize"))
      {
        SetValue("queueSize", queueSize);
      }
      // The value is always "true" or "false", matching the strings that Load passes to
      // Convert.ToBoolean.
      string pausePrint = "false";
      if (checkBoxPauseWhenFailed.Checked)
      {
        pausePrint = "true";
      }
      else
      {
        pausePrint = "false";
      }
      
      if (!string.IsNullOrEmpty(pausePrint) &&
          pausePrint != CachUtile.GetValue("pausePrint"))
      {
        SetValue("pausePrint", pausePrint);
      }
      // The radio buttons share one group box and exclude each other, so at most one test matches.
      // If none is checked, the string stays empty and nothing is written.
      string resourceCache = string.Empty;
      if (radioButtonCacheStrategyRealTime.Checked)
      {
        resourceCache = "RealTime";
      }

      if (radioButtonCacheStrategyCheckLatest.Checked)
      {
        resourceCache = "CheckLatest";
      }

      if (radioButtonCacheStrategyLocalMore.Checked)
      {
        resourceCache = "LocalMore";
      }

      if (radioButtonCacheStrategyLocalOnly.Checked)
      {
        resourceCache = "LocalOnly";
      }
      if (!string.IsNullOrEmpty(resourceCache) &&
          resourceCache != CachUtile.GetValue(GlobalConstants.ResourceCacheStrategy))
      {
        SetValue(GlobalConstants.ResourceCacheStrategy, resourceCache);
      }
      
      string serverPort = textPort.Text.Trim();
      if (!string.IsNullOrEmpty(serverPort) &&
          CachUtile.GetValue("port") != serverPort)
      {
        // This is a substring test, so a value such as "19114" is refused as well. The method then
        // returns with the form still open.
        if (serverPort.Contains("9114")==true)
        {
          labelStatus.Text = resmgr.GetString("Port9114Used");
          return;
        }
        else
        {
          // The port is written before the loop ends, so the relaunched process can read it.
          // Hiding Cancel and the window buttons leaves only the restart path.
          SetValue("port", serverPort);
          labelStatus.Text = String.Format("{0} {1}", resmgr.GetString("PortChanged"), DateTime.Now);
          MaximizeBox = MinimizeBox = false;
          buttonCancelSettings.Visible = false;
          // ExitThread ends this thread's message loop. The new thread then starts a fresh process
          // from the executable path, which it receives as its start parameter.
          Application.ExitThread();
          Thread restart = new Thread(s =>
          {
            // Start the child process.
            Process p = new Process();
            p.StartInfo.FileName = s.ToString();
            p.Start();
          });

          Thread.Sleep(20);
          restart.Start(Application.ExecutablePath);
        }

      }
      // The success text is posted through the message queue before the form closes. This also
      // runs after a port change has started the relaunch.
      this.BeginInvoke(new StatusUpdater(UpdateStatus), new object[] { String.Format("{0} {1}", resmgr.GetString("UpdateSuccess"), DateTime.Now) });
      this.Close();
    }

    private void buttonCancelSettings_Click(object sender, EventArgs e)
    {
      this.Close();
    }

    /// <summary>
    /// The full list is reloaded on every call, and a row is updated only if it already exists. A
    /// name with no row still goes into CachUtile, so that value lives only in the cache.
    /// </summary>
    private void SetValue(string name, string value)
    {
      var dictMgr = new DictManager();
      var exeCfg = dictMgr.GetList();
      var entity = exeCfg.Find(s => s.name.Equals(name));
      if (entity != null)
      {
        entity.value = value;
        dictMgr.Update(entity);
      }
      CachUtile.Add(name, value);
    }
    /// <summary>
    /// A two-step form of the confirm logic. When the button shows one of the two restart labels,
    /// it relaunches as the confirm handler does. Otherwise it saves log, isUseCatch and port, and
    /// a successful port change relabels the button with BtnRestart so the next call restarts.
    /// </summary>
    private void ChangeSettings()
    {
      if (buttonConfirmSettings.Text == "重启" || buttonConfirmSettings.Text == "Restart")
      {
        Application.ExitThread();

        Thread restart = new Thread(s =>
        {
          // Start the child process.
          Process p = new Process();
          p.StartInfo.FileName = s.ToString();
          p.Start();
        });

        Thread.Sleep(20);
        restart.Start(Application.ExecutablePath);
      }
      else
      {
        string logDays = numericUpDownLog.Text.Trim();
        if (!string.IsNullOrEmpty(logDays) &&
            logDays != CachUtile.GetValue("log"))
        {
          SetValue("log", logDays);
        }
        string isUseCatch = comboCatch.Text.Trim();
        if (!string.IsNullOrEmpty(isUseCatch) &&
            isUseCatch != CachUtile.GetValue("isUseCatch"))
        {
          SetValue("isUseCatch", isUseCatch);
        }
        string serverPort = textPort.Text.Trim();
        if (!string.IsNullOrEmpty(serverPort) &&
            CachUtile.GetValue("port") != serverPort)
        {
          if (serverPort.Contains("9114") == true)
          {
            labelStatus.Text = resmgr.GetString("Port9114Used");
          }
          else
          {
            SetValue("port", serverPort);
            labelStatus.Text = String.Format("{0} {1}", resmgr.GetString("PortChanged"), DateTime.Now);
            MaximizeBox = MinimizeBox = false;
            buttonCancelSettings.Visible = false;
            buttonConfirmSettings.Text = resmgr.GetString("BtnRestart");
          }
        }
        else labelStatus.Text = String.Format("{0} {1}", resmgr.GetString("UpdateSuccess"), DateTime.Now);
      }
    }

    /// <summary>
    /// The four cache-strategy handlers do nothing; the strategy is read only when confirming.
    /// </summary>
    private void radioButtonCacheStrategyRealTime_CheckedChanged(object sender, EventArgs e)
    {
    }

    private void radioButtonCacheStrategyCheckLatest_CheckedChanged(object sender, EventArgs e)
    {
    }

    private void radioButtonCacheStrategyLocalMore_CheckedChanged(object sender, EventArgs e)
    {
    }

    private void radioButtonCacheStrategyLocalOnly_CheckedChanged(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Auto-startup is saved right away instead of on confirm. A missing entry or a failed Update
    /// only posts a failure message. AutoStartup.SetAutoBootup runs only after Update returns true,
    /// so the system setting never gets ahead of the database.
    /// </summary>
    private void checkBoxAutoStartup_CheckedChanged(object sender, EventArgs e)
    {
      var dictMgr = new DictManager();
      var entity = dictMgr.GetList().Where(s => s.name.Equals(GlobalConstants.AutoStartup)).FirstOrDefault();
      if (entity == null)
      {
        // BeginInvoke queues the message, so labelStatus changes after this handler returns.
        this.BeginInvoke(new StatusUpdater(UpdateStatus), new object[] { String.Format("{0}!{1}", resmgr.GetString("SetAutoStartFailed"), DateTime.Now) });
        return;
      }
      if (checkBoxAutoStartup.Checked)
      {
        entity.value = "true";
        if (dictMgr.Update(entity) == false)
        {
          this.BeginInvoke(new StatusUpdater(UpdateStatus), new object[] {String.Format("{0}!{1}", resmgr.GetString("SetAutoStartFailed"), DateTime.Now) });
        }
        else
        {
          this.BeginInvoke(new StatusUpdater(UpdateStatus), new object[] { String.Format("{0}!{1}", resmgr.GetString("SetAutoStartSuccess"), DateTime.Now) });
          AutoStartup.SetAutoBootup(true);
        }
      }
      else
      {
        entity.value = "false";
        if (dictMgr.Update(entity) == false)
        {
          this.BeginInvoke(new StatusUpdater(UpdateStatus), new object[] { String.Format("{0}!{1}", resmgr.GetString("CancelAutoStartFailed"), DateTime.Now) });
        }
        else
        {
          this.BeginInvoke(new StatusUpdater(UpdateStatus), new object[] { String.Format("{0}!{1}", resmgr.GetString("CancelAutoStartSuccess"), DateTime.Now) });
          AutoStartup.SetAutoBootup(false);
        }
      }
    }

    /// <summary>
    /// The StatusUpdater target; it runs on the form's thread when the message loop processes the
    /// queued call.
    /// </summary>
    private void UpdateStatus(string message)
    {
      labelStatus.Text = message;
    }
    /// <summary>
    /// Supplies the localized messages used here, such as PortChanged, Port9114Used and
    /// UpdateSuccess.
    /// </summary>
    private System.Resources.ResourceManager resmgr = new System.Resources.ResourceManager(typeof(TELVOVIO.OpenCloudPrint.PrintClient.Properties.Resources));
    private TabControl tabControl1;
    private TabPage tabPage1;
    private GroupBox groupBox1;
    private TabPage tabPage3;
    private Button buttonConfirmSettings;
    private Button buttonCancelSettings;
    private RadioButton radioButtonCacheStrategyLocalOnly;
    private RadioButton radioButtonCacheStrategyLocalMore;
    private RadioButton radioButtonCacheStrategyCheckLatest;
    private RadioButton radioButtonCacheStrategyRealTime;
    /// <summary>
    /// Matches UpdateStatus so messages can be queued with BeginInvoke.
    /// </summary>
    private delegate void StatusUpdater(string message);
    private GroupBox groupBox5;
    private Label label2;
    private NumericUpDown numericUpDownLog;
    private GroupBox groupBox4;
    private Label label1;
    private NumericUpDown numericUpDownQueueSize;
    private CheckBox checkBoxPauseWhenFailed;
    private Label label3;
    private TextBox textPort;
    private ComboBox comboCatch;
    private Label label4;

    private Label labelStatus;
    private CheckBox checkBoxAutoStartup;
    /// <summary>
    /// 必需的设计器变量。
    /// </summary>
    private IContainer components = null;

    /// <summary>
    /// 清理所有正在使用的资源。
    /// </summary>
    /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
    protected override void Dispose(bool disposing)
    {
      // Designer components are released only on the managed dispose path, before the base form
      // cleans up.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows 窗体设计器生成的代码

    /// <summary>
    /// 设计器支持所需的方法 - 不要修改
    /// 使用代码编辑器修改此方法的内容。
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TELVOVIO.OpenCloudPrint.PrintClient.UI.Settings));
      this.tabControl1 = new System.Windows.Forms.TabControl();
      this.tabPage1 = new System.Windows.Forms.TabPage();
      this.checkBoxAutoStartup = new System.Windows.Forms.CheckBox();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.radioButtonCacheStrategyLocalOnly = new System.Windows.Forms.RadioButton();
      this.radioButtonCacheStrategyLocalMore = new System.Windows.Forms.RadioButton();
      this.radioButtonCacheStrategyCheckLatest = new System.Windows.Forms.RadioButton();
      this.radioButtonCacheStrategyRealTime = new System.Windows.Forms.RadioButton();
      this.tabPage3 = new System.Windows.Forms.TabPage();
      this.groupBox5 = new System.Windows.Forms.GroupBox();
      this.comboCatch = new System.Windows.Forms.ComboBox();
      this.label4 = new System.Windows.Forms.Label();
      this.textPort = new System.Windows.Forms.TextBox();
      this.label2 = new System.Windows.Forms.Label();
      this.numericUpDownLog = new System.Windows.Forms.NumericUpDown();
      this.label3 = new System.Windows.Forms.Label();
      this.groupBox4 = new System.Windows.Forms.GroupBox();
      this.label1 = new System.Windows.Forms.Label();
      this.numericUpDownQueueSize = new System.Windows.Forms.NumericUpDown();
      this.checkBoxPauseWhenFailed = new System.Windows.Forms.CheckBox();
      this.buttonConfirmSettings = new System.Windows.Forms.Button();
      this.buttonCancelSettings = new System.Windows.Forms.Button();
      this.labelStatus = new System.Windows.Forms.Label();
      this.tabControl1.SuspendLayout();
      this.tabPage1.SuspendLayout();
      this.groupBox1.SuspendLayout();
      this.tabPage3.SuspendLayout();
      this.groupBox5.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDownLog)).BeginInit();
      this.groupBox4.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDownQueueSize)).BeginInit();
      this.SuspendLayout();
      // 
      // tabControl1
      // 
      this.tabControl1.Controls.Add(this.tabPage1);
      this.tabControl1.Controls.Add(this.tabPage3);
      resources.ApplyResources(this.tabControl1, "tabControl1");
      this.tabControl1.Name = "tabControl1";
      this.tabControl1.SelectedIndex = 0;
      // 
      // tabPage1
      // 
      this.tabPage1.Controls.Add(this.checkBoxAutoStartup);
      this.tabPage1.Controls.Add(this.groupBox1);
      resources.ApplyResources(this.tabPage1, "tabPage1");
      this.tabPage1.Name = "tabPage1";
      this.tabPage1.UseVisualStyleBackColor = true;
      // 
      // checkBoxAutoStartup
      // 
      resources.ApplyResources(this.checkBoxAutoStartup, "checkBoxAutoStartup");
      this.checkBoxAutoStartup.Checked = true;
      this.checkBoxAutoStartup.CheckState = System.Windows.Forms.CheckState.Checked;
      this.checkBoxAutoStartup.Name = "checkBoxAutoStartup";
      this.checkBoxAutoStartup.UseVisualStyleBackColor = true;
      this.checkBoxAutoStartup.CheckedChanged += new System.EventHandler(this.checkBoxAutoStartup_CheckedChanged);
      // 
      // groupBox1
      // 
      this.groupBox1.Controls.Add(this.radioButtonCacheStrategyLocalOnly);
      this.groupBox1.Controls.Add(this.radioButtonCacheStrategyLocalMore);
      this.groupBox1.Controls.Add(this.radioButtonCacheStrategyCheckLatest);
      this.groupBox1.Controls.Add(this.radioButtonCacheStrategyRealTime);
      resources.ApplyResources(this.groupBox1, "groupBox1");
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.TabStop = false;
      // 
      // radioButtonCacheStrategyLocalOnly
      // 
      resources.ApplyResources(this.radioButtonCacheStrategyLocalOnly, "radioButtonCacheStrategyLocalOnly");
      this.radioButtonCacheStrategyLocalOnly.Name = "radioButtonCacheStrategyLocalOnly";
      this.radioButtonCacheStrategyLocalOnly.UseVisualStyleBackColor = true;
      this.radioButtonCacheStrategyLocalOnly.CheckedChanged += new System.EventHandler(this.radioButtonCacheStrategyLocalOnly_CheckedChanged);
      // 
      // radioButtonCacheStrategyLocalMore
      // 
      resources.ApplyResources(this.radioButtonCacheStrategyLocalMore, "radioButtonCacheStrategyLocalMore");
      this.radioButtonCacheStrategyLocalMore.Checked = true;
      this.radioButtonCacheStrategyLocalMore.Name = "radioButtonCacheStrategyLocalMore";
      this.radioButtonCacheStrategyLocalMore.TabStop = true;
      this.radioButtonCacheStrategyLocalMore.UseVisualStyleBackColor = true;
      this.radioButtonCacheStrategyLocalMore.CheckedChanged += new System.EventHandler(this.radioButtonCacheStrategyLocalMore_CheckedChanged);
      // 
      // radioButtonCacheStrategyCheckLatest
      // 
      resources.ApplyResources(this.radioButtonCacheStrategyCheckLatest, "radioButtonCacheStrategyCheckLatest");
      this.radioButtonCacheStrategyCheckLatest.Name = "radioButtonCacheStrategyCheckLatest";
      this.radioButtonCacheStrategyCheckLatest.UseVisualStyleBackColor = true;
      this.radioButtonCacheStrategyCheckLatest.CheckedChanged += new System.EventHandler(this.radioButtonCacheStrategyCheckLatest_CheckedChanged);
      // 
      // radioButtonCacheStrategyRealTime
      // 
      resources.ApplyResources(this.radioButtonCacheStrategyRealTime, "radioButtonCacheStrategyRealTime");
      this.radioButtonCacheStrategyRealTime.Name = "radioButtonCacheStrategyRealTime";
      this.radioButtonCacheStrategyRealTime.UseVisualStyleBackColor = true;
      this.radioButtonCacheStrategyRealTime.CheckedChanged += new System.EventHandler(this.radioButtonCacheStrategyRealTime_CheckedChanged);
      // 
      // tabPage3
      // 
      this.tabPage3.Controls.Add(this.groupBox5);
      this.tabPage3.Controls.Add(this.groupBox4);
      resources.ApplyResources(this.tabPage3, "tabPage3");
      this.tabPage3.Name = "tabPage3";
      this.tabPage3.UseVisualStyleBackColor = true;
      // 
      // groupBox5
      // 
      this.groupBox5.Controls.Add(this.comboCatch);
      this.groupBox5.Controls.Add(this.label4);
      this.groupBox5.Controls.Add(this.textPort);
      this.groupBox5.Controls.Add(this.label2);
      this.groupBox5.Controls.Add(this.numericUpDownLog);
      this.groupBox5.Controls.Add(this.label3);
      resources.ApplyResources(this.groupBox5, "groupBox5");
      this.groupBox5.Name = "groupBox5";
      this.groupBox5.TabStop = false;
      // 
      // comboCatch
      // 
      this.comboCatch.FormattingEnabled = true;
      this.comboCatch.Items.AddRange(new object[] {
            resources.GetString("comboCatch.Items"),
            resources.GetString("comboCatch.Items1")});
      resources.ApplyResources(this.comboCatch, "comboCatch");
      this.comboCatch.Name = "comboCatch";
      // 
      // label4
      // 
      resources.ApplyResources(this.label4, "label4");
      this.label4.Name = "label4";
      // 
      // textPort
      // 
      resources.ApplyResources(this.textPort, "textPort");
      this.textPort.Name = "textPort";
      // 
      // label2
      // 
      resources.ApplyResources(this.label2, "label2");
      this.label2.Name = "label2";
      // 
      // numericUpDownLog
      // 
      resources.ApplyResources(this.numericUpDownLog, "numericUpDownLog");
      this.numericUpDownLog.Name = "numericUpDownLog";
      this.numericUpDownLog.Value = new decimal(new int[] {
            7,
            0,
            0,
            0});
      // 
      // label3
      // 
      resources.ApplyResources(this.label3, "label3");
      this.label3.Name = "label3";
      // 
      // groupBox4
      // 
      this.groupBox4.Controls.Add(this.label1);
      this.groupBox4.Controls.Add(this.numericUpDownQueueSize);
      this.groupBox4.Controls.Add(this.checkBoxPauseWhenFailed);
      resources.ApplyResources(this.groupBox4, "groupBox4");
      this.groupBox4.Name = "groupBox4";
      this.groupBox4.TabStop = false;
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // numericUpDownQueueSize
      // 
      resources.ApplyResources(this.numericUpDownQueueSize, "numericUpDownQueueSize");
      this.numericUpDownQueueSize.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
      this.numericUpDownQueueSize.Name = "numericUpDownQueueSize";
      this.numericUpDownQueueSize.Value = new decimal(new int[] {
            500,
            0,
            0,
            0});
      // 
      // checkBoxPauseWhenFailed
      // 
      resources.ApplyResources(this.checkBoxPauseWhenFailed, "checkBoxPauseWhenFailed");
      this.checkBoxPauseWhenFailed.Name = "checkBoxPauseWhenFailed";
      this.checkBoxPauseWhenFailed.UseVisualStyleBackColor = true;
      // 
      // buttonConfirmSettings
      // 
      resources.ApplyResources(this.buttonConfirmSettings, "buttonConfirmSettings");
      this.buttonConfirmSettings.Name = "buttonConfirmSettings";
      this.buttonConfirmSettings.UseVisualStyleBackColor = true;
      this.buttonConfirmSettings.Click += new System.EventHandler(this.buttonConfirmSettings_Click);
      // 
      // buttonCancelSettings
      // 
      resources.ApplyResources(this.buttonCancelSettings, "buttonCancelSettings");
      this.buttonCancelSettings.Name = "buttonCancelSettings";
      this.buttonCancelSettings.UseVisualStyleBackColor = true;
      this.buttonCancelSettings.Click += new System.EventHandler(this.buttonCancelSettings_Click);
      // 
      // labelStatus
      // 
      resources.ApplyResources(this.labelStatus, "labelStatus");
      this.labelStatus.Name = "labelStatus";
      // 
      // Settings
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.buttonCancelSettings);
      this.Controls.Add(this.buttonConfirmSettings);
      this.Controls.Add(this.labelStatus);
      this.Controls.Add(this.tabControl1);
      this.MaximizeBox = false;
      this.Name = "Settings";
      this.Load += new System.EventHandler(this.Settings_Load);
      this.tabControl1.ResumeLayout(false);
      this.tabPage1.ResumeLayout(false);
      this.tabPage1.PerformLayout();
      this.groupBox1.ResumeLayout(false);
      this.groupBox1.PerformLayout();
      this.tabPage3.ResumeLayout(false);
      this.groupBox5.ResumeLayout(false);
      this.groupBox5.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDownLog)).EndInit();
      this.groupBox4.ResumeLayout(false);
      this.groupBox4.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDownQueueSize)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion
  }
}
