using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using BridaVia;
using ElveRel;
using MileRo;
using MileRo.DataService;
using MileRo.Documents;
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
            public readonly RfsHost Host;
            private readonly string strDir = Path.Combine(Path.GetTempPath(), "rfs" + Guid.NewGuid().ToString("N"));

            public Server()
            {
                Directory.CreateDirectory(strDir);
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "rfs.xml"), Path.Combine(strDir, "rfs.xml"));
                TcpListener l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                int nPort = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
                Host = new RfsHost(nPort, Path.Combine(strDir, "rfs.xml"));
                Host.Start(Path.Combine(strDir, "keys"), Pin);
                MileRo.Properties.Settings.Default["RfsServerAddress"] = Host.Address;
                Support.PFXFolderPath = Path.Combine(strDir, "keys");
            }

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
            CDevice dev = CDevice.GetDevicesListPFX(out err).Single();
            List<Certificate> certs;
            Assert.Equal(0, CryptoServicePFX.GetCertificateList(dev, Pin, out certs, out err));
            Assert.True(CryptoServicePFX.Init(dev, certs[0], Pin, out err), err);
            return new LoginClient(null).LoginUser_1(dev.UsbSlot, dev.DeviceType, certs[0], dev.DeviceName, Pin, login, pwd, out msg);
        }

        private static List<KeyValuePair<string, short>> log = new List<KeyValuePair<string, short>>();

        private static int Protocol(int nProgress, string strMsg, short nColor)
        {
            log.Add(new KeyValuePair<string, short>(strMsg, nColor));
            return 0;
        }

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
                Assert.False(Session(new UpdateObjectsStruct { bIsClientUpdate = true }, out msg));
                Assert.NotEmpty(msg);

                Assert.False(Login("demo", "wrong", out msg));
                Assert.Equal("Невірний логін або пароль.", msg);

                Assert.True(Login("demo", "demo", out msg), msg);
                Assert.Equal("BR0001", CDataServiceLayer.Instance.BrokerID);
                Assert.Equal(1, CDataServiceLayer.Instance.ClientID);
                CDataServiceLayer.Instance.CloseChannel();
            }
        }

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
                DataRow doc = dsl.Data.tblDocuments.Rows.Add(-1, 77, 1, true, "15", rawDoc, true, "ARM-DEMO-01", rawSign, true, "ARM-DEMO-01", rawSign, DateTime.Now);
                DataRow req = dsl.Data.tblGuaranteeRequest.Rows.Add(-1, 1, "BR0001", "12345678", false, 1000m, "", DateTime.Today, false, "300001", "26002000000002", null, null);

                UpdateObjectsStruct objs = new UpdateObjectsStruct
                {
                    bIsDocsUpdate = true, bIsGuarantUpdate = true, bIsClientUpdate = true, bIsRfsAccsUpdate = true, bIsBanksUpdate = true,
                    bIsExtract = true, dtExtract = new DateTime(2026, 12, 1), dtExtractEnd = new DateTime(2026, 12, 2)
                };
                Assert.True(Session(objs, out msg), msg);
                Assert.Equal(6, log.Count(l => l.Value == 1));
                Assert.DoesNotContain(log, l => l.Value == -1);
                Assert.False(dsl.IsLoggedIn);

                Assert.Equal("12345678", CClientData.Edrpou);
                Assert.Equal("ТОВ \"Демо\"", CClientData.CllientName);
                Assert.Equal(2, dsl.Data.Tables["tblAcc"].Rows.Count);
                Assert.Equal(3, dsl.Data.Tables["tblBanks"].Rows.Count);
                DataTable ext = dsl.Data.Tables["tblExtracts"];
                Assert.Equal(16, ext.Columns.Count);
                Assert.Equal(new[] { 1, 2, 3 }, ext.Rows.Cast<DataRow>().Select(r => (int)r[5]).OrderBy(n => n));
                Assert.Equal("Оплата за товар", ext.Select("MovementID=3")[0][15]);

                Assert.True((int)doc["DocumentID"] > 0);
                Assert.Equal((int)DocumentState.DocStateReceived, doc["DocumentStateID"]);
                Assert.True((int)req["GuaranteeID"] > 0);
            }
        }

        [Fact]
        public void Session_ChangesCredentials_AndReportsTheServersRefusal()
        {
            using (new Server())
            {
                string msg;
                Assert.True(Login("demo", "demo", out msg), msg);
                UpdateObjectsStruct objs = new UpdateObjectsStruct { bIsAutChange = true, strNewLogin = "other", strNewPwd = "x" };
                Assert.False(Session(objs, out msg));
                Assert.Contains("вже використовується", msg);
                Assert.Contains(log, l => l.Value == -1 && l.Key.Contains("вже використовується"));

                Assert.True(Login("demo", "demo", out msg), msg);
                objs.strNewLogin = "demo2";
                objs.strNewPwd = "new";
                Assert.True(Session(objs, out msg), msg);
                Assert.False(Login("demo", "demo", out msg));
                Assert.True(Login("demo2", "new", out msg), msg);
                CDataServiceLayer.Instance.CloseChannel();
            }
        }
    }
}
