/*
 * Process-wide registry, reached through Current, that keeps raw certificate bytes and their
 * password per app ID in separate sandbox and production tables, and builds an X509Certificate2
 * from them on request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Quavono.Framework.Collections;

namespace Quavono.Framework.Mobile.Apple
{
    public class ApplePushCertificateManager
    {
        static ApplePushCertificateManager FCurrent = new ApplePushCertificateManager();

        class CertificateData
        {
            public byte[] Data;
            public string Password;
        }

        SyncedHashtable<string, CertificateData> FSandBoxCertificates = new SyncedHashtable<string, CertificateData>();
        SyncedHashtable<string, CertificateData> FProductionCertificates = new SyncedHashtable<string, CertificateData>();
        
        ApplePushCertificateManager()
        {

        }

        /// <summary>
        /// Each call constructs a new certificate object from the stored bytes. An app ID not
        /// registered in the chosen table reads back null, so ORes.Data throws
        /// NullReferenceException.
        /// </summary>
        public X509Certificate2 GetCertificate(string appid, bool sandbox)
        {
            CertificateData ORes;
            if (sandbox)
            {
                ORes = FSandBoxCertificates[appid];
            }
            else
            {
                ORes = FProductionCertificates[appid];
            }
            return new X509Certificate2(ORes.Data, ORes.Password);
        }

        /// <summary>
        /// Registering an app ID twice in the same table throws, since SyncedHashtable.Add passes
        /// straight through to Hashtable.Add.
        /// </summary>
        public void RegisterCertificate(byte []data, string password, string appid, bool sandbox)
        {
            if (sandbox)
            {
                FSandBoxCertificates.Add(appid, new CertificateData() { Data = data, Password = password });
            }
            else
            {
                FProductionCertificates.Add(appid, new CertificateData() { Data = data, Password = password });
            }
        }

        /// <summary>
        /// Returns a list copied from the Keys snapshot, so the caller may change it freely.
        /// </summary>
        public List<String> GetAppIDs(bool sandbox)
        {
            if(sandbox)
            {
                return FSandBoxCertificates.Keys.ToList();
            }
            return FProductionCertificates.Keys.ToList();
        }

        public static ApplePushCertificateManager Current
        {
            get { return FCurrent; }
        }
    }
}
