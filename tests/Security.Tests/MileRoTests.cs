using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using BridaVia;
using ElveRel;
using MileRo;
using MileRo.DataService;
using MileRo.Documents;
using MileRo.Guarantee;
using MileRo.Import;
using MileRo.Support;
using RFSSerializator;
using RfsServer;
using Xunit;

namespace Security.Tests
{
    /// <summary>MileRo's exchange with the RFS server stand-in, started in-process, through LoginClient and CDataServiceLayer.</summary>
    public class MileRoTests
    {
        private const string Pin = "12345678";

        /// <summary>The server stand-in on a free port over a copy of its data; its demo key in the key folder.</summary>
        private sealed class Server : IDisposable
        {
            /// <summary>
            /// Exposes Address, which is written into the client settings, and Dispose, which stops
            /// the server.
            /// </summary>
            public readonly RfsHost Host;
            /// <summary>
            /// A directory for each server instance, so changes the server makes to its data stay
            /// with this test.
            /// </summary>
            private readonly string strDir = Path.Combine(Path.GetTempPath(), "rfs" + Guid.NewGuid().ToString("N"));

            /// <summary>
            /// Order matters: the data copy must exist before the host reads it, and the key folder
            /// is made by Start before the carriers are pointed at it.
            /// </summary>
            public Server()
            {
                Directory.CreateDirectory(strDir);
                // The data is copied from the test output folder, so the original rfs.xml is never
                // changed by logins or sessions.
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "rfs.xml"), Path.Combine(strDir, "rfs.xml"));
                // Binding to port 0 lets the system pick a free port. The listener is stopped
                // right away, so the host can bind to that port number.
                TcpListener l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                int nPort = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
                Host = new RfsHost(nPort, Path.Combine(strDir, "rfs.xml"));
                // Start writes the demo key container into the keys folder under Pin.
                Host.Start(Path.Combine(strDir, "keys"), Pin);
                // The client reads the server address from its settings, so later LoginClient
                // calls reach this host.
                MileRo.Properties.Settings.Default["RfsServerAddress"] = Host.Address;
                Support.PFXFolderPath = Path.Combine(strDir, "keys");
            }

