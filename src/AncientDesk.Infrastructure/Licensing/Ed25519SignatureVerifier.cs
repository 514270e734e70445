using AncientDesk.Core.Licensing;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;

namespace AncientDesk.Infrastructure.Licensing;

/// <summary>Detached Ed25519 signatures (BouncyCastle; .NET has none). Bad input gives false, never an exception.</summary>
public class Ed25519SignatureVerifier : ISignatureVerifier
{
    public bool Verify(byte[] data, byte[] signature, byte[] publicKey)
    {
        if (data is null || signature is not { Length: 64 } || publicKey is not { Length: 32 })
            return false;
        try
        {
            var signer = new Ed25519Signer();
            signer.Init(false, new Ed25519PublicKeyParameters(publicKey));
            signer.BlockUpdate(data, 0, data.Length);
            return signer.VerifySignature(signature);
        }
        catch (Exception)
        {
            return false;
        }
    }
}
