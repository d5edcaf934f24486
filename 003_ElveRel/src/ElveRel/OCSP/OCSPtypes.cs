/*
 * Enums for OCSP response status, certificate status and CRL revocation reason, whose numbers line
 * up with the ASN.1 definitions quoted beside them.
 */
namespace ElveRel.OCSP
{
    /// <summary>
    /// Values count up implicitly from 0, so isNotUsed is 4 and unauthorized is 6.
    /// </summary>
    public enum OCSPResponseStatus
    {
        successful = 0,
        malformedRequest,
        internalError,
        tryLater,
        isNotUsed,
        sigRequired,
        unauthorized
    };
    
    /*
     CertificateStatus ::= CHOICE {
                     good        [0]     IMPLICIT NULL,
                     revoked     [1]     IMPLICIT RevokedInfo,
                     unknown     [2]     IMPLICIT UnknownInfo }
     * */
    public enum CertStatuses : byte
    {
        /// <summary>
        /// GOOD, REVOKED and UNKNOWN take 0, 1 and 2, the same as the CHOICE tags [0] to [2].
        /// </summary>
        GOOD,
        REVOKED,
        UNKNOWN
    };

    /*
      CRLReason ::= ENUMERATED {
           unspecified             (0),
           keyCompromise           (1),
           cACompromise            (2),
           affiliationChanged      (3),
           superseded              (4),
           cessationOfOperation    (5),
           certificateHold         (6),
           removeFromCRL           (8),
           privilegeWithdrawn      (9),
           aACompromise           (10) }
     */
    public enum CertRevocReason : byte
    {
        UNSPECIFIED,
        KEY_COMPROMISE,
        CA_COMPROMISE,
        AFFILIATION_CHANGED,
        SUPERSEDED,
        CESSATION_OF_OPERATION,
        CERTIFICATE_HOLD,
        /// <summary>
        /// The explicit 8 leaves 7 unassigned, as in CRLReason; the next two members follow as 9
        /// and 10.
        /// </summary>
        REMOVE_FROM_CRL = 8,
        PRIVILEGE_WITHDRAWN,
        AA_COMPROMISE
    };
    
}
