/*
 * Lists hardware-token slots and the certificates stored on them through the PKCS#11 module held
 * statically by AvDeviceToken337. GetDeviceList asks GetSlots for slots that hold a token, names
 * each one through AvDeviceToken337.GetSlotName and tags it as an Avtor337chip device. A SlotID
 * from that list can then be passed to GetCertificateList. Errors are not thrown: they go into the
 * strError out parameter, and each method returns whatever it managed to collect.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BridaVia;
using BridaVia.PrivateKeys;
using System.Security.Cryptography;
using BridaVia.Pkcs11.Wrapper;
using ElveRel.TokenCommon;

namespace ElveRel.Token337
{
    /// <summary>
    /// Аппаратный токен
    /// Класс осуществляет все операции с токеном через библиотеку Cl3ClientLib
    /// </summary>
    public class Av337DeviceTokenCrypto : Av337TokenBase
    {
        public Av337DeviceTokenCrypto()
        {
        }

        public Av337DeviceTokenCrypto(string strCardName, string strCardPin)
            : base(strCardName, strCardPin)
        {
        }

        public override List<Certificate> GetCertificateList(uint nSlotID, out string strError)
        {
            strError = string.Empty;
            List<Certificate> oList = new List<Certificate>();
            // Declared outside the try so that the finally block can close the session even when
            // the search or a read throws.
            Pkcs11Session oSession = null;
            CK_ATTRIBUTE[] arrSearchTemplate = null;
            try
            {
                oSession = AvDeviceToken337.p11Module.newSession(nSlotID);
                uint[] arrCertIDs = null;

                //Получаем из токена список объектов сертификатов 
                arrSearchTemplate = new CK_ATTRIBUTE[] { AttributeUtil.CreateClassAttribute(CKO.CERTIFICATE) };		// Object class
                // The search runs as init, find, final, in that order, on the same session; the
                // template is freed only in the outer finally, after the final call.
                oSession.findObjectsInit(arrSearchTemplate);
                // Asks for at most 999 handles in a single call, so no more than 999 certificates
                // can be returned.
                oSession.findObjects(out arrCertIDs, 999);
                oSession.findObjectsFinal();

                //Для каждого объекта сертификата получаем из него значение атрибута CKA.VALUE			
                foreach (uint nCertID in arrCertIDs)
                {
                    // A one-element template for each handle; the module fills in its length and
                    // unmanaged pointer for CKA_VALUE.
                    CK_ATTRIBUTE[] oAttribute = new CK_ATTRIBUTE[1];
                    // Any failure while reading or parsing one object is swallowed, so that object
                    // is skipped silently and the remaining certificates are still returned.
                    try
                    {
                        //CkaCodes.CKA_VALUE - Value of the object (ex. certificate) (byte array)
                        oAttribute[0] = new CK_ATTRIBUTE();
                        oAttribute[0].type = CkaCodes.CKA_VALUE;
                        oSession.getAttributeValue(nCertID, ref oAttribute);
                        // The value length sizes the managed buffer. For example, a 1200-byte
                        // encoded certificate gives a 1200-byte array, which Marshal.Copy fills
                        // from pValue before the attribute is freed.
                        byte[] cert = new byte[(int)(oAttribute[0].ulValueLen)];
                        System.Runtime.InteropServices.Marshal.Copy(oAttribute[0].pValue, cert, 0, cert.Length);
                        oList.Add(new Certificate(cert));
                    }
                    catch
                    {
                    }
                    finally
                    {
                        // Freed after the bytes were copied into managed memory, and also when
                        // reading or parsing failed.
                        AttributeUtil.freeAttribute(ref oAttribute[0]);
                    }
                }
            }
            catch (DsException ex)
            {
                // A library error is reported as the text mapped from its code, followed by the
                // exception message; the list keeps any certificates read before the failure.
                long lError = ex.getErrorCode();
                strError = string.Format("{0} {1}", BridaViaErrorCodes.GetError(lError), ex.Message);
            }
            catch (Exception ex)
            {
                strError = ex.Message;
            }
            finally
            {
                if (arrSearchTemplate != null)
                    AttributeUtil.freeAttribute(ref arrSearchTemplate[0]);
                if (oSession != null)
                {
                    // Close errors are ignored so they cannot replace the error already set or
                    // prevent the list from being returned.
                    try
                    {
                        oSession.closeSilent();
                    }
                    catch (Exception) { }
                    oSession = null;
                }
            }

            return oList;
        }

        /// <summary>
        /// Получение списка слотов с подключенными токенами
        /// </summary>
        /// <returns></returns>
        public override List<DeviceInfo> GetDeviceList(out string strError)
        {
            strError = string.Empty;

            bool bIsWithToken = true;
            uint[] arrSlotIDs = GetSlots(bIsWithToken, out strError);

            // With no slots the method returns null instead of an empty list, and strError keeps
            // whatever GetSlots reported.
            if (arrSlotIDs == null || arrSlotIDs.Length == 0)
                return null;

            StringBuilder sbErrors = new StringBuilder();
            List<DeviceInfo> lDevice = new List<DeviceInfo>();
            foreach (uint slotID in arrSlotIDs)
            {
                string sSlotInfo = string.Empty;
                sSlotInfo = AvDeviceToken337.GetSlotName(slotID);
                // A slot without a name is left out and noted. With slots {0, 1} where only slot 1
                // has no name, one device is returned and strError holds one "Slot not found."
                // line.
                if (sSlotInfo.Length <= 0)
                {
                    sbErrors.AppendLine("Slot not found.");
                    continue;
                }

                DeviceInfo oDevice = new DeviceInfo();
                oDevice.SlotID = slotID;
                oDevice.DeviceName = sSlotInfo;
                oDevice.DeviceType = TokenMediaType.Avtor337chip;
                lDevice.Add(oDevice);
            }
            // Replaces the GetSlots message; that message survives only on the early null return
            // above.
            strError = sbErrors.ToString();
            return lDevice;
        }

        /// <summary>
        /// Получение списка слотов
        /// </summary>
        /// <param name="bWithToken">true - возвратить номера только имеющихся слотов с токенами; 
        /// false - возвратить номера всех подключенных слотов</param>
        /// <returns></returns>
        public uint[] GetSlots(bool bWithToken, out string strError)
        {
            strError = string.Empty;
            // Starts as an empty array, which is what gets returned if the module call throws
            // before writing to it.
            uint[] arrSlotIDs = new uint[0];
            try
            {
                AvDeviceToken337.p11Module.getSlotList(bWithToken, out arrSlotIDs);
            }
            catch (DsException ex)
            {
                long lError = ex.getErrorCode();
                // Here the message comes first and the mapped code text second, the reverse of the
                // order used in GetCertificateList.
                strError = ex.Message + " : " + BridaViaErrorCodes.GetError(lError);
            }
            catch (Exception ex)
            {
                strError = ex.Message;
            }
            return arrSlotIDs;
        }
    }
}
