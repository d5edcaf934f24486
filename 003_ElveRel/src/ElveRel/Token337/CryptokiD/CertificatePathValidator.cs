/*
 * Declares an internal class whose only member is an empty public constructor.
 */
namespace ElveRel.Token337.CryptokiD
{
    class CertificatePathValidator
    {
        public CertificatePathValidator()
        {
        }
    }
}