            /// <summary>
            /// Stops the host before deleting the directory it reads and writes.
            /// </summary>
            public void Dispose()
            {
                Host.Dispose();
                Directory.Delete(strDir, true);
            }
        }

        /// <summary>What FrmLogin does on OK for a key file: open the container, then call LoginClient.LoginUser_1.</summary>
        private static bool Login(string login, string pwd, out string msg)
        {
            string err;
            // Single throws unless the keys folder lists exactly one device, the demo key.
            CDevice dev = CDevice.GetDevicesListPFX(out err).Single();
            List<Certificate> certs;
            Assert.Equal(0, CryptoServicePFX.GetCertificateList(dev, Pin, out certs, out err));
            Assert.True(CryptoServicePFX.Init(dev, certs[0], Pin, out err), err);
            // LoginClient gets the same arguments that FrmLogin's handler receives; a failure's
            // text comes back in msg.
            return new LoginClient(null).LoginUser_1(dev.UsbSlot, dev.DeviceType, certs[0], dev.DeviceName, Pin, login, pwd, out msg);
        }

        /// <summary>
        /// Static and shared by all tests in the class; Session clears it at the start of each run.
        /// </summary>
        private static List<KeyValuePair<string, short>> log = new List<KeyValuePair<string, short>>();

        /// <summary>
        /// Progress callback: keeps each message with its colour code and always returns 0.
        /// </summary>
        private static int Protocol(int nProgress, string strMsg, short nColor)
        {
            log.Add(new KeyValuePair<string, short>(strMsg, nColor));
            return 0;
        }

        /// <summary>
        /// Session registers the callback only for the length of one call and removes it in
        /// finally, so a later run or a failure doesn't keep writing to this log.
        /// </summary>
        private static bool Session(UpdateObjectsStruct objs, out string strError)
        {
            log.Clear();
            CDataServiceLayer.Instance.SetUpdateProtocolDelegate(Protocol);
            try { return CDataServiceLayer.Instance.Session(objs, out strError); }
            finally { CDataServiceLayer.Instance.RemoveUpdateProtocolDelegate(Protocol); }
        }

        [Fact]
        public void Login_NeedsTheRightPassword_AndSessionNeedsLogin()
        {
            using (new Server())
            {
                string msg;
                // Before any login the session fails and reports a reason.
                Assert.False(Session(new UpdateObjectsStruct { bIsClientUpdate = true }, out msg));
                Assert.NotEmpty(msg);

                Assert.False(Login("demo", "wrong", out msg));
                Assert.Equal("Невірний логін або пароль.", msg);

                // A successful login fills in the broker and client IDs from the server's data.
                Assert.True(Login("demo", "demo", out msg), msg);
                Assert.Equal("BR0001", CDataServiceLayer.Instance.BrokerID);
                Assert.Equal(1, CDataServiceLayer.Instance.ClientID);
                // Closes the channel left open by the login, since no session follows here.
                CDataServiceLayer.Instance.CloseChannel();
            }
        }

        /// <summary>
        /// After Save, the in-memory settings keep the PIN, but a freshly built Settings object
        /// reads back an empty PIN from the user's file.
        /// </summary>
        [Fact]
        public void CardPin_IsKeptForTheRun_NotInTheUserSettingsFile()
        {
            // what FrmRfsSession does after a login: keep the PIN, save the settings; a new start reads the file
            MileRo.Properties.Settings.Default.CardPIN = "87651234";
            MileRo.Properties.Settings.Default.Save();
            Assert.Equal("87651234", MileRo.Properties.Settings.Default.CardPIN);
            Assert.Equal("", new MileRo.Properties.Settings().CardPIN);
        }

        /// <summary>
        /// A session with every group switched on must send the new document and guarantee request,
        /// and must fill in client data, accounts, banks and the extract rows.
        /// </summary>
        [Fact]
        public void Session_ExchangesEveryGroup()
        {
            using (new Server())
            {
                string msg;
                CDataServiceLayer dsl = CDataServiceLayer.Instance;
                Assert.True(Login("demo", "demo", out msg), msg);

                // a signed document made ready to send and a new guarantee request
                byte[] rawDoc = { 1, 2, 3 };
                byte[] rawSign = CryptoServicePFX.SignData(rawDoc, out msg);
                // The new rows start with ID -1; after the session the test expects positive IDs
                // assigned from the server's reply.
                DataRow doc = dsl.Data.tblDocuments.Rows.Add(-1, 77, 1, true, "15", rawDoc, true, "ARM-DEMO-01", rawSign, true, "ARM-DEMO-01", rawSign, DateTime.Now);
                // The guarantee request also starts at -1, and GuaranteeID must become positive
                // after the exchange.
                DataRow req = dsl.Data.tblGuaranteeRequest.Rows.Add(-1, 1, "BR0001", "12345678", false, 1000m, "", DateTime.Today, false, "300001", "26002000000002", null, null);

                // Every update flag is set, with a one-day extract period.
                UpdateObjectsStruct objs = new UpdateObjectsStruct
                {
                    bIsDocsUpdate = true, bIsGuarantUpdate = true, bIsClientUpdate = true, bIsRfsAccsUpdate = true, bIsBanksUpdate = true,
                    bIsExtract = true, dtExtract = new DateTime(2026, 12, 1), dtExtractEnd = new DateTime(2026, 12, 2)
                };
                Assert.True(Session(objs, out msg), msg);
                // Six progress messages have colour 1 and none has -1, the colour the
                // refused-change test below sees next to the server's refusal.
                Assert.Equal(6, log.Count(l => l.Value == 1));
                Assert.DoesNotContain(log, l => l.Value == -1);
                // The session ends logged out, so the next session needs a new Login.
                Assert.False(dsl.IsLoggedIn);

                Assert.Equal("12345678", CClientData.Edrpou);
                Assert.Equal("ТОВ \"Демо\"", CClientData.ClientName);
                Assert.Equal(2, dsl.Data.Tables["tblAcc"].Rows.Count);
                Assert.Equal(3, dsl.Data.Tables["tblBanks"].Rows.Count);
                DataTable ext = dsl.Data.Tables["tblExtracts"];
                Assert.Equal(16, ext.Columns.Count);
                Assert.Equal(new[] { 1, 2, 3 }, ext.Rows.Cast<DataRow>().Select(r => (int)r[5]).OrderBy(n => n));
                Assert.Equal("Оплата за товар", ext.Select("MovementID=3")[0][15]);

                // The server's reply is written back into the same row objects the test added.
                Assert.True((int)doc["DocumentID"] > 0);
                Assert.Equal((int)DocumentState.DocStateReceived, doc["DocumentStateID"]);
                Assert.True((int)req["GuaranteeID"] > 0);
            }
        }

        /// <summary>
        /// A change to a login that is already taken is refused, and the message appears in both
        /// the result and the log. A change to a free login replaces the old credentials.
        /// </summary>
        [Fact]
        public void Session_ChangesCredentials_AndReportsTheServersRefusal()
        {
            using (new Server())
            {
                string msg;
                Assert.True(Login("demo", "demo", out msg), msg);
                UpdateObjectsStruct objs = new UpdateObjectsStruct { bIsAutChange = true, strNewLogin = "other", strNewPwd = "x" };
                // The refusal fails the whole session; msg carries the server's text.
                Assert.False(Session(objs, out msg));
                Assert.Contains("вже використовується", msg);
                Assert.Contains(log, l => l.Value == -1 && l.Key.Contains("вже використовується"));

                // A new login is needed after the failed session before the next attempt.
                Assert.True(Login("demo", "demo", out msg), msg);
                objs.strNewLogin = "demo2";
                objs.strNewPwd = "new";
                Assert.True(Session(objs, out msg), msg);
                // After the change the old credentials fail and the new ones work; the state lasts
                // until this Server is disposed.
                Assert.False(Login("demo", "demo", out msg));
                Assert.True(Login("demo2", "new", out msg), msg);
                CDataServiceLayer.Instance.CloseChannel();
            }
        }
        /// <summary>
        /// Collapses runs of whitespace to one space and trims the ends, so the spacing inside the
        /// words doesn't matter.
        /// </summary>
        private static string Words(string s)
        {
            return Regex.Replace(s, @"\s+", " ").Trim();
        }

        /// <summary>
        /// Singular, few and many forms of the currency and of thousands and millions; a minus sign
        /// becomes a word. Month numbers give genitive names.
        /// </summary>
        [Fact]
        public void SumsInWords_AndMonthNames()
        {
            using (FrmGuarantRequest frm = new FrmGuarantRequest(null))
            {
                Assert.Equal("одна гривня 00 копiйок", Words(frm.CurrencyToStr(1)));
                Assert.Equal("двi гривнi 00 копiйок", Words(frm.CurrencyToStr(2)));
                Assert.Equal("п'ять гривень 00 копiйок", Words(frm.CurrencyToStr(5)));
                Assert.Equal("двадцять одна гривня 00 копiйок", Words(frm.CurrencyToStr(21)));
                Assert.Equal("одна тисяча двiстi п'ятдесят гривень 07 копiйок", Words(frm.CurrencyToStr(1250.07)));
                Assert.Equal("один мiльйон гривень 00 копiйок", Words(frm.CurrencyToStr(1000000)));
                Assert.Equal("двадцять одна", Words(frm.NumberToStr(21)));
                Assert.Equal("одна тисяча двiстi п'ятдесят", Words(frm.NumberToStr(1250)));
                Assert.Equal("мiнус п'ять", Words(frm.NumberToStr(-5)));
                Assert.Equal("один мiльйон", Words(frm.NumberToStr(1000000)));
                Assert.Equal("січня", frm.getMonthName(1));
                Assert.Equal("грудня", frm.getMonthName(12));
                // A month outside 1 to 12 gives the text "Error", not an exception.
                Assert.Equal("Error", frm.getMonthName(13));
            }
        }

        /// <summary>
        /// Invokes a private instance event handler by name with a null sender and empty arguments,
        /// as a click would.
        /// </summary>
        private static void Call(Form frm, string strHandler)
        {
            // Missing handler names make GetMethod return null, and the call then throws.
            frm.GetType().GetMethod(strHandler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(frm, new object[] { null, EventArgs.Empty });
        }

        /// <summary>
        /// Reads a private instance field of the form, such as a control or a binding created by
        /// its designer code.
        /// </summary>
        private static T Field<T>(Form frm, string strName)
        {
            return (T)frm.GetType().GetField(strName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(frm);
        }

        /// <summary>
        /// Calls a handler and collects the texts of the message boxes it shows, closing each one.
        /// </summary>
        private static List<string> CallClosingMessageBox(Form frm, string strHandler)
        {
            return ClosingMessageBoxes(frm, () => Call(frm, strHandler));
        }

        /// <summary>Runs the action while a timer closes the message boxes it shows over the form; returns their texts (Mono's message box keeps its text in msgbox_text).</summary>
        internal static List<string> ClosingMessageBoxes(Form frm, Action act)
        {
            // The texts are collected in the order the boxes are closed.
            List<string> texts = new List<string>();
            // A Windows Forms timer ticks on the UI thread; it still fires while the message box's
            // modal loop runs, which is how the boxes get closed.
            using (Timer timer = new Timer { Interval = 300 })
            {
                timer.Tick += delegate
                {
                    // Forms are copied to a list first because closing one changes
                    // Application.OpenForms during the loop.
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                        if (f.Owner == frm)
                        {
                            FieldInfo fi = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                            // Where the field is missing the box is still closed, but no text is
                            // recorded.
                            if (fi != null) texts.Add((string)fi.GetValue(f));
                            f.Close();
                        }
                };
                timer.Start();
                // Runs synchronously; it returns only after every box it opened has been closed by
                // the timer.
                act();
            }
            return texts;
        }

        /// <summary>Runs the main window's handler while a timer works in the dialog that it opens; what the dialog throws is kept, as the program's start logs it.</summary>
        private static List<Exception> CallWithDialog(Form frmMain, string strHandler, Action<FrmGuarantRequest> work)
        {
            // Exceptions raised in the dialog's event handlers reach Application.ThreadException
            // instead of the test, so they are gathered here.
            List<Exception> errors = new List<Exception>();
            // Kept in a local variable so the same delegate can be removed in finally.
            System.Threading.ThreadExceptionEventHandler onError = (s, e) => errors.Add(e.Exception);
            Application.ThreadException += onError;
            using (Timer timer = new Timer { Interval = 300 })
            {
                timer.Tick += delegate
                {
                    // Waits until the guarantee request dialog opened by the handler is showing.
                    FrmGuarantRequest frm = Application.OpenForms.OfType<FrmGuarantRequest>().FirstOrDefault();
                    if (frm == null) return;
                    // Stopped before work runs, so the work is done once and isn't re-entered
                    // while it waits on the dialog.
                    timer.Stop();
                    work(frm);
                };
                timer.Start();
                // The handler shows the dialog modally and returns only after work closes it.
                try { Call(frmMain, strHandler); }
                finally { Application.ThreadException -= onError; }
            }
            return errors;
        }

        /// <summary>
        /// Opening the request from FrmMain fills it from CClientData. Cancel adds no row; OK adds
        /// one with the entered values and the sum in words.
        /// </summary>
        [Fact]
        public void GuaranteeRequest_FromTheMainWindow_IsPrefilled_KeptByOk_AndCancelLeavesNoRow()
        {
            // The dialog prefills the request from these static client values.
            CClientData.ClientID = 7;
            CClientData.BrokerID = "BR7";
            CClientData.Edrpou = "77777777";
            CClientData.IsMemberBank = true;
            DataTable tbl = CDataServiceLayer.Instance.Data.tblGuaranteeRequest;
            // Cleared first so the single-row check below can't count rows left by other tests.
            tbl.Clear();
            using (FrmMain main = new FrmMain())
            {
                main.Show();
                // An empty list means the dialog raised no unhandled exception.
                Assert.Empty(CallWithDialog(main, "btnGuarantRequest_Click", frm =>
                {
                    Field<TextBox>(frm, "txtGuarantSum").Text = "5";
                    Field<Button>(frm, "btnCancel").PerformClick();
                }));
                // Cancel leaves the table empty, even after a sum was typed.
                Assert.Equal(0, tbl.Rows.Count);

                Assert.Empty(CallWithDialog(main, "btnGuarantRequest_Click", frm =>
                {
                    // the bank picker's MFO, a blocked account, a sum: its words are written when the sum box is left
                    Field<DataRowView>(frm, "drvRequest")["MFOBlockAcc"] = "300002";
                    // ReadValue copies the MFO set in the row view into its bound control, as
                    // choosing a bank would.
                    Field<Binding>(frm, "bindMFOBlockAcc").ReadValue();
                    Field<TextBox>(frm, "txtBlockAcc").Text = "26002000000002";
                    Field<TextBox>(frm, "txtGuarantSum").Text = (1250.07).ToString();
                    // The sum in words is written by the Leave handler, so it is called directly
                    // because focus never moves here.
                    Call(frm, "txtGuarantSum_Leave");
                    // Validation commits the text boxes' values to the bound row before OK reads
                    // them.
                    frm.ValidateChildren();
                    Field<Button>(frm, "btnOk").PerformClick();
                }));
            }
            // Single also shows that OK added exactly one row.
            DataRow row = tbl.Rows.Cast<DataRow>().Single();
            Assert.Equal(-1, row["GuaranteeID"]);
            Assert.Equal(7, row["ClientID"]);
            Assert.Equal("77777777", row["Edrpou"]);
            Assert.Equal(true, row["IsBank"]);
            Assert.Equal(DateTime.Today, row["DateTrade"]);
            Assert.Equal("26002000000002", row["BlockAcc"]);
            Assert.Equal(1250.07m, row["GuarantSum"]);
            // The stored words equal those the dialog produces for the same sum.
            Assert.Equal(new FrmGuarantRequest(null).CurrencyToStr(1250.07), row["GuarantSumLetter"]);
            tbl.Clear();
        }

        /// <summary>
        /// OK with nothing entered, then with only the bank, then with bank and account but no sum,
        /// always shows a message and leaves DialogResult at None.
        /// </summary>
        [Fact]
        public void GuaranteeRequest_OkRefusesMissingBankAccountOrSum()
        {
            // A fresh row view from a new data set keeps the shared service layer data untouched.
            DataRowView drv = new DataView(new DataSetRFS().tblGuaranteeRequest).AddNew();
            using (FrmGuarantRequest frm = new FrmGuarantRequest(drv))
            {
                frm.Show();
                // Each refusal shows a message box, which the helper closes so the handler can
                // return.
                CallClosingMessageBox(frm, "btnOk_Click");
                Assert.Equal(DialogResult.None, frm.DialogResult);

                // The bank is set in the row and pushed into the form, as in the main-window test.
                drv["MFOBlockAcc"] = "300002";
                Field<Binding>(frm, "bindMFOBlockAcc").ReadValue();
                CallClosingMessageBox(frm, "btnOk_Click");
                Assert.Equal(DialogResult.None, frm.DialogResult);

                // The account is now filled, but the sum is still missing.
                Field<TextBox>(frm, "txtBlockAcc").Text = "26002000000002";
                CallClosingMessageBox(frm, "btnOk_Click");
                Assert.Equal(DialogResult.None, frm.DialogResult);
            }
        }

        /// <summary>
        /// Without the client's code the export shows only a message; with it, the export writes a
        /// DBF and shows its path. When the target folder can't be made, CreateDbf returns text
        /// that begins with the path it tried.
        /// </summary>
        [Fact]
        public void ExportTo1C_FromTheMainWindow_WritesTheExtractRows_OrSaysWhatIsMissing()
        {
            string strDir = Path.Combine(Path.GetTempPath(), "dbf" + Guid.NewGuid().ToString("N"));
            // A folder that doesn't exist yet; the export makes it.
            MileRo.Properties.Settings.Default["DbfPath"] = strDir;
            CClientData.ClientName = "Платіжна організація";
            CClientData.Edrpou = "";
            DataTable tbl = new DataTable("tblExtracts");
            // 16 columns, like the session's extract table. Column 6 is the date, columns 8 and 9
            // are amounts, and all the rest are text.
            for (int i = 0; i < 16; i++) tbl.Columns.Add("c" + i, i == 6 ? typeof(DateTime) : i == 8 || i == 9 ? typeof(decimal) : typeof(string));
            tbl.Rows.Add("1", null, "26001000000001", "R-1", "101", "1", new DateTime(2026, 12, 1), "UAH", 1250.07m, 0m, "26009000000009", "300003", "Bank", "11111111", "Seller", "Payment for services");
            tbl.Rows.Add("1", null, "26001000000001", "R-1", "7", "2", new DateTime(2026, 12, 1), "UAH", 0m, 5000m, "26003000000003", "300002", "Bank", "87654321", "Buyer", "Refund");
            DataSet data = CDataServiceLayer.Instance.Data;
            // The service layer's extract table is replaced by this one and removed again in
            // finally.
            if (data.Tables.Contains("tblExtracts")) data.Tables.Remove("tblExtracts");
            data.Tables.Add(tbl);
            // The file name is the client's code plus today's date as yyyyMMdd.
            string strResult = Path.Combine(strDir, String.Format("12345678_{0:yyyyMMdd}.dbf", DateTime.Today));
            try
            {
                using (FrmMain main = new FrmMain())
                {
                    main.Show();
                    // the client's ЄДРПОУ comes with the own-data group only
                    Assert.Equal(new[] { "Власні дані не отримано." }, CallClosingMessageBox(main, "btnExportTo1C_Click"));
                    // With the code set, the only message is the path of the file written.
                    CClientData.Edrpou = "12345678";
                    Assert.Equal(new[] { strResult }, CallClosingMessageBox(main, "btnExportTo1C_Click"));
                }
            }
            finally
            {
                // Removed so later tests don't see these rows in the shared data set.
                data.Tables.Remove(tbl);
            }
            // Read from disk to check the DBF header and records.
            byte[] dbf = File.ReadAllBytes(strResult);
            // In the DBF header, bytes 4 to 7 hold the record count and bytes 8 and 9 the header
            // length where the records begin.
            Assert.Equal(2, BitConverter.ToInt32(dbf, 4));
            // The records are decoded with code page 866 so that the Cyrillic client name can be
            // matched.
            string strRecords = Encoding.GetEncoding(866).GetString(dbf, BitConverter.ToInt16(dbf, 8), dbf.Length - BitConverter.ToInt16(dbf, 8));
            Assert.Matches("Платiжна органiзацiя.*26001000000001.*Payment for services.*26001000000001.*Refund", strRecords);

            // A plain file put where the export folder should be stops the folder from being
            // created.
            Directory.Delete(strDir, true);
            File.WriteAllText(strDir, "");
            // Called directly with the table, the client code and "extract". Its result begins
            // with the path it tried, followed by a line break.
            strResult = cImportAllTo1C.CreateDbf(tbl, CClientData.Edrpou, "extract");
            Assert.StartsWith(Path.Combine(strDir, "12345678.dbf") + Environment.NewLine, strResult);
            File.Delete(strDir);
        }

        /// <summary>
        /// The config section handler adds each currency element it reads to the static currency
        /// table and returns null.
        /// </summary>
        [Fact]
        public void CurrencySection_RegistersEachCurrency()
        {
            XmlDocument doc = new XmlDocument();
            // One currency with male set to 1 and its senior and junior name forms; the other
            // child element doesn't stop the parsing.
            doc.LoadXml("<currency><currency code='XYZ' male='1'><senior one='a' two='b' five='c' /><junior one='d' two='e' five='f' /></currency><other /></currency>");
            // The handler's return value is null; its effect is the change to
            // RusCurrency.Currencies.
            Assert.Null(new RusCurrencySectionHandler().Create(null, null, doc.DocumentElement));
            Assert.True(RusCurrency.Currencies["XYZ"].male);
            Assert.Equal("c", RusCurrency.Currencies["XYZ"].seniorFive);
            Assert.Equal("e", RusCurrency.Currencies["XYZ"].juniorTwo);
        }
    }
}
