/*
 * Thin wrappers over QUAVONEXLicense, plus the license exception types.
 */
using System;
using Draroro.Sage200.Helpers;
using Draroro.Sage200.Forms;

namespace Draroro.Sage200.Licensing
{
  public class LicenseException : ApplicationException
  {
    public LicenseException(string Message) : base(Message)
    {
    }
  }

  public class LicenseExpiryException : LicenseException
  {
    public LicenseExpiryException(int Days) : base(string.Format(EncodedStrings.Get(8907), Days))
    {
    }
  }

  public static class Licensing
  {
    public static bool Licensed(LicenseTypeEnum LicenseType) => Licensed(LicenseType, false);

    public static bool Licensed(LicenseTypeEnum LicenseType, bool Silent) => QUAVONEXLicense.Licensed(LicenseType, Silent);

    /// <summary>
    /// TimeSpan.Days truncates toward zero: 36 hours left gives 1, 12 hours past expiry gives 0,
    /// and 30 hours past gives -1.
    /// </summary>
    public static int ExpiryDays => QUAVONEXLicense.LicenseExpiryDate.Subtract(DateTime.Now).Days;
  }
}
