/*
 * Numeric identifiers for the fields read from a document, grouped by value range. Composite
 * fields sit below 100, and personal, document, address, travel, biometric, authenticity and other
 * data sit in the hundreds. Electronic card files and authentication steps are offset by 0x400000,
 * the same value as FieldSource.ECard. Every member has an explicit value, so gaps inside a range
 * stay unassigned, and a member added without a value would take the previous value plus one.
 */
using System;
using System.Collections.Generic;

namespace Pr22.Processing {
  /// <summary>List of field IDs.</summary>
  public enum FieldId {
    /// <summary>Invalid.</summary>
    All                  = 0,

    //
    // The following IDs (1 - 99)
    // are composite IDs, each representing 
    // a composite field in the document.
    //
    Composite1           =   1,
    /// <summary>
    /// Only 1 to 5 are named within the 1 to 99 composite range. A cast from any other number in
    /// that range still gives a FieldId, just one without a name.
    /// </summary>
    Composite2           =   2,
    Composite3           =   3,
    Composite4           =   4,
    Composite5           =   5,

    /// <summary>Sub-type of Composite1.</summary>
    Name                 = 101,
    /// <summary>Sub-type of Composite1.</summary>
    Givenname            = 102,
    /// <summary>Sub-type of Composite1.</summary>
    Surname              = 103,
    /// <summary>Sub-type of Composite1.</summary>
    Surname2             = 104,
    /// <summary>
    /// Value 106 is not assigned. Neither are 110 to 112 before BirthDate.
    /// </summary>
    MiddleName           = 105,
    /// <summary>Sub-type of Composite1.</summary>
    MaidenName           = 107,
    /// <summary>Sub-type of Composite1.</summary>
    MaidenGivenname      = 108,
    MaidenSurname        = 109,

    /// <summary>
    /// Birth and mother fields take the consecutive values 113 to 118.
    /// </summary>
    BirthDate            = 113,
    BirthPlace           = 114,
    BirthCountry         = 115,
    MotherName           = 116,
    MotherGivenname      = 117,
    MotherSurname        = 118,

    /// <summary>
    /// The values continue without a gap from 119 to 126, then skip 127 to 129.
    /// </summary>
    Nationality          = 119,
    /// <summary>Consolidated sex/gender</summary>
    Sex                  = 120,
    BirthProvince        = 121,
    ParentsName          = 122,
    FatherName           = 123,
    MaritalStatus        = 124,
    FatherGivenname      = 125,
    FatherSurname        = 126,

    /// <summary>
    /// Document identification fields run from 130 to 138, and 139 is unassigned.
    /// </summary>
    DocumentNumber       = 130,
    Type                 = 131,
    IssueCountry         = 132,
    IssuePlace           = 133,
    IssueState           = 134,
    IssueDate            = 135,
    ExpiryDate           = 136,
    IssueOrg             = 137,
    ProvisionalEndDate   = 138,

    /// <summary>
    /// Personal number fields take 140 to 144, and 145 to 148 are unassigned.
    /// </summary>
    PersonalNumber       = 140,
    HealthInsNumber      = 141,
    RegistrationNumber   = 142,
    DUFNumber            = 143,
    CAN                  = 144,

    /// <summary>
    /// The document type fields take 149 to 151.
    /// </summary>
    DocType              = 149,
    DocPage              = 150,
    DocTypeDisc          = 151,

    PersonalData1        = 160,
    PersonalData2        = 161,

    /// <summary>
    /// Address is 200, and its parts follow from 201 to 206, then 209, 210 and 212. Values 207, 208
    /// and 211 are unassigned.
    /// </summary>
    Address              = 200,
    /// <summary>Value of type string.</summary>
    AddressZip           = 201,
    /// <summary>Value of type string.</summary>
    AddressCity          = 202,
    /// <summary>Value of type string.</summary>
    AddressStreet        = 203,
    /// <summary>Value of type string.</summary>
    AddressHouse         = 204,
    /// <summary>Value of type string.</summary>
    AddressFlat          = 205,
    /// <summary>Value of type string.</summary>
    AddressDate          = 206,

    AddressState         = 209,
    AddressProvince      = 210,
    AddressMunicipality  = 212,

    // temporary or secondary address
    TempAddress          = 220,
    /// <summary>Value of type string.</summary>
    TempAddressZip       = 221,
    /// <summary>Value of type string.</summary>
    TempAddressCity      = 222,
    /// <summary>Value of type string.</summary>
    TempAddressStreet    = 223,
    /// <summary>
    /// The temporary address block is the Address block plus 20: for example, TempAddressHouse is
    /// 224, which is AddressHouse 204 + 20.
    /// </summary>
    TempAddressHouse     = 224,
    TempAddressFlat      = 225,
    TempAddressDate      = 226,
    /// <summary>
    /// TempAddressDateEnd is 227 and has no Address counterpart, since 207 is unassigned.
    /// </summary>
    TempAddressDateEnd   = 227,

    TempAddressState     = 229,
    TempAddressProvince  = 230,
    TempAddressMunicipality = 232,

    /// <summary>
    /// Validity and stay fields take 240 to 243.
    /// </summary>
    ValidArea            = 240,
    StartOfValidity      = 241,
    NumberOfEntries      = 242,
    DurationOfStay       = 243,

