/*
 * Identifies where a private key is held: the first five names take 0 to 4, TokenUnknown is 999,
 * and each later name is an alias sharing one of those values.
 */
namespace ElveRel.TokenCommon
{
    /// <summary>
    /// Media type of private key
    /// </summary>
    public enum TokenMediaType
    {
        Talvivio318,
        Talvivio337chip,
        Talvivio337prog,
        Windows_X509_Store,
        PFXprog,
        TokenUnknown = 999,
        /// <summary>
        /// Because aliases share values, one switch cannot list both a name and its alias as cases.
        /// </summary>
        Avtor318 = Talvivio318, TOKEN318 = Talvivio318,
        Avtor337chip = Talvivio337chip, TOKEN337 = Talvivio337chip,
        Avtor337prog = Talvivio337prog, FILE337 = Talvivio337prog,
        CRYPTOSERVICE_X509 = Windows_X509_Store, eNDU = Windows_X509_Store,
        PFX = PFXprog, ePFX = PFXprog,
        DEVICE_UNKNOWN = TokenUnknown, eNOTDEFINED = TokenUnknown
    }
    
}
