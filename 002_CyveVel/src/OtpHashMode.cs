/*
 * Lists three hash choices, SHA-1, SHA-256 and SHA-512, valued 0, 1 and 2.
 */
namespace CyveVel
{
	public enum OtpHashMode
	{
		Sha1,
		Sha256,
		Sha512
	}
}
