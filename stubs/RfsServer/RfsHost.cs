// Stand-in for the bank's RFS server (the WCF service behind IRFSContracts.IRFSContract): a ServiceHost on
// NetTcpBinding(SecurityMode.None) at net.tcp://127.0.0.1:PORT/RFS over its own data (one DataSet XML), with its
// own DSTU key and certificate made at start; on first start it writes the demo user's key container and certificate.
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.ServiceModel;
using System.Threading;

using BridaVia.StandIn;
using IRFSContracts;

namespace RfsServer
{
    /// <summary>
    /// The server: its data, its certificate and the WCF host. Start, then Dispose to stop.
    /// </summary>
    public class RfsHost : IDisposable
    {
        /// <summary>Table definitions: name|column[:type][*],... (i int, d decimal, t DateTime, b bool, x byte[]; * primary key).</summary>
        private static readonly string[] Schema =
        {
            "tblUsers|UserID:i*,Login,Pwd,ArmID,ClientID:i",
            "tblClients|ClientID:i*,BrokerID,Edrpou,ClientName,IsMemberBank:b",
            "tblClientPersons|PersonID:i*,ClientID:i,PersonName,Post",
            "tblAccType|AccTypeID:i*,AccTypeName",
            "tblAcc|AccID:i*,ClientID:i,Account,Mfo,AccTypeID:i,Currency",
            "tblBanks|MFO*,BankName,ModifyDate:t",
            "tblSaldo|SaldoID:i*,Account,SaldoDate:t,SaldoIn:d,Debit:d,Credit:d,SaldoOut:d",
            "tblExtracts|ExtractID:i*,ExtractDate:t,Account,ReestrNum,DocNum,MovementID:i*,DocDate:t,Currency,Debit:d,Credit:d,CorrAccount,CorrMfo,CorrBank,CorrOkpo,CorrName,Purpose",
            "tblDocuments|DocumentID:i*,DocResponseID:i,ClientID:i,BrokerID,Edrpou,ClientDocID:i,DocumentStateID:i,DocumentNum,IsReceived:b,ReceiveMsg,RawData:x,SignArmID1,RawSign1:x,SignArmID2,RawSign2:x,ModifyDate:t",
            "tblGuaranteeRequest|GuaranteeID:i*,ClientID:i,BrokerID,Edrpou,IsBank:b,GuarantSum:d,GuarantSumLetter,DateTrade:t,IsSatisfy:b,MFOBlockAcc,BlockAcc,RejectCause,ModifyDate:t",
        };

        public readonly DataSet Data = new DataSet("RFS");
        public readonly string DataFile;
        public readonly string Address;
        /// <summary>The server's own certificate (DSTU 4145), made at start.</summary>
        public BridaVia.Certificate Certificate { get; private set; }
        private ServiceHost host;

        public RfsHost(int nPort, string strDataFile)
        {
            DataFile = strDataFile;
            Address = String.Format("net.tcp://127.0.0.1:{0}/RFS", nPort);
            foreach (string def in Schema)
            {
                string[] parts = def.Split('|');
                DataTable tbl = Data.Tables.Add(parts[0]);
                foreach (string col in parts[1].Split(','))
                {
                    string[] nt = col.TrimEnd('*').Split(':');
                    Type type = nt.Length == 1 ? typeof(string) : nt[1] == "i" ? typeof(int) : nt[1] == "d" ? typeof(decimal)
                              : nt[1] == "t" ? typeof(DateTime) : nt[1] == "b" ? typeof(bool) : typeof(byte[]);
                    tbl.Columns.Add(nt[0], type);
                }
                tbl.PrimaryKey = Array.ConvertAll(Array.FindAll(parts[1].Split(','), c => c.EndsWith("*")),
                                                  c => tbl.Columns[c.TrimEnd('*').Split(':')[0]]);
            }
            Data.ReadXml(DataFile, XmlReadMode.IgnoreSchema);
        }

        /// <summary>Makes the server key, writes the demo key on first start (when keyFolder is given) and opens the host.</summary>
        public void Start(string strKeyFolder, string strDemoPin)
        {
            KeyPair key = KeyMaker.NewKeyPair();
            byte[] rawCert = KeyMaker.NewCertificate(key, "RFS", "RFS server", DateTime.Now.Ticks, DateTime.Now.AddDays(-1),
                                                     DateTime.Now.AddYears(1), keyUsage: KeyMaker.KU_CA);
            Certificate = new BridaVia.Certificate(rawCert);
            if (!String.IsNullOrEmpty(strKeyFolder) && !File.Exists(Path.Combine(strKeyFolder, "demo.pfx")))
            {
                DataRow user = Data.Tables["tblUsers"].Select("Login='demo'")[0];
                Directory.CreateDirectory(strKeyFolder);
                KeyPair demo = KeyMaker.NewKeyPair();
                byte[] rawDemo = KeyMaker.NewCertificate(demo, user["ArmID"].ToString(), "Демо клієнт", DateTime.Now.Ticks + 1,
                                                         DateTime.Now.AddDays(-1), DateTime.Now.AddYears(2), key, rawCert);
                KeyMaker.WritePkcs12(Path.Combine(strKeyFolder, "demo.pfx"), strDemoPin, demo, rawDemo);
                File.WriteAllBytes(Path.Combine(strKeyFolder, "demo.cer"), rawDemo);
            }

            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            host = new ServiceHost(typeof(RfsService));
            host.Extensions.Add(new RfsHostExtension(this));
            host.AddServiceEndpoint(typeof(IRFSContract), binding, Address);
            host.Open();
        }

        /// <summary>Writes the data back to its file (called under lock(Data)).</summary>
        internal void Save()
        {
            Data.WriteXml(DataFile);
        }

        public void Dispose()
        {
            if (host == null) return;
            try { host.Close(); }
            catch { host.Abort(); }
            host = null;
        }

        public static void Main(string[] args)
        {
            // arguments: [port] [data file] [key folder]; the defaults come from the config
            string strBase = AppDomain.CurrentDomain.BaseDirectory;
            int nPort = Convert.ToInt32(args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["Port"]);
            string strData = Path.Combine(strBase, args.Length > 1 ? args[1] : ConfigurationManager.AppSettings["DataFile"]);
            string strKeys = Path.GetFullPath(args.Length > 2 ? args[2] : ConfigurationManager.AppSettings["KeyFolder"]);
            using (RfsHost server = new RfsHost(nPort, strData))
            {
                server.Start(strKeys, ConfigurationManager.AppSettings["DemoPin"]);
                Console.WriteLine("RFS server stand-in at {0}; data {1}; demo key in {2}", server.Address, strData, strKeys);
                Console.WriteLine("Ctrl+C to stop.");
                ManualResetEvent stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
        }
    }

    /// <summary>Hands the server to the service instances of its host.</summary>
    internal class RfsHostExtension : IExtension<ServiceHostBase>
    {
        public readonly RfsHost Server;
        public RfsHostExtension(RfsHost server) { Server = server; }
        public void Attach(ServiceHostBase owner) { }
        public void Detach(ServiceHostBase owner) { }
    }
}
