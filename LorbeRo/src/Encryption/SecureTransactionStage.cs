/*
 * Numbered stages of a secure transaction, from sending a public key to returning encrypted
 * results.
 */
namespace LorbeRo.Encryption
{
    enum SecureTransactionStage
    {
        Uninitialized = 0,
        SendingPublicKey = 1,
        SendingSharedKey = 2,
        SendingEncryptedMessage = 3,
        SendingEncryptedResult = 4,
        UnknownTransactionID = 5,
    }
}
