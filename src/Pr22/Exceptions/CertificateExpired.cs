namespace Pr22.Exceptions
{
	/// <summary>
	///     Certificate has expired.
	/// </summary>
	public class CertificateExpired : General
	{
		/// <summary>
		///     Initializes an exception.
		/// </summary>
		/// <param name="message">Message to supply with the exception.</param>
		public CertificateExpired(string message) : base(ErrorCodes.CERT_EXPIRED, message) { }
	}
}
