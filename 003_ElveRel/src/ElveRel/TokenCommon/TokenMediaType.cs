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
        TokenUnknown = 999
    }
    
}
