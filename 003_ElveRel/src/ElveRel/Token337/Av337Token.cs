/*
 * Routes device-list and certificate-list requests to one of two Av337TokenBase objects, one for
 * hardware tokens and one for file tokens, through a single shared instance. Both objects are
 * created by the private constructor when the singleton is built. Every public method just
 * forwards its slot number and strError to the matching object.
 */
using System.Collections.Generic;
using BridaVia;
using ElveRel.TokenCommon;

namespace ElveRel.Token337
{
    /// <summary>
    /// Єдина точка доступу до токенів Апікон-337: апаратних і файлових
    /// </summary>
    public sealed class Av337Token
    {
        private static Av337TokenBase cDeviceToken;
        private static Av337TokenBase cFileToken;

        Av337Token()
        {
            cDeviceToken = new Av337DeviceTokenCrypto();
            cFileToken = new Av337FileTokenCrypto();
        }

        /// <summary>
        /// The singleton is built by this nested class's static field initializer. The static
        /// fields above are assigned only in that constructor, so they stay null until Instance has
        /// been read.
        /// </summary>
        class GetInsatnce
        {
            internal static readonly Av337Token instance = new Av337Token();
        }

        public static Av337Token Instance { get { return GetInsatnce.instance; } }

        public List<DeviceInfo> GetDeviceTokenList(out string strError)
        {
            return cDeviceToken.GetDeviceList(out strError);
        }

        public List<DeviceInfo> GetFileTokenList(out string strError)
        {
            return cFileToken.GetDeviceList(out strError);
        }

        public List<Certificate> GetCertificateListFromDeviceToken(uint nSlotID, out string strError)
        {
            return cDeviceToken.GetCertificateList(nSlotID, out strError);
        }

        public List<Certificate> GetCertificateListFromFileToken(uint nSlotID, out string strError)
        {
            return cFileToken.GetCertificateList(nSlotID, out strError);
        }
    }
}
