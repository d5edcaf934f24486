using System;
using System.IO;

namespace X509Client
{
    /// <summary>
    /// Демонстраційний режим входу: замість носіїв вікно входу показує демонстраційний сертифікат
    /// </summary>
    public static class CryptoService
    {
        public static bool bIsStub = false;

        /// <summary>
        /// Перший сертифікат (.cer, .crt) з каталогу ключів, або null
        /// </summary>
        public static BridaVia.Certificate GetDemoCert()
        {
            string strFolder = MileRo.Properties.Settings.Default.PFXFolderPath;
            if (String.IsNullOrEmpty(strFolder) || !Directory.Exists(strFolder)) return null;
            string[] files = Directory.GetFiles(strFolder, "*.c*");
            Array.Sort(files);
            foreach (string file in files)
            {
                string strExt = Path.GetExtension(file).ToLower();
                if (strExt == ".cer" || strExt == ".crt")
                    return new BridaVia.Certificate(file);
            }
            return null;
        }
    }
}
