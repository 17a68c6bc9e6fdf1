/*
 * Main window of a desktop tool that links a local accounting company, opened through the Adk API,
 * with a remote server account, and starts export and sync jobs between them. The constructor
 * restores saved options and starts Init on its own thread; Init opens the company, then runs
 * Login when credentials were saved, and Login fetches the user and the server-side company
 * record. updateSyncButton is the single gate for the job controls: they are enabled only once a
 * user, an open company, a company record with an id and no running job are all present. Most jobs
 * set syncInProgress plus one job flag, then run backgroundWorker1, whose DoWork picks the job
 * from the flags and whose completion handler clears them. The static instance field lets log and
 * the updaters reach this form from any thread.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using AdkNet4Wrapper;
using SelriVia.Properties;
using SolraZo.Updater;
using SolraZo.Utils;
using SolraZo.Struct;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Net;
using System.Text;
using System.Collections.Specialized;
using System.Security.Cryptography;

namespace SolraZo
{
	public class MainForm : System.Windows.Forms.Form
	{
        /// <summary>
        /// Captions for message boxes; MSG_ERROR titles both the login failure and the company-open
        /// failure boxes.
        /// </summary>
        public const String MSG_MESSAGE = "Meddelande";
        public const String MSG_ERROR = "Felmeddelande";
        
        /// <summary>
        /// Fixed tokens that getReplacedCred puts in place of å, ä, ö, Å, Ä and Ö before
        /// credentials are posted; changing one changes what is sent for any name or password
        /// containing that letter.
        /// </summary>
        private const String aa = "aaCTGM74xNTCpbBuDNuFY7k4fbb4MdQ929";
        private const String ae = "aeEzqyDuNWMvIbsWDD4revBIxvkLKlq675";
        private const String oe = "oe4f3kGBZXaPUEC6jJJglkGT6m9jkP5375";
        private const String AA = "AARaf2c4rnbk6N6eCbXtWb9QSbqg7y3507";
        private const String AE = "AEYG4UtpFn4FjOdZaJxKDRW6fSKE6Ea855";
        private const String OE = "OEt6ziFEsw85VOK3rXM42u3QNnIvZLY727";

        /// <summary>
        /// Set in the constructor. The static log methods go through it, so a log call made before
        /// construction fails inside log's try and is dropped.
        /// </summary>
        public static MainForm instance;
        /// <summary>
        /// Always begins with one line break; logWarning appends timestamped lines, clearWarnings
        /// restores the single line break and getWarnings returns the whole text.
        /// </summary>
        public String internalWarningLog = "\r\n";
        public String PathCompany;
        public String PathCommonFiles;

        // Logged in user
        public Struct.User user;
        /// <summary>
        /// Replaced on every loadCompany call. A Company whose id is null counts as not loaded in
        /// updateSyncButton, so the job controls stay disabled.
        /// </summary>
        public Struct.Company company;
        /// <summary>
        /// Filled by openCompany from the Adk company record into a 14-character buffer and sent to
        /// the server by loadCompany; it stays null if the company was never opened.
        /// </summary>
        public String companyRegistrationNumber;
        public String companyName;

        // Status
        private System.ComponentModel.IContainer components;
		/// <summary>
		/// Set to true only after AdkOpen succeeds and is never reset in this form.
		/// </summary>
		public bool hasVismaConnection = false;
		/// <summary>
		/// True from the click of a job until that job finishes; while true, updateSyncButton
		/// disables every job control and the logout button.
		/// </summary>
		public bool syncInProgress = false;
        /// <summary>
        /// Job selectors: a click handler sets one of these four before RunWorkerAsync, DoWork
        /// tests them in declaration order, and RunWorkerCompleted clears all of them.
        /// </summary>
        public bool syncAccounts = false;
        public bool syncInvoices = false;
        public bool syncPayments = false;
        public bool syncVendorInvoices = false;
		
        // Controls
		private System.Windows.Forms.MenuStrip MainMenu;
		private System.Windows.Forms.ToolStripMenuItem administrationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem avslutaToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
		private System.Windows.Forms.GroupBox LoginGroupBox;
		private System.Windows.Forms.Label PasswordLabel;
		private System.Windows.Forms.Label UsernameLabel;
		private System.Windows.Forms.Button LoginButton;
		private System.Windows.Forms.TextBox PasswordTextBox;
		private System.Windows.Forms.TextBox UsernameTextBox;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.GroupBox MessageGroupBox;
		private System.Windows.Forms.Button SyncButton;
		private System.Windows.Forms.ToolStripMenuItem rensaPersonligDataToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem synkroniseraKontoplanToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.Button syncPaymentsButton;
        private System.Windows.Forms.Label periodLabel;
        private System.Windows.Forms.Label label1;
        public System.Windows.Forms.TextBox MessageTextBox;
        public System.Windows.Forms.CheckBox markInvoicesAsPrinted;
        private System.Windows.Forms.Button exportVendorinvoices;
        private System.Windows.Forms.Panel buttonPanel;
        public System.Windows.Forms.DateTimePicker fromDateTimePicker;
        public System.Windows.Forms.DateTimePicker toDateTimePicker;
        private System.Windows.Forms.ToolStripMenuItem synkaKunderToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem synkroniseraLeverantörerToolStripMenuItem;
        public System.Windows.Forms.CheckBox vendorInvoiceCheckbox;
        public System.Windows.Forms.CheckBox customerInvoiceCheckbox;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private System.Windows.Forms.Button exportCancelBtn;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label progressLabel;
        private System.Windows.Forms.PictureBox pictureBox1;
        public System.Windows.Forms.CheckBox sendPaymentsCheckbox;

		#region Constructors

		/// <summary>
		/// Stores the company paths, builds the controls, restores the saved login and options,
		/// then hands the slower start-up work to Init on a new thread.
		/// </summary>
		public MainForm(String PathCompany, String PathCommonFiles)
		{
			this.PathCompany = PathCompany;
			this.PathCommonFiles = PathCommonFiles;
			
			InitializeComponent();
			
			instance = this;

			UsernameTextBox.Text = Settings.Default.Username;
			PasswordTextBox.Text = Settings.Default.Password;
            // The raw setting is shown first. If it is Base64 data protected for the current
            // Windows user, it is replaced by the decrypted text; otherwise the exception is
            // ignored and the raw value stays.
            try
            {
                PasswordTextBox.Text = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(Settings.Default.Password), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception)
            {
            }

            try
            {
                // DateTime.MinValue is what the clear-data menu item stores, and it means no saved
                // date; the picker then keeps its default.
                if (SelriVia.Properties.Settings.Default.FromDate != DateTime.MinValue)
                {
                    fromDateTimePicker.Value = SelriVia.Properties.Settings.Default.FromDate;
                }
                if (SelriVia.Properties.Settings.Default.ToDate != DateTime.MinValue)
                {
                    toDateTimePicker.Value = SelriVia.Properties.Settings.Default.ToDate;
                }
                this.markInvoicesAsPrinted.Checked = SelriVia.Properties.Settings.Default.markInvoicesAsPrinted;
                this.customerInvoiceCheckbox.Checked = SelriVia.Properties.Settings.Default.customerInvoiceCheckbox;
                this.vendorInvoiceCheckbox.Checked = SelriVia.Properties.Settings.Default.vendorInvoiceCheckbox;
                this.sendPaymentsCheckbox.Checked = SelriVia.Properties.Settings.Default.sendPaymentsCheckbox;
            }
            catch (Exception)
            {
            }

            // Init uses Invoke for every control change, because it does not run on the UI thread.
            System.Threading.Thread thread = new System.Threading.Thread(Init);
            thread.Start();
		}
   
        /// <summary>
        /// Checks the LocalHostInfo switches in a fixed order and returns the base address for the
        /// first one that is set, or the production address when none is. Each result ends with a
        /// slash.
        /// </summary>
        public String getServerAddress()
        {
            String serverUrl = "";
            if (LocalHostInfo.useLocalhostServer())
            {
                serverUrl = "https://localhost/";
            }
            else if (LocalHostInfo.useTestServer())
            {
                serverUrl = "https://test.cymevel.example:8081/";
            }
            else if (LocalHostInfo.useTest2Server())
            {
                serverUrl = "https://test.cymevel.example:8082/";
            }
            else if (LocalHostInfo.useTest3Server())
            {
                serverUrl = "https://test.cymevel.example:8083/";
            }
            else if (LocalHostInfo.useTest4Server())
            {
                serverUrl = "https://test.cymevel.example:8084/";
            }
            else if (LocalHostInfo.useTest5Server())
            {
                serverUrl = "https://test.cymevel.example:8085/";
            }
            else
            {
                serverUrl = "https://app.cymevel.example/";
            }

            return serverUrl;
        }

		/// <summary>
		/// Runs on its own thread from the constructor. It opens the company before logging in,
		/// because loadCompany, reached from Login, sends the registration number that openCompany
		/// reads.
		/// </summary>
		public void Init()
		{
            // A short pause before the first Invoke-based call; Invoke needs the form's window
            // handle, which is created while the form is being shown.
            Thread.Sleep(250);

            // Logs the chosen server in the same order getServerAddress checks; production gets no
            // line.
            if (LocalHostInfo.useLocalhostServer())
            {
                log("### Använder LOCALHOST som server ###");
            }
            else if(LocalHostInfo.useTestServer())
            {
                log("### Använder TEST1 som server ###");
            }
            else if (LocalHostInfo.useTest2Server())
            {
                log("### Använder TEST2 som server ###");
            }
            else if (LocalHostInfo.useTest3Server())
            {
                log("### Använder TEST3 som server ###");
            }
            else if (LocalHostInfo.useTest4Server())
            {
                log("### Använder TEST4 som server ###");
            }
            else if (LocalHostInfo.useTest5Server())
            {
                log("### Använder TEST5 som server ###");
            }

			// Try to open the company
			if (PathCompany.Length > 0 && PathCommonFiles.Length > 0)
			{
				// Open the company
				openCompany();
			}

			// Login if username and password is stored
			if (UsernameTextBox.Text.Length > 0 && PasswordTextBox.Text.Length > 0)
			{
				// A saved username and password trigger an automatic login. Login re-enables the
				// fields itself through updateLoginGui.
				System.Threading.Thread loginThread = new System.Threading.Thread(Login);
				loginThread.Start();
			}
			else
			{
                // With nothing saved, the login fields are enabled here, because the designer code
                // creates them disabled.
                instance.Invoke((MethodInvoker)(() =>
                    {
                        UsernameTextBox.Enabled = true;
                        PasswordTextBox.Enabled = true;
                        LoginButton.Enabled = true;
                    }));
			}
            // Only DoWork is wired in the designer code. Progress and completion are attached
            // here, after the login has started.
            backgroundWorker1.ProgressChanged += new ProgressChangedEventHandler(backgroundWorker1_ProgressChanged);
            backgroundWorker1.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker1_RunWorkerCompleted);
        }

        #endregion Contructors

        #region Public methods
		
      /// <summary>
      /// Message and stack trace are joined by a newline, so log stamps only the message line and
      /// prints the trace lines without a time.
      /// </summary>
      public static void log(Exception e)
        {
            log(e.Message + "\n" + e.StackTrace);
        }

        /// <summary>
        /// Marshals to the UI thread and splits on '\n'. Each line goes to the message box, the
        /// console and TextLog, and only the first line gets the "yyyy-MM-dd HH:mm:ss:   " prefix,
        /// and only if it is non-empty. For example, "a\nb" becomes a stamped "a" followed by a
        /// bare "b". Any exception, such as a null instance or a closed form, is swallowed.
        /// </summary>
        public static void log(String msg)
        {
            try
            {
                instance.Invoke((MethodInvoker)(() =>
                {
                    String timeStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    int n = 0;
                    foreach (string line in msg.Split('\n'))
                    {
                        if (n == 0)
                        {
                            instance.MessageTextBox.Text += (line.Length > 0 ? timeStr + ":   " : "") + line + "\r\n";
                            System.Console.WriteLine((line.Length > 0 ? timeStr + ":   " : "") + line + "\r\n");
                            TextLog.log((line.Length > 0 ? timeStr + ":   " : "") + line + "\r\n");
                        }
                        else
                        {
                            instance.MessageTextBox.Text += line + "\r\n";
                            System.Console.WriteLine(line + "\r\n");
                            TextLog.log(line + "\r\n");
                        }
                        n++;
                    }
                }));
            }
            catch (Exception)
            {
            }
        }

        public String getWarnings()
        {
            return internalWarningLog;
        }

        public void clearWarnings()
        {
            internalWarningLog = "\r\n";
        }

        /// <summary>
        /// Only adds to internalWarningLog; nothing is shown in the message box.
        /// </summary>
        public void logWarning(string warning)
        {
            String timeStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            internalWarningLog += timeStr + ":   " + warning + "\r\n";
        }

		#endregion Public methods
		
		#region Menu items

		private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
		{
			About about = new About();
			about.ShowDialog();
		}

		#endregion Menu items

		#region Button handlers

		/// <summary>
		/// The same button logs in when no user is set and logs out otherwise.
		/// </summary>
		private void loginButton_Click(object sender, EventArgs e)
		{
			if (user == null) // Login
			{
				System.Threading.Thread loginThread = new System.Threading.Thread(Login);
				loginThread.Start();
			}
			else // Logout
			{
				// The fields are disabled briefly; updateLoginGui then re-enables them, because
				// user is null by that point.
				UsernameTextBox.Enabled = false;
				PasswordTextBox.Enabled = false;
				LoginButton.Enabled = false;
				
				log(user.name + " har nu loggats ut från Cymevel.");
				user = null;
				
				updateLoginGui();
			}
		}


		#endregion Button handlers

		#region Cymevel

		/// <summary>
		/// Replaces the six Swedish letters with their token constants and leaves every other
		/// character as it is; for example, "Åsa" becomes AA followed by "sa".
		/// </summary>
		private string getReplacedCred(String value)
		{
            value = value.Replace("å", aa);
            value = value.Replace("ä", ae);
            value = value.Replace("ö", oe);
            value = value.Replace("Å", AA);
            value = value.Replace("Ä", AE);
            value = value.Replace("Ö", OE);
            return value;
		}
		
		/// <summary>
		/// Runs on a worker thread. It posts the credentials, parses the reply into a User, and
		/// treats a non-null user.id as success. On success it saves the username and the protected
		/// password, then loads the company record; otherwise it clears user and shows an error.
		/// updateLoginGui runs on every path, including after an exception, so the controls never
		/// stay disabled.
		/// </summary>
		private void Login()
		{
            TextLog.log("Loggar in i Cymevel...");

            System.Threading.Thread.Sleep(50);
			
			this.Invoke((MethodInvoker)(() =>
			{
				UsernameTextBox.Enabled = false;
				PasswordTextBox.Enabled = false;
				LoginButton.Enabled = false;
			}));

			// Get the login data
			String username = UsernameTextBox.Text;
			String password = PasswordTextBox.Text;

			XmlDocument doc = new XmlDocument();
			
			try
			{
                String usernameSafe = getReplacedCred(username);
                String passwordSafe = getReplacedCred(password);

				// Get user data from Cymevel
				String url = instance.getServerAddress() + "/Login?uncomp=1";

                // UploadValues sends the values as a form POST and returns the response body,
                // which is loaded as XML.
                doc.Load(new MemoryStream(new WebClient().UploadValues(url, new NameValueCollection { { "username", usernameSafe }, { "password", passwordSafe } })));
				
				user = new Struct.User();
				user.readXml(doc);

				if (user.id != null)
				{
					// Store in Settings
                    Settings.Default.Username = username;
                    // Protected for the current Windows user, the form the constructor decrypts at
                    // the next start.
                    Settings.Default.Password = Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser));
                    Settings.Default.Save();
                    
					log(user.name + " är inloggad i Cymevel.");

					// Uses companyRegistrationNumber from openCompany; if the company was not
					// opened, the null concatenates as an empty value.
					loadCompany();
				}
				else
				{
					user = null;
					MessageBox.Show("Det gick inte att logga in i Cymevel.\n\n" + "Det angivna användarnamnet eller lösenordet stämmer inte. Försök igen (kontrollera att inte Caps Lock är aktiverat).", MSG_ERROR);
				}
			}
			catch (Exception e)
			{
				log(e);
				log("Det gick inte att komma åt Cymevel. Kontrollera din internetanslutning.");
			}
			
			updateLoginGui();
		}

        /// <summary>
        /// Fetches the server-side company record by GET. The s parameter holds the current tick
        /// count, so each URL differs, and cert holds the first seven characters of user.password.
        /// On success it shows the payment and vendor-invoice buttons according to the company's
        /// flags; both start hidden. Exceptions are logged, not rethrown.
        /// </summary>
        private void loadCompany()
        {
            TextLog.log("Hämtar företagsdata från Cymevel...");
            
            XmlDocument doc = new XmlDocument();
            String url = instance.getServerAddress() + "GetCompany?s=" + System.DateTime.Now.Ticks + "&uid=" + instance.user.idExternal + "&cert="
                        + instance.user.password.Substring(0, 7) + "&registrationNumber=" + instance.companyRegistrationNumber + "&uncomp=1";

            try
            {
                doc.Load(url);

                company = new Struct.Company();
                company.readXml(doc);

                if (company.id != null)
                {
                    this.Invoke((MethodInvoker)(() =>
                    {
                        syncPaymentsButton.Visible = company.isPaymentExportEnabled();
                        exportVendorinvoices.Visible = company.isVendorinvoiceExportEnabled();
                    }));
                }
                else
                {
                    // company.id is null on this branch, so appending it adds nothing to the
                    // message.
                    log("Felmeddelande: Företaget '" + companyName + "' (" + companyRegistrationNumber + ") finns inte registrerat i Cymevel." + company.id);
                    TextLog.log("Felmeddelande: Företaget '" + companyName + "' (" + companyRegistrationNumber + ") finns inte registrerat i Cymevel." + company.id);
                }
            }
            catch (Exception ex)
            {
                // The logged URL has the seven-character cert value replaced by asterisks.
                log(url.Replace("&cert=" + instance.user.password.Substring(0, 7), "&cert=*******"));
                log(ex);
            }
        }

		/// <summary>
		/// The text fields are editable only while logged out, and the button text follows the
		/// login state. The job controls are then recomputed.
		/// </summary>
		private void updateLoginGui()
		{
		    
			try
			{
                this.Invoke((MethodInvoker)(() =>
                {
                    UsernameTextBox.Enabled = user == null;
                    PasswordTextBox.Enabled = user == null;
                    LoginButton.Enabled = true;
                    LoginButton.Text = user != null ? "Logga ut" : "Logga in";
                }));

                updateSyncButton();
			}
			catch (Exception e)
			{
				log(e.Message);
			}
		}

		#endregion Cymevel

		#region Visma

		/// <summary>
		/// Opens the company with the two paths passed by reference. A non-zero lRc means failure,
		/// and its text is shown. On success it reads the first company record, taking field 0 into
		/// companyName and field 11 into companyRegistrationNumber, and sets hasVismaConnection.
		/// The GUI is refreshed in both cases.
		/// </summary>
		private void openCompany()
		{
			try
			{
                TextLog.log("Öppnar företag...");
			    Api.ADKERROR err = Api.AdkOpen(ref PathCommonFiles, ref PathCompany);

                if (err.lRc != 0)
                {
                    // AdkGetErrorText writes into a string that already has its length, so a
                    // 200-character buffer is made first; the name and number buffers below follow
                    // the same rule.
                    String s = new string(' ', 200);
                    int errorId = 0;
                    Api.AdkGetErrorText(ref err, errorId, ref s, 200);
                    MessageBox.Show(s, MSG_ERROR);
                    TextLog.log("Ett fel inträffade vid försök att öppna företag. " + s);
                }
                else
                {
                    int newData = Api.AdkCreateData(VismaUtil.ADK_DB_COMPANY);
                    err = Api.AdkFirst(newData);

                    companyName = new string(' ', 50);
                    Api.AdkGetStr(newData, 0, ref companyName, 50);

                    companyRegistrationNumber = new string(' ', 14);
                    Api.AdkGetStr(newData, 11, ref companyRegistrationNumber, 14);

                    log("Ansluten till Visma och företaget " + companyName + " (" + companyRegistrationNumber + ")");
                    TextLog.log("Ansluten till Visma och företaget " + companyName + " (" + companyRegistrationNumber + ")");

                    hasVismaConnection = true;
                }
			    
			    updateCompanyGui();
			}
			catch (Exception e)
			{
				log(e.Message);
			}
		}

		private void updateCompanyGui()
		{
			updateSyncButton();
		}

        /// <summary>
        /// Computes one flag: user, hasVismaConnection, no job running, and a company with an id.
        /// For example, logged in with an open company but a job running gives false. While logged
        /// in, the login button follows the flag, so logout is blocked during a job.
        /// InvalidOperationException is ignored.
        /// </summary>
        private void updateSyncButton()
        {
            try
            {
                this.Invoke((MethodInvoker)(() =>
                {
                    bool enable = user != null && hasVismaConnection && !syncInProgress && company != null && company.id != null;
                    fromDateTimePicker.Enabled = enable;
                    toDateTimePicker.Enabled = enable;
                    SyncButton.Enabled = enable;
                    syncPaymentsButton.Enabled = enable;
                    exportVendorinvoices.Enabled = enable;
                    this.markInvoicesAsPrinted.Enabled = enable;
                    this.customerInvoiceCheckbox.Enabled = enable;
                    this.vendorInvoiceCheckbox.Enabled = enable;
                    this.sendPaymentsCheckbox.Enabled = enable;
                    synkroniseraKontoplanToolStripMenuItem.Enabled = enable;
                    synkaKunderToolStripMenuItem.Enabled = enable;
                    synkroniseraLeverantörerToolStripMenuItem.Enabled = enable;
                    if (user != null)
                    {
                        LoginButton.Enabled = enable;
                    }
                    if(user != null && !syncInProgress)
                    {
                        exportCancelBtn.Enabled = false;
                    }
                }));
            }
            catch (InvalidOperationException)
            {
                //this happens when the application is closing
            }
        }

        /// <summary>
        /// Resets the bar to a 0–100 range to match ProgressChanged, and enables cancel. It is
        /// called on the UI thread from each click handler.
        /// </summary>
        private void initProgressBar()
        {
            progressBar1.Maximum = 100;
            progressBar1.Step = 1;
            progressBar1.Value = 0;
            progressBar1.Enabled = true;
            exportCancelBtn.Enabled = true;

        }

		#endregion Visma

		#region Sync

		/// <summary>
		/// The controls are disabled before RunWorkerAsync, so a second click cannot start the busy
		/// worker, which would throw. The pickers and checkboxes are saved to settings after the
		/// job has been started.
		/// </summary>
		private void SyncButton_Click(object sender, EventArgs e)
		{
            this.MessageTextBox.Text = "";
            syncInProgress = true;
            syncInvoices = true;
			updateSyncButton();
            initProgressBar();
            this.backgroundWorker1.RunWorkerAsync();

            Settings.Default.FromDate = this.fromDateTimePicker.Value;
            Settings.Default.ToDate = this.toDateTimePicker.Value;
            Settings.Default.markInvoicesAsPrinted = this.markInvoicesAsPrinted.Checked;
            Settings.Default.customerInvoiceCheckbox = this.customerInvoiceCheckbox.Checked;
            Settings.Default.vendorInvoiceCheckbox = this.vendorInvoiceCheckbox.Checked;
            Settings.Default.sendPaymentsCheckbox = this.sendPaymentsCheckbox.Checked;
            Settings.Default.Save();
		}

		/// <summary>
		/// UpdaterMgr.Sync runs inside Invoke, on the UI thread, and then clears syncInProgress.
		/// </summary>
		private void Sync()
		{
			this.Invoke((MethodInvoker)(() =>
			{
                UpdaterMgr.Instance.Sync();
				
				syncInProgress = false;
				
				updateSyncButton();
			}));
		}
		
		#endregion Sync
		
		#region Cymevel menu actions

		/// <summary>
		/// Clears the stored login and marks both dates as unset with MinValue; the current session
		/// and the text boxes are not changed.
		/// </summary>
		private void rensaPersonligDataToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Settings.Default.Username = "";
			Settings.Default.Password = "";
            Settings.Default.FromDate = DateTime.MinValue;
            Settings.Default.ToDate = DateTime.MinValue;
			Settings.Default.Save();
		}
		#endregion Cymevel menu actions

		#region Public methods

		/// <summary>
		/// Formats the current picker value with DateUtil.formatDate; getToDate does the same for
		/// the end date.
		/// </summary>
		public string getFromDate()
		{
			return DateUtil.formatDate(fromDateTimePicker.Value);
		}

        public string getToDate()
		{
			return DateUtil.formatDate(toDateTimePicker.Value);
		}

		#endregion Public methods

        /// <summary>
        /// Same sequence as SyncButton_Click, but selects the payments job.
        /// </summary>
        private void syncPaymentsButton_Click(object sender, EventArgs e)
        {
            this.MessageTextBox.Text = "";
            syncInProgress = true;
            syncPayments = true;
            updateSyncButton();
            initProgressBar();
            this.backgroundWorker1.RunWorkerAsync();
            Settings.Default.FromDate = this.fromDateTimePicker.Value;
            Settings.Default.ToDate = this.toDateTimePicker.Value;
            Settings.Default.markInvoicesAsPrinted = this.markInvoicesAsPrinted.Checked;
            Settings.Default.customerInvoiceCheckbox = this.customerInvoiceCheckbox.Checked;
            Settings.Default.vendorInvoiceCheckbox = this.vendorInvoiceCheckbox.Checked;
            Settings.Default.sendPaymentsCheckbox = this.sendPaymentsCheckbox.Checked;
            Settings.Default.Save();
        }

        private void SyncPayments()
        {
            this.Invoke((MethodInvoker)(() =>
            {
                UpdaterMgr.Instance.SyncPayments();

                syncInProgress = false;

                updateSyncButton();
            }));
        }

        private void avslutaToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        /// <summary>
        /// The started thread only marshals; the export runs inside Invoke on the UI thread, and
        /// syncInProgress is cleared when it returns.
        /// </summary>
        private void ExportVendorinvoices()
        {
            this.Invoke((MethodInvoker)(() =>
            {
                UpdaterMgr.Instance.ExportVendorinvoices();

                syncInProgress = false;

                updateSyncButton();
            }));
        }

        private void ExportCustomers()
        {
            this.Invoke((MethodInvoker)(() =>
            {
                UpdaterMgr.Instance.ExportCustomers();

                syncInProgress = false;

                updateSyncButton();
            }));
        }

        private void ExportVendors()
        {
            this.Invoke((MethodInvoker)(() =>
            {
                UpdaterMgr.Instance.ExportVendors();

                syncInProgress = false;

                updateSyncButton();
            }));
        }

        private void exportVendorinvoices_Click(object sender, EventArgs e)
        {
            this.MessageTextBox.Text = "";
            syncInProgress = true;
            syncVendorInvoices = true;
            updateSyncButton();
            initProgressBar();
            this.backgroundWorker1.RunWorkerAsync();
            Settings.Default.FromDate = this.fromDateTimePicker.Value;
            Settings.Default.ToDate = this.toDateTimePicker.Value;
            Settings.Default.markInvoicesAsPrinted = this.markInvoicesAsPrinted.Checked;
            Settings.Default.customerInvoiceCheckbox = this.customerInvoiceCheckbox.Checked;
            Settings.Default.vendorInvoiceCheckbox = this.vendorInvoiceCheckbox.Checked;
            Settings.Default.sendPaymentsCheckbox = this.sendPaymentsCheckbox.Checked;
            Settings.Default.Save();
        }
        
        /// <summary>
        /// Runs ExportCustomers on a plain thread instead of backgroundWorker1, so no progress bar,
        /// cancel button or job flag is involved.
        /// </summary>
        private void synkaKunderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.MessageTextBox.Text = "";
            syncInProgress = true;
            updateSyncButton();
            System.Threading.Thread syncThread = new System.Threading.Thread(ExportCustomers);
            syncThread.Start();
        }

        /// <summary>
        /// Same pattern as the customer export, for vendors.
        /// </summary>
        private void synkroniseraLeverantörerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.MessageTextBox.Text = "";
            syncInProgress = true;
            updateSyncButton();
            System.Threading.Thread syncThread = new System.Threading.Thread(ExportVendors);
            syncThread.Start();
        }

        /// <summary>
        /// Picks the job from the first flag that is set and does nothing if none is. The invoice,
        /// payment and vendor-invoice updaters get the worker and the event arguments for progress
        /// and cancellation; the account sync gets neither.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            if (syncAccounts)
            {
                AccountUpdater.Instance.Sync();
            }
            else if (syncInvoices)
            {
                InvoiceUpdater.Instance.GetVismaExport(worker, e);
            }
            else if (syncPayments)
            {
                InvoicePaymentsUpdater.Instance.SyncPayments(worker, e);
            }
            else if (syncVendorInvoices)
            {
                ExportVendorinvoiceUpdater.Instance.ExportVendorInvoices(worker, e);
            }
        }

        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Value accepts only 0 to 100, the range set by initProgressBar, so a percentage
            // outside it throws.
            progressBar1.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Only asks for cancellation. The running updater has to notice it, and then
        /// RunWorkerCompleted sees Cancelled.
        /// </summary>
        private void exportCancelBtn_Click(object sender, EventArgs e)
        {
            if (backgroundWorker1.WorkerSupportsCancellation == true)
                backgroundWorker1.CancelAsync();
        }

        /// <summary>
        /// Runs on the UI thread. It sets the status label to cancelled, failed or done, logs any
        /// error, resets the bar and re-enables the controls. All four job flags are cleared on
        /// every path, so the next click starts clean.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
         
            if (e.Cancelled == true)
            {
                this.progressBar1.Enabled = false;
                this.progressBar1.Value = 0;
                this.progressLabel.Text = "Överföring avbruten!";
                this.exportCancelBtn.Enabled = false;
                syncInProgress = false;
                updateSyncButton();
              
            }

            else
             {
                 if (e.Error != null)
                 {
                     log(e.Error);
                 }
                 this.progressBar1.Enabled = false;
                 this.progressBar1.Value = 0;
                 this.progressLabel.Text = e.Error == null ? "Överföring klar!" : "Överföring misslyckades!";
                 this.exportCancelBtn.Enabled = false;
                 syncInProgress = false;
                 updateSyncButton();
             }

            syncAccounts = false;
            syncInvoices = false;
            syncPayments = false;
            syncVendorInvoices = false;

            }

        /// <summary>
        /// Chart-of-accounts sync through the worker. AccountUpdater gets no worker, so the bar
        /// stays at 0 until the job completes.
        /// </summary>
        private void synkroniseraKontoplanToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.MessageTextBox.Text = "";
            syncInProgress = true;
            syncAccounts = true;
            updateSyncButton();
            initProgressBar();
            this.backgroundWorker1.RunWorkerAsync();
            Settings.Default.FromDate = this.fromDateTimePicker.Value;
            Settings.Default.ToDate = this.toDateTimePicker.Value;
            Settings.Default.markInvoicesAsPrinted = this.markInvoicesAsPrinted.Checked;
            Settings.Default.customerInvoiceCheckbox = this.customerInvoiceCheckbox.Checked;
            Settings.Default.vendorInvoiceCheckbox = this.vendorInvoiceCheckbox.Checked;
            Settings.Default.sendPaymentsCheckbox = this.sendPaymentsCheckbox.Checked;
            Settings.Default.Save();
        }

        /// <summary>
        /// Disposes the designer component container before the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.MainMenu = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.rensaPersonligDataToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.synkaKunderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.synkroniseraLeverantörerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.avslutaToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.administrationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.LoginGroupBox = new System.Windows.Forms.GroupBox();
            this.PasswordLabel = new System.Windows.Forms.Label();
            this.UsernameLabel = new System.Windows.Forms.Label();
            this.LoginButton = new System.Windows.Forms.Button();
            this.PasswordTextBox = new System.Windows.Forms.TextBox();
            this.UsernameTextBox = new System.Windows.Forms.TextBox();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.MessageGroupBox = new System.Windows.Forms.GroupBox();
            this.MessageTextBox = new System.Windows.Forms.TextBox();
            this.SyncButton = new System.Windows.Forms.Button();
            this.syncPaymentsButton = new System.Windows.Forms.Button();
            this.fromDateTimePicker = new System.Windows.Forms.DateTimePicker();
            this.periodLabel = new System.Windows.Forms.Label();
            this.toDateTimePicker = new System.Windows.Forms.DateTimePicker();
            this.label1 = new System.Windows.Forms.Label();
            this.markInvoicesAsPrinted = new System.Windows.Forms.CheckBox();
            this.exportVendorinvoices = new System.Windows.Forms.Button();
            this.buttonPanel = new System.Windows.Forms.Panel();
            this.vendorInvoiceCheckbox = new System.Windows.Forms.CheckBox();
            this.customerInvoiceCheckbox = new System.Windows.Forms.CheckBox();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.exportCancelBtn = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.progressLabel = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.sendPaymentsCheckbox = new System.Windows.Forms.CheckBox();
            this.synkroniseraKontoplanToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.MainMenu.SuspendLayout();
            this.LoginGroupBox.SuspendLayout();
            this.MessageGroupBox.SuspendLayout();
            this.buttonPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // MainMenu
            // 
            this.MainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.administrationToolStripMenuItem});
            this.MainMenu.Location = new System.Drawing.Point(0, 0);
            this.MainMenu.Name = "MainMenu";
            this.MainMenu.Size = new System.Drawing.Size(964, 24);
            this.MainMenu.TabIndex = 1;
            this.MainMenu.Text = "Meny";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.rensaPersonligDataToolStripMenuItem,
            this.synkroniseraKontoplanToolStripMenuItem,
            this.synkaKunderToolStripMenuItem,
            this.synkroniseraLeverantörerToolStripMenuItem,
            this.toolStripSeparator2,
            this.avslutaToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(46, 20);
            this.fileToolStripMenuItem.Text = "&Arkiv";
            // 
            // rensaPersonligDataToolStripMenuItem
            // 
            this.rensaPersonligDataToolStripMenuItem.Name = "rensaPersonligDataToolStripMenuItem";
            this.rensaPersonligDataToolStripMenuItem.Size = new System.Drawing.Size(209, 22);
            this.rensaPersonligDataToolStripMenuItem.Text = "Rensa sparad information";
            this.rensaPersonligDataToolStripMenuItem.Click += new System.EventHandler(this.rensaPersonligDataToolStripMenuItem_Click);
            // 
            // synkaKunderToolStripMenuItem
            // 
            this.synkaKunderToolStripMenuItem.Name = "synkaKunderToolStripMenuItem";
            this.synkaKunderToolStripMenuItem.Size = new System.Drawing.Size(209, 22);
            this.synkaKunderToolStripMenuItem.Text = "Synkronisera kunder";
            this.synkaKunderToolStripMenuItem.Click += new System.EventHandler(this.synkaKunderToolStripMenuItem_Click);
            // 
            // synkroniseraLeverantörerToolStripMenuItem
            // 
            this.synkroniseraLeverantörerToolStripMenuItem.Name = "synkroniseraLeverantörerToolStripMenuItem";
            this.synkroniseraLeverantörerToolStripMenuItem.Size = new System.Drawing.Size(209, 22);
            this.synkroniseraLeverantörerToolStripMenuItem.Text = "Synkronisera leverantörer";
            this.synkroniseraLeverantörerToolStripMenuItem.Click += new System.EventHandler(this.synkroniseraLeverantörerToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(206, 6);
            // 
            // avslutaToolStripMenuItem
            // 
            this.avslutaToolStripMenuItem.Name = "avslutaToolStripMenuItem";
            this.avslutaToolStripMenuItem.Size = new System.Drawing.Size(209, 22);
            this.avslutaToolStripMenuItem.Text = "A&vsluta";
            this.avslutaToolStripMenuItem.Click += new System.EventHandler(this.avslutaToolStripMenuItem_Click);
            // 
            // administrationToolStripMenuItem
            // 
            this.administrationToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSeparator1,
            this.aboutToolStripMenuItem});
            this.administrationToolStripMenuItem.Name = "administrationToolStripMenuItem";
            this.administrationToolStripMenuItem.Size = new System.Drawing.Size(47, 20);
            this.administrationToolStripMenuItem.Text = "&Hjälp";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(224, 6);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(227, 22);
            this.aboutToolStripMenuItem.Text = "&Om Cymevel - Vismakoppling";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // LoginGroupBox
            // 
            this.LoginGroupBox.Controls.Add(this.PasswordLabel);
            this.LoginGroupBox.Controls.Add(this.UsernameLabel);
            this.LoginGroupBox.Controls.Add(this.LoginButton);
            this.LoginGroupBox.Controls.Add(this.PasswordTextBox);
            this.LoginGroupBox.Controls.Add(this.UsernameTextBox);
            this.LoginGroupBox.Location = new System.Drawing.Point(555, 27);
            this.LoginGroupBox.Name = "LoginGroupBox";
            this.LoginGroupBox.Size = new System.Drawing.Size(397, 76);
            this.LoginGroupBox.TabIndex = 3;
            this.LoginGroupBox.TabStop = false;
            this.LoginGroupBox.Text = "Användaruppgifter i Cymevel";
            // 
            // PasswordLabel
            // 
            this.PasswordLabel.AutoSize = true;
            this.PasswordLabel.Location = new System.Drawing.Point(6, 48);
            this.PasswordLabel.Name = "PasswordLabel";
            this.PasswordLabel.Size = new System.Drawing.Size(54, 13);
            this.PasswordLabel.TabIndex = 4;
            this.PasswordLabel.Text = "Lösenord:";
            // 
            // UsernameLabel
            // 
            this.UsernameLabel.AutoSize = true;
            this.UsernameLabel.Location = new System.Drawing.Point(7, 25);
            this.UsernameLabel.Name = "UsernameLabel";
            this.UsernameLabel.Size = new System.Drawing.Size(82, 13);
            this.UsernameLabel.TabIndex = 3;
            this.UsernameLabel.Text = "Användarnamn:";
            // 
            // LoginButton
            // 
            this.LoginButton.Enabled = false;
            this.LoginButton.Location = new System.Drawing.Point(312, 42);
            this.LoginButton.Name = "LoginButton";
            this.LoginButton.Size = new System.Drawing.Size(75, 23);
            this.LoginButton.TabIndex = 2;
            this.LoginButton.Text = "Logga in";
            this.LoginButton.UseVisualStyleBackColor = true;
            this.LoginButton.Click += new System.EventHandler(this.loginButton_Click);
            // 
            // PasswordTextBox
            // 
            this.PasswordTextBox.Enabled = false;
            this.PasswordTextBox.Location = new System.Drawing.Point(91, 45);
            this.PasswordTextBox.Name = "PasswordTextBox";
            this.PasswordTextBox.PasswordChar = '*';
            this.PasswordTextBox.Size = new System.Drawing.Size(215, 20);
            this.PasswordTextBox.TabIndex = 1;
            // 
            // UsernameTextBox
            // 
            this.UsernameTextBox.Enabled = false;
            this.UsernameTextBox.Location = new System.Drawing.Point(91, 19);
            this.UsernameTextBox.Name = "UsernameTextBox";
            this.UsernameTextBox.Size = new System.Drawing.Size(215, 20);
            this.UsernameTextBox.TabIndex = 0;
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // MessageGroupBox
            // 
            this.MessageGroupBox.Controls.Add(this.MessageTextBox);
            this.MessageGroupBox.Location = new System.Drawing.Point(12, 256);
            this.MessageGroupBox.Name = "MessageGroupBox";
            this.MessageGroupBox.Size = new System.Drawing.Size(940, 328);
            this.MessageGroupBox.TabIndex = 10;
            this.MessageGroupBox.TabStop = false;
            this.MessageGroupBox.Text = "Meddelanden";
            // 
            // MessageTextBox
            // 
            this.MessageTextBox.Location = new System.Drawing.Point(10, 19);
            this.MessageTextBox.Multiline = true;
            this.MessageTextBox.Name = "MessageTextBox";
            this.MessageTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.MessageTextBox.Size = new System.Drawing.Size(924, 303);
            this.MessageTextBox.TabIndex = 0;
            // 
            // SyncButton
            // 
            this.SyncButton.Enabled = false;
            this.SyncButton.Location = new System.Drawing.Point(12, 165);
            this.SyncButton.Name = "SyncButton";
            this.SyncButton.Size = new System.Drawing.Size(214, 24);
            this.SyncButton.TabIndex = 11;
            this.SyncButton.Text = "Hämta";
            this.SyncButton.UseVisualStyleBackColor = true;
            this.SyncButton.Click += new System.EventHandler(this.SyncButton_Click);
            // 
            // syncPaymentsButton
            // 
            this.syncPaymentsButton.Dock = System.Windows.Forms.DockStyle.Left;
            this.syncPaymentsButton.Location = new System.Drawing.Point(0, 0);
            this.syncPaymentsButton.Name = "syncPaymentsButton";
            this.syncPaymentsButton.Size = new System.Drawing.Size(139, 22);
            this.syncPaymentsButton.TabIndex = 12;
            this.syncPaymentsButton.Text = "Hämta kundinbetalningar";
            this.syncPaymentsButton.UseVisualStyleBackColor = true;
            this.syncPaymentsButton.Visible = false;
            this.syncPaymentsButton.Click += new System.EventHandler(this.syncPaymentsButton_Click);
            // 
            // fromDateTimePicker
            // 
            this.fromDateTimePicker.CustomFormat = "";
            this.fromDateTimePicker.Location = new System.Drawing.Point(58, 114);
            this.fromDateTimePicker.Name = "fromDateTimePicker";
            this.fromDateTimePicker.Size = new System.Drawing.Size(152, 20);
            this.fromDateTimePicker.TabIndex = 13;
            // 
            // periodLabel
            // 
            this.periodLabel.AutoSize = true;
            this.periodLabel.Location = new System.Drawing.Point(12, 118);
            this.periodLabel.Name = "periodLabel";
            this.periodLabel.Size = new System.Drawing.Size(40, 13);
            this.periodLabel.TabIndex = 14;
            this.periodLabel.Text = "Period:";
            // 
            // toDateTimePicker
            // 
            this.toDateTimePicker.CustomFormat = "";
            this.toDateTimePicker.Location = new System.Drawing.Point(232, 114);
            this.toDateTimePicker.Name = "toDateTimePicker";
            this.toDateTimePicker.Size = new System.Drawing.Size(152, 20);
            this.toDateTimePicker.TabIndex = 15;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(216, 119);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(10, 13);
            this.label1.TabIndex = 16;
            this.label1.Text = "-";
            // 
            // markInvoicesAsPrinted
            // 
            this.markInvoicesAsPrinted.AutoSize = true;
            this.markInvoicesAsPrinted.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.markInvoicesAsPrinted.Location = new System.Drawing.Point(352, 142);
            this.markInvoicesAsPrinted.Name = "markInvoicesAsPrinted";
            this.markInvoicesAsPrinted.Size = new System.Drawing.Size(240, 17);
            this.markInvoicesAsPrinted.TabIndex = 17;
            this.markInvoicesAsPrinted.Text = "Markera hämtade kundfakturor som utskrivna";
            this.markInvoicesAsPrinted.UseVisualStyleBackColor = true;
            // 
            // exportVendorinvoices
            // 
            this.exportVendorinvoices.Dock = System.Windows.Forms.DockStyle.Left;
            this.exportVendorinvoices.Location = new System.Drawing.Point(139, 0);
            this.exportVendorinvoices.Name = "exportVendorinvoices";
            this.exportVendorinvoices.Size = new System.Drawing.Size(163, 22);
            this.exportVendorinvoices.TabIndex = 18;
            this.exportVendorinvoices.Text = "Exportera leverantörsfakturor";
            this.exportVendorinvoices.UseVisualStyleBackColor = true;
            this.exportVendorinvoices.Visible = false;
            this.exportVendorinvoices.Click += new System.EventHandler(this.exportVendorinvoices_Click);
            // 
            // buttonPanel
            // 
            this.buttonPanel.Controls.Add(this.exportVendorinvoices);
            this.buttonPanel.Controls.Add(this.syncPaymentsButton);
            this.buttonPanel.Location = new System.Drawing.Point(413, 114);
            this.buttonPanel.Name = "buttonPanel";
            this.buttonPanel.Size = new System.Drawing.Size(306, 22);
            this.buttonPanel.TabIndex = 19;
            // 
            // vendorInvoiceCheckbox
            // 
            this.vendorInvoiceCheckbox.AutoSize = true;
            this.vendorInvoiceCheckbox.Location = new System.Drawing.Point(15, 142);
            this.vendorInvoiceCheckbox.Name = "vendorInvoiceCheckbox";
            this.vendorInvoiceCheckbox.Size = new System.Drawing.Size(118, 17);
            this.vendorInvoiceCheckbox.TabIndex = 20;
            this.vendorInvoiceCheckbox.Text = "Leverantörsfakturor";
            this.vendorInvoiceCheckbox.UseVisualStyleBackColor = true;
            // 
            // customerInvoiceCheckbox
            // 
            this.customerInvoiceCheckbox.AutoSize = true;
            this.customerInvoiceCheckbox.Location = new System.Drawing.Point(139, 142);
            this.customerInvoiceCheckbox.Name = "customerInvoiceCheckbox";
            this.customerInvoiceCheckbox.Size = new System.Drawing.Size(87, 17);
            this.customerInvoiceCheckbox.TabIndex = 21;
            this.customerInvoiceCheckbox.Text = "Kundfakturor";
            this.customerInvoiceCheckbox.UseVisualStyleBackColor = true;
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.WorkerReportsProgress = true;
            this.backgroundWorker1.WorkerSupportsCancellation = true;
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            // 
            // exportCancelBtn
            // 
            this.exportCancelBtn.Location = new System.Drawing.Point(877, 227);
            this.exportCancelBtn.Name = "exportCancelBtn";
            this.exportCancelBtn.Size = new System.Drawing.Size(75, 23);
            this.exportCancelBtn.TabIndex = 23;
            this.exportCancelBtn.Text = "Avbryt";
            this.exportCancelBtn.UseVisualStyleBackColor = true;
            this.exportCancelBtn.Click += new System.EventHandler(this.exportCancelBtn_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(12, 227);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(849, 23);
            this.progressBar1.TabIndex = 24;
            // 
            // progressLabel
            // 
            this.progressLabel.AutoSize = true;
            this.progressLabel.Location = new System.Drawing.Point(12, 211);
            this.progressLabel.Name = "progressLabel";
            this.progressLabel.Size = new System.Drawing.Size(89, 13);
            this.progressLabel.TabIndex = 25;
            this.progressLabel.Text = "Överföringsstatus";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(15, 42);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(537, 61);
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            // 
            // sendPaymentsCheckbox
            // 
            this.sendPaymentsCheckbox.AutoSize = true;
            this.sendPaymentsCheckbox.Location = new System.Drawing.Point(232, 142);
            this.sendPaymentsCheckbox.Name = "sendPaymentsCheckbox";
            this.sendPaymentsCheckbox.Size = new System.Drawing.Size(114, 17);
            this.sendPaymentsCheckbox.TabIndex = 26;
            this.sendPaymentsCheckbox.Text = "Skicka betalningar";
            this.sendPaymentsCheckbox.UseVisualStyleBackColor = true;
            // 
            // synkroniseraKontoplanToolStripMenuItem
            // 
            this.synkroniseraKontoplanToolStripMenuItem.Name = "synkroniseraKontoplanToolStripMenuItem";
            this.synkroniseraKontoplanToolStripMenuItem.Size = new System.Drawing.Size(209, 22);
            this.synkroniseraKontoplanToolStripMenuItem.Text = "Synkronisera kontoplan";
            this.synkroniseraKontoplanToolStripMenuItem.Click += new System.EventHandler(this.synkroniseraKontoplanToolStripMenuItem_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(964, 582);
            this.Controls.Add(this.sendPaymentsCheckbox);
            this.Controls.Add(this.progressLabel);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.exportCancelBtn);
            this.Controls.Add(this.customerInvoiceCheckbox);
            this.Controls.Add(this.vendorInvoiceCheckbox);
            this.Controls.Add(this.SyncButton);
            this.Controls.Add(this.buttonPanel);
            this.Controls.Add(this.markInvoicesAsPrinted);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.toDateTimePicker);
            this.Controls.Add(this.periodLabel);
            this.Controls.Add(this.fromDateTimePicker);
            this.Controls.Add(this.MessageGroupBox);
            this.Controls.Add(this.LoginGroupBox);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.MainMenu);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.MainMenu;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(980, 620);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(980, 620);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SelriVia™";
            this.MainMenu.ResumeLayout(false);
            this.MainMenu.PerformLayout();
            this.LoginGroupBox.ResumeLayout(false);
            this.LoginGroupBox.PerformLayout();
            this.MessageGroupBox.ResumeLayout(false);
            this.MessageGroupBox.PerformLayout();
            this.buttonPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion Windows Form Designer generated code
	}
}
