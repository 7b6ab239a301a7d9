/*
 * Identifiers for the nodes of variant data. Three small values name the top level. Every other
 * group has a base that sets the high bits of an int, and each member adds a small offset to its
 * base. Bases above int.MaxValue go through an unchecked cast, so most values here are negative.
 */
using System;
using System.Collections.Generic;

namespace Pr22.Util {
  public enum VariantId {

    Root          = 0,
    PageList      = 1,
    TaskList      = 2,
           /// <summary>
           /// 0xD0000000 is 3489660928, which is above int.MaxValue, so the unchecked cast wraps it
           /// to -805306368. Document + 1 is therefore -805306367.
           /// </summary>
           Document      = unchecked((int)0xD0000000),
           /// <summary>
           /// Members are defined relative to Document, so changing the base moves the whole group
           /// with it.
           /// </summary>
           FieldList     = Document + 1,
             Field          = Document + 2,
               FieldValue     = Document + 3,
               Checksum       = Document + 4,
               Confidence     = Document + 5,
               WindowFrame    = Document + 6,
               WindowFullFrame = Document + 7,
               /// <summary>
               /// Document + 8 is not assigned.
               /// </summary>
               FormattedValue = Document + 9,
               StandardizedValue = Document + 10,
               Correction     = Document + 11,
               FieldCompares  = Document + 12,
               CheckDetails   = Document + 13,
               AMID           = Document + 14,
           Image         = unchecked((int)0xD0100000),
           ImageList     = Image + 1,
           ImageFrame    = Image + 2,
           Sample        = Image + 3,  // List of capture samples.
    /// <summary>
    /// DeviceInfo offsets 5 to 8 are unassigned.
    /// </summary>
    DeviceInfo    = unchecked((int)0xD0200000),
           DeviceId      = DeviceInfo + 1,
           Light         = DeviceInfo + 2,
           CapTime       = DeviceInfo + 3,
           Page          = DeviceInfo + 4,
           /// <summary>
           /// This member shares its name with the Pr22.Util.HWType enum. Outside VariantId, the
           /// two are told apart by qualification.
           /// </summary>
           HWType        = DeviceInfo + 9,
           StatledList   = DeviceInfo + 10,
           Keyboard      = DeviceInfo + 11,
           Power         = DeviceInfo + 12,
           Version       = DeviceInfo + 13,
           WindowList    = DeviceInfo + 14,
           Capability    = DeviceInfo + 15,
           Display       = DeviceInfo + 16,
    Barcode       = unchecked((int)0xD0300000),
           BarcodeValue  = Barcode + 1,
           BarcodeList   = Barcode + 2,
    Ocr           = unchecked((int)0xD0400000),
           OcrRowList    = Ocr + 1,
           OcrRow        = Ocr + 2,
           OcrChar       = Ocr + 3,
    /// <summary>
    /// OQCA is Ocr plus 0x80000 and Engine is 0xD04A0000. Both stay below ECard, so the three
    /// groups share the 0xD04 prefix.
    /// </summary>
    OQCA          = unchecked((int)0xD0480000),
           OQCRotation   = OQCA + 1,
           OQCHeight     = OQCA + 2,
           OQCWidth      = OQCA + 3,
           OQCHangout    = OQCA + 4,
           OQCDistance   = OQCA + 5,
           OQCContrast   = OQCA + 6,
           OQCShape      = OQCA + 7,
    Engine        = unchecked((int)0xD04A0000), // Information about the processing engine.
           EngineLicense = Engine + 1,
           EngineLicDate = Engine + 2,
           EngineLicType = Engine + 3,  // Limited or Unlimited license
    /// <summary>
    /// This is not the same value as FieldSource.ECard, which is 0x400000. ECard + 1 is unassigned.
    /// </summary>
    ECard         = unchecked((int)0xD0500000),
           ECardFileList = ECard + 2,
           ECardFile     = ECard + 3,
           ECardFileData = ECard + 4,
           CertIdList    = ECard + 5,
           DGList        = ECard + 6,
    Card          = unchecked((int)0xD0600000),
           CardType        = Card + 1,
           CardAtr         = Card + 2,
           /// <summary>
           /// Card + 3 is unassigned.
           /// </summary>
           MemorySize      = Card + 4,
           MemoryBlock     = Card + 5,
           CardCap         = Card + 6, // Card capabilities
           ChipType        = Card + 7,
    Common        = unchecked((int)0xD0700000),
           TimeStamp  = Common + 1,
           Duration   = Common + 2,
           WarnList   = Common + 3,
    /// <summary>
    /// Task and OData are offsets 4 and 5 of Common, even though they are indented as top-level
    /// entries.
    /// </summary>
    Task          = Common + 4,

    OData         = Common + 5,  // opaque data, for eCard.

           /// <summary>
           /// Finger, at 0xD0800000, is its own base despite its indentation. Its members add 1 to
           /// 4 to it.
           /// </summary>
           Finger         = unchecked((int)0xD0800000),  // each finger.
           FingerType     = Finger + 1,  // GENERAL_FINGER, LATENT, ROLLED, etc
           FingerNistQuality = Finger + 2, 
           FingerDryWet   = Finger + 3,
           FingerFraction = Finger + 4
  }


}
