/*
 * Turns on certificate checking for the whole process: Init forces TLS 1.2 and installs
 * ValidateCertificate as the global callback. For requests to backend API URLs, the issuer
 * organization and subject common name must also appear in AllowedCertificate. Other hosts pass
 * whenever the platform reports no policy errors. The Local environment skips every check.
 */
using Core.Utility.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

namespace SharedCode.Utility.Services
{
    public static class CertficateValidation
    {
        /// <summary>
        /// Keys are issuer O values exactly as they appear in the distinguished name, quotes
        /// included; each maps to the subject CN values allowed for it.
        /// </summary>
        public static Dictionary<string, IList<string>> AllowedCertificate;
        static CertficateValidation()
        {
            AllowedCertificate = new Dictionary<string, IList<string>>
            {
                { "\"CloudFlare, Inc.\"", new List<string>{"concrete-cloud.example", "sensor-portal.example" } },
                { "\"GoDaddy.com, Inc.\"", new List<string>{"cloud-prod.concrete-cloud.example" } }
            };
        }

        /// <summary>
        /// Must run before the first HTTPS request; both settings are process-wide and affect every
        /// ServicePointManager-based connection.
        /// </summary>
        public static void Init()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            ServicePointManager.ServerCertificateValidationCallback = ValidateCertificate;
        }

        private static bool ValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (AppProperties.Instance().Environment == "Local")
                return true;

            // When the sender is not an HttpWebRequest, url is null and only the plain policy
            // check at the end applies.
            HttpWebRequest request = sender as HttpWebRequest;
            string url = request?.Address?.ToString();

            if (url?.Contains("/backend/api/") == true)
            {            
                string subject = string.Empty; //CN
                string issuer = string.Empty; //O

                 if(certificate?.Issuer != null)
                {
                    // The regex splits on commas outside double quotes. For example, Issuer
                    // `CN=Root, O="Acme, Inc.", C=US` yields O = `"Acme, Inc."` with its quotes,
                    // the form the dictionary keys use. Parts whose value holds an extra '=' are
                    // dropped. A missing O throws KeyNotFoundException, and a repeated attribute
                    // makes ToDictionary throw.
                    issuer = Regex.Split(certificate.Issuer, ",(?=(?:[^\"]*\"[^\"]*\")*(?![^\"]*\"))")
                    .Select(part => part.Split('='))
                    .Where(part => part.Length == 2)
                    .ToDictionary(sp => sp[0]?.Trim(), sp => sp[1]?.Trim())["O"];
                }
                
                if(issuer != null && certificate?.Subject != null)
                {
                    subject = Regex.Split(certificate.Subject, ",(?=(?:[^\"]*\"[^\"]*\")*(?![^\"]*\"))")
                   .Select(part => part.Split('='))
                   .Where(part => part.Length == 2)
                   .ToDictionary(sp => sp[0]?.Trim(), sp => sp[1]?.Trim())["CN"];
                }

                // Pinned URLs need all three: no policy errors, a known issuer and a subject
                // listed for that issuer.
                return sslPolicyErrors == SslPolicyErrors.None
                    && AllowedCertificate.Keys.Contains(issuer) && AllowedCertificate[issuer].Contains(subject);
            }

            return sslPolicyErrors == SslPolicyErrors.None;

        }

        /// <summary>
        /// Reads a certificate file and returns its public key as a hexadecimal string.
        /// </summary>
        public static string GetPubKey(string certFile)
        {

            X509Certificate cert = X509Certificate.CreateFromCertFile(certFile);
            return cert.GetPublicKeyString();
        }
    }


}
