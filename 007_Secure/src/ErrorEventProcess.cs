/*
 * Declares the single-string callback type that CSecure raises with error text.
 */
namespace Secure
{
    public delegate void ProcessErrorDelegate(string strError);
}
