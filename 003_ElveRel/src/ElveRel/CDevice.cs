/*
 * Collects the signing media the program can use into one list of CDevice records. Each record
 * holds a slot number, a TokenMediaType and a display name, and key files also carry a file path.
 * GetDevicesList calls five scanners in turn: 337 chip tokens, 337 file tokens, 318 cards, the
 * current user's personal certificate store and key files in Support.PFXFolderPath. From each
 * scanner it keeps only entries of the type that scanner is meant to yield. Every scanner builds a
 * fresh list, and GetDeviceBySlotID and GetDeviceByDevType pick entries out of such a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ElveRel.TokenCommon;
using ElveRel.Token337;

namespace ElveRel
{
    public class CDevice
    {
        /// <summary>
        /// Stays -1 until a constructor or the UsbSlot setter gives a slot; the store scanner uses
        /// 777 and PFX entries use the key file's slot index.
        /// </summary>
        private int nUsbSlot = -1;
        private TokenMediaType nDeviceType = TokenMediaType.TokenUnknown;
        private string strDeviceName = string.Empty;

        /// <summary>
        /// Get slot number
        /// </summary>
        public int UsbSlot
        {
            get
            {
                return nUsbSlot;
            }
            set
            {
                nUsbSlot = value;
            }
        }
        /// <summary>
        /// Get digital media type
        /// </summary>
        public TokenMediaType DeviceType
        {
            get
            {
                return nDeviceType;
            }
            set
            {
                nDeviceType = value;
            }
        }
        /// <summary>
        /// Get device name
        /// </summary>
        public string DeviceName
        {
            get
            {
                return strDeviceName;
            }
            set
            {
                strDeviceName = value;
            }
        }

        /// <summary>
        /// Only the PFX scanner fills this, and the other scanners leave it null; CryptoServicePFX
        /// opens the key file from this path.
        /// </summary>
        public string DevicePath { get; set; }

        public CDevice() { }

        /// <summary>
        /// Used by the token and store scanners; DevicePath is left null.
        /// </summary>
        public CDevice(int nSlot, TokenMediaType nType, string strName)
        {
            nUsbSlot = nSlot;
            nDeviceType = nType;
            strDeviceName = strName;
        }

        /// <summary>
        /// Each scanner writes strError, so afterwards it holds only what GetDevicesListPFX set:
        /// empty, unless a key folder is configured but missing. The result keeps the order chip,
        /// file token, 318, store, PFX, and entries typed TokenUnknown are dropped by the type
        /// filters.
        /// </summary>
        public static List<CDevice> GetDevicesList(out string strError)
        {
            List<CDevice> deviceList = new List<CDevice>();

            List<CDevice> list337chip = GetDevicesList_337(out strError);
            List<CDevice> list337file = GetDevicesList_337File(out strError);
            List<CDevice> list318 =     GetDevicesList_318(out strError);
            List<CDevice> listX509 = GetDevicesList_X509(out strError);
            List<CDevice> listPFX = GetDevicesListPFX(out strError);

            if (list337chip != null && list337chip.Count > 0)
            {
                // GetDevicesList_337 can also report Avtor318 entries; filtering here for
                // Avtor337chip drops them, so 318 cards come only from GetDevicesList_318.
                deviceList.AddRange(GetDeviceByDevType(list337chip, TokenMediaType.Avtor337chip));
            }
            if (list337file != null && list337file.Count > 0)
            {
                deviceList.AddRange(GetDeviceByDevType(list337file, TokenMediaType.Avtor337prog));
            }
            if (list318 != null && list318.Count > 0)
            {
                deviceList.AddRange(GetDeviceByDevType(list318, TokenMediaType.Avtor318));
            }
            if (listX509 != null && listX509.Count > 0)
            {
                deviceList.AddRange(GetDeviceByDevType(listX509, TokenMediaType.Windows_X509_Store));
            }
            if (listPFX != null && listPFX.Count > 0)
            {
                deviceList.AddRange(GetDeviceByDevType(listPFX, TokenMediaType.PFXprog));
            }

            return deviceList;
        }

        /// <summary>
        /// Numbers cards from 1 in enumeration order, so the slot is a position in this list, e.g.
        /// the third card gets slot 3. A card failing CheckDeviceType is still listed as
        /// TokenUnknown, which GetDevicesList then drops; strError ends with whatever the last
        /// CheckDeviceType call set.
        /// </summary>
        public static List<CDevice> GetDevicesList_318(out string strError)
        {
            List<CDevice> deviceList = new List<CDevice>();
            strError = string.Empty;
            List<StringBuilder> _318tokens = Token318.NKICard.Instance.EnumCards(out strError);
            int j = 1;
            foreach (StringBuilder _318Token in _318tokens)
            {
                bool bIsType = Token318.NKICard.Instance.CheckDeviceType(_318Token.ToString(), out strError);
                if (bIsType)
                    deviceList.Add(new CDevice(j, TokenMediaType.Avtor318, _318Token.ToString()));
                else
                    deviceList.Add(new CDevice(j, TokenMediaType.TokenUnknown, _318Token.ToString()));
                j++;
            }
            return deviceList;
        }

        /// <summary>
        /// Adds at most one entry, a fixed "Windows X509 Store" device with slot 777. It does so
        /// once the personal store holds a certificate that has a private key, the signature
        /// algorithm OID tested below and a key usage extension with DigitalSignature set.
        /// Otherwise the list is empty, and strError stays empty either way.
        /// </summary>
        public static List<CDevice> GetDevicesList_X509(out string strError)
        {
            List<CDevice> deviceList = new List<CDevice>();
            strError = string.Empty;

            System.Security.Cryptography.X509Certificates.X509Store store = new System.Security.Cryptography.X509Certificates.X509Store(System.Security.Cryptography.X509Certificates.StoreName.My);
            // OpenExistingOnly makes Open fail instead of creating the store when it does not
            // exist.
            store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.OpenExistingOnly);

            var enCert = store.Certificates.GetEnumerator();
            while (enCert.MoveNext())
            {
                var cert = enCert.Current;
                if (cert.HasPrivateKey 
                    && cert.SignatureAlgorithm.Value.Equals("1.2.804.2.1.1.1.1.3.1.1") // ДСТУ 4145-2002
                    )
                {
                    bool isDigitalSignature = false;
                    var enEx = cert.Extensions.GetEnumerator();
                    while (enEx.MoveNext())
                    {
                        var ext = enEx.Current;
                        if (ext is System.Security.Cryptography.X509Certificates.X509KeyUsageExtension 
                            && (ext as System.Security.Cryptography.X509Certificates.X509KeyUsageExtension).KeyUsages.HasFlag(System.Security.Cryptography.X509Certificates.X509KeyUsageFlags.DigitalSignature))
                        {
                            CDevice device = new CDevice(777, TokenMediaType.Windows_X509_Store, "Windows X509 Store");
                            deviceList.Add(device);
                            isDigitalSignature = true;
                            break;
                        }
                    }

                    // Ends the outer scan too: one matching certificate is enough, since the entry
                    // carries no certificate details.
                    if (isDigitalSignature)
                    {
                        break;
                    }

                }
            }

            store.Close();

            return deviceList;
        }

        /// <summary>
        /// Lists every slot of every key file in the folder that the key library can open. With no
        /// folder configured it returns an empty list and no error; a configured path that does not
        /// exist gives an empty list and an error text. Files that fail to open and slots that fail
        /// getSlotInfo are skipped silently.
        /// </summary>
        public static List<CDevice> GetDevicesListPFX(out string strError)
        {
            strError = string.Empty;
            List<CDevice> list = new List<CDevice>();

            if (!string.IsNullOrEmpty(Support.PFXFolderPath))
            {
                if (!System.IO.Directory.Exists(Support.PFXFolderPath.Trim()))
                {
                    strError = "Каталог ключів та сертифікатів - відсутній";
                    return list;
                }
                //Get file info and sort files
                string[] files = System.IO.Directory.GetFiles(Support.PFXFolderPath, "*.*", System.IO.SearchOption.TopDirectoryOnly);
                // Sorting by path keeps the order of listed files stable between scans.
                Array.Sort(files);

                if (files != null && files.Length > 0)
                {
                    // One algorithm factory is shared by the KeyStoreFactory built for each file.
                    BridaVia.Algorithms.InternationalAlgFactory alg = new BridaVia.Algorithms.InternationalAlgFactory();

                    // for all files
                    foreach (var file in files)
                    {
                        try
                        {
                            System.IO.FileInfo fInfo = new System.IO.FileInfo(file); // Info of every file from directory
                            // The extension test is a substring search in the comma list,
                            // case-folded: "KEY.P12" gives ".p12", which is found, while ".txt" is
                            // not. Files over 1048576 bytes (1 MiB) are skipped before any
                            // opening.
                            if (string.IsNullOrEmpty(fInfo.Extension) || !(".pfx,.p12,.dat,.zs2,.jks".ToLower().Contains(fInfo.Extension.ToLower().Trim())) || fInfo.Length > 1048576) // current file extension not in list - continue
                                continue;

                            BridaVia.KeyStores.KeyStoreFactory f = new BridaVia.KeyStores.KeyStoreFactory(alg);
                            BridaVia.KeyStores.KeyStore keyFile = f.openKeyFile(file);
                            int[] slots = keyFile.enumSlots(true);

                            foreach (var nSlot in slots)
                            {
                                try
                                {
                                    // Serves only as a probe: if the slot cannot be read it throws
                                    // and the slot is not listed. Slot 0 is named by the file name
                                    // alone, e.g. "key.pfx", and slot 2 as "2: key.pfx"; UsbSlot
                                    // keeps the index for later login.
                                    keyFile.getSlotInfo(nSlot);
                                    // add file to list
                                    list.Add(new CDevice()
                                    {
                                        DevicePath = file,
                                        DeviceName = (nSlot > 0 ? nSlot.ToString() + ": " : "") + System.IO.Path.GetFileName(file),
                                        DeviceType = TokenMediaType.PFXprog,
                                        UsbSlot = nSlot
                                    });
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Passes each 337 device through, keeping the Avtor337chip and Avtor318 types and mapping
        /// any other type to TokenUnknown; SlotID is cast to int. A null or empty list from the
        /// token library gives an empty list, with strError as the library set it.
        /// </summary>
        public static List<CDevice> GetDevicesList_337(out string strError)
        {
            List<CDevice> deviceList = new List<CDevice>();
            List<DeviceInfo> device337List = Av337Token.Instance.GetDeviceTokenList(out strError);
            if (device337List == null || device337List.Count <= 0)
                return deviceList;

            foreach (DeviceInfo device in device337List)
            {
                switch (device.DeviceType)
                {
                    case TokenMediaType.Avtor337chip:
                        deviceList.Add(new CDevice((int)device.SlotID, TokenMediaType.Avtor337chip, device.DeviceName));
                        break;
                    case TokenMediaType.Avtor318:
                        deviceList.Add(new CDevice((int)device.SlotID, TokenMediaType.Avtor318, device.DeviceName));
                        break;
                    default:
                        deviceList.Add(new CDevice((int)device.SlotID, TokenMediaType.TokenUnknown, device.DeviceName));
                        break;
                }
            }
            return deviceList;
        }

        /// <summary>
        /// Returns the first device whose UsbSlot equals nSlotID, or null when none does. Slots can
        /// repeat across media, e.g. a 318 card and a PFX file can both have slot 1, so the list
        /// passed in decides which entry is found.
        /// </summary>
        public static CDevice GetDeviceBySlotID(List<CDevice> lstDevices, int nSlotID)
        {
            return lstDevices.Find(cDev => cDev.UsbSlot == nSlotID);
        }

        /// <summary>
        /// Keeps the input order; an empty input yields an empty list, while a null input throws.
        /// </summary>
        public static List<CDevice> GetDeviceByDevType(List<CDevice> lstDevices, TokenMediaType nType)
        {
            List<CDevice> result = new List<CDevice>();
            foreach (CDevice cDev in lstDevices)
            {
                if(cDev.DeviceType == nType)
                    result.Add(cDev);
            }
            return result;
        }

        /// <summary>
        /// Works like GetDevicesList_337 but for file-based 337 tokens: only Avtor337prog keeps its
        /// type, and every other type becomes TokenUnknown.
        /// </summary>
        public static List<CDevice> GetDevicesList_337File(out string strError)
        {
            List<CDevice> deviceList = new List<CDevice>();

            List<DeviceInfo> device337List = Av337Token.Instance.GetFileTokenList(out strError);
            if (device337List == null || device337List.Count <= 0)
                return deviceList;

            foreach (DeviceInfo device in device337List)
            {
                switch (device.DeviceType)
                {
                    case TokenMediaType.Avtor337prog:
                        deviceList.Add(new CDevice((int)device.SlotID, TokenMediaType.Avtor337prog, device.DeviceName));
                        break;
                    default:
                        deviceList.Add(new CDevice((int)device.SlotID, TokenMediaType.TokenUnknown, device.DeviceName));
                        break;
                }
            }
            return deviceList;
        }
    }
}
