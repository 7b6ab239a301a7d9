/*
 * Names file identifiers: fixed codes up to 33, All at 999, and consecutive codes from 1000 for
 * the data groups.
 */
namespace Pr22.ECardHandling { 
using Prins;

  /// <summary>Places Identifier.</summary>
  public enum FileId
  {
     Com=0,

     CardAccess=28, CardSecurity,

     Cvca=30, Sod, CertDS, CertCSCA, All=999,

     GeneralData=1000, PersonalDetails, IssuerDetails, 
     Portrait, Signature, Face, 
     Finger, Iris, OtherBiometricData, DomesticData,
     AAData, AnyFace, TocFile, EapData
  }
}
