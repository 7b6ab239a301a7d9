/*
 * Finger condition; Amputation, NoPrint and Available take the implicit values 1 to 3.
 */
namespace Pr22.Processing {
	public enum FingerCondition {
		NoInfo=0,
		Amputation,
		NoPrint,
		Available,
	}
}