    /// <summary>
    /// BankAccount stands alone at 302.
    /// </summary>
    BankAccount          = 302,

    /// <summary>
    /// Travel fields take the consecutive values 320 to 325.
    /// </summary>
    FromAddress          = 320,
    DestAddress          = 321,
    FlightNo             = 322,
    Compartment          = 323, // flight compartment
    SeatNo               = 324,
    CheckInSequenceNo    = 325,
    /// <summary>
    /// Face and the biometric fields step by ten, from 400 up to 450.
    /// </summary>
    Face                 = 400,
    CompositeMrz         = 410,
    Signature            = 420,
    Fingerprint          = 430,
    Iris                 = 440,
    BiometricData        = 450,

    /// <summary>
    /// Physical description fields take 490 to 493.
    /// </summary>
    Height               = 490,
    Weight               = 491,
    EyeColor             = 492,
    HairColor            = 493,

    /// <summary>
    /// Authenticity is 500, and its five numbered variants are 501 to 505.
    /// </summary>
    Authenticity         = 500,
    Authenticity1        = 501,
    Authenticity2        = 502,
    Authenticity3        = 503,
    Authenticity4        = 504,
    Authenticity5        = 505,

    /// <summary>
    /// The miscellaneous fields run from 600 to 621 without a gap.
    /// </summary>
    Telephone            = 600,
    Profession           = 601,
    Title                = 602,
    PersonalSummary      = 603,
    ProofOfCitizenship   = 604,
    OtherTdNumbers       = 605,
    CustodyInformation   = 606,
    OtherName            = 607,
    OtherPeople          = 608,
    Observations         = 609,
    Tax                  = 610,

    FrontImage           = 611, // document side (usually front)
    RearImage            = 612, // document side (usually rear)

    PersonalizationDate  = 613,
    PersonalizationSystem = 614, 

    OrganDonor           = 615,
    Remarks              = 616,
    BloodType            = 617,
    Rank                 = 618,
    ServiceBranch        = 619,

    CAR                  = 620,
    CHR                  = 621,

    /// <summary>
    /// These three values sit just below 1000, separate from the rest of the block.
    /// </summary>
    LowLevel             = 997,
    
    FormatCheck          = 998,
    DocumentDescriptor   = 999,


    /// <summary>
    /// The values from here on are isolated and follow no common step, so code that handles them
    /// must name each one.
    /// </summary>
    B900                 = 1551,

    CompositeVizAuth     = 2500,
    DullCheck            = 2551,
    SecurityFibres       = 2553,

    //
    // Electronic card field IDs
    //
    COM                  = 0x400000 + 500, // EF.COM
    /// <summary>
    /// Each DGn equals 0x400000 + 500 + n. For example, DG1 is 4194304 + 501 = 4194805, so
    /// subtracting COM yields n for DG1 to DG16.
    /// </summary>
    DG1                  = 0x400000 + 501, // DG1
    DG2                  = 0x400000 + 502, // DG2
    DG3                  = 0x400000 + 503, // DG3
    DG4                  = 0x400000 + 504, // DG4
    DG5                  = 0x400000 + 505, // DG5
    DG6                  = 0x400000 + 506, // DG6
    DG7                  = 0x400000 + 507, // DG7
    DG8                  = 0x400000 + 508, // DG8
    DG9                  = 0x400000 + 509, // DG9
    DG10                 = 0x400000 + 510, // DG10
    DG11                 = 0x400000 + 511, // DG11
    DG12                 = 0x400000 + 512, // DG12
    DG13                 = 0x400000 + 513, // DG13
    DG14                 = 0x400000 + 514, // DG14
    DG15                 = 0x400000 + 515, // DG15
    DG16                 = 0x400000 + 516, // DG16

    /// <summary>
    /// Offsets 517 to 527 are unassigned. CardAccess to CertCSCA take 528 to 533.
    /// </summary>
    CardAccess           = 0x400000 + 528, // EF.CardAccess
    CardSecurity         = 0x400000 + 529, // EF.CardSecurity
    CVCA                 = 0x400000 + 530, // CVCA
    SOD                  = 0x400000 + 531, // Document Security Object
    CertDS               = 0x400000 + 532,
    CertCSCA             = 0x400000 + 533,

    /// <summary>
    /// Authentication steps take the offsets 551 to 562 above 0x400000.
    /// </summary>
    AuthPassive          = 0x400000 + 551,
    AuthTerminal         = 0x400000 + 552,
    AuthPACE             = 0x400000 + 553,
    AuthBAC              = 0x400000 + 554,
    AuthChip             = 0x400000 + 555,
    AuthActive           = 0x400000 + 556,
    AuthSelectApp        = 0x400000 + 557,
    AuthBAP              = 0x400000 + 558,
    AuthBlock            = 0x400000 + 559,
    AuthInitTerminal     = 0x400000 + 560,
    AuthCompleteTerminal = 0x400000 + 561,
    /// <summary>
    /// The largest value, 0x400000 + 562 = 4194866, fits easily in the enum's default int type.
    /// </summary>
    AuthStorageCard      = 0x400000 + 562,
  }
}
