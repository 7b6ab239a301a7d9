namespace Pr22.Exceptions
{
	/// <summary>
	///     Certificate has been revoked.
	/// </summary>
	public class CertificateRevoked : General
	{
		/// <summary>
		///     Initializes an exception.
		/// </summary>
		/// <param name="message">Message to supply with the exception.</param>
		public CertificateRevoked(string message) : base(ErrorCodes.CERT_REVOKED, message) { }
	}
}
