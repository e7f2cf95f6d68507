namespace Clipborder.Core.Abstractions;

/// <summary>Seals synced payloads end-to-end.</summary>
public interface IPayloadProtector {
	/// <summary>
	/// Output of Protect is what gets synced; only Unprotect with matching key material reverses
	/// it.
	/// </summary>
	byte[] Protect(byte[] plaintext);
	byte[] Unprotect(byte[] sealedData);
}
