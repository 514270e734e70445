/*
 * Checks a signature over raw bytes against a supplied public key, answering with a boolean.
 */
namespace AncientDesk.Core.Licensing;

public interface ISignatureVerifier
{
    bool Verify(byte[] data, byte[] signature, byte[] publicKey);
}
