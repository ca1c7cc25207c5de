using System;
using torneTec.RealTimeTesting.RealTimeTestManager.Core.Properties;

namespace torneTec.RealTimeTesting.RealTimeTestManager.Core
{
  /// <summary>
  /// Encapsulates information about the RTT component.
  /// </summary>
  /// <remarks>Internal class, subject to change</remarks>
  public class Information
  {
    /// <summary>
    /// Gets the RTT version from the assembly.
    /// </summary>
    /// <returns>The RTT version or zero if an error occurs.</returns>
    public static Version GetVersion()
    {
      try
      {
        // Any failure, including an unparsable RTT_VERSION, is rethrown as
        // RealTimeTestManagerCoreException with the original exception as its inner exception.
        Version fileVersion = new Version(Resources.RTT_VERSION);

        // the RTT release version (first 2 and optional third digit): e.g. 5.1
        string strRelease = fileVersion.ToString(2);

        // include the optional third and also first unofficial build digit if build number is greater than 0: e.g. 5.1.100
        if (fileVersion.Build > 0)
        {
          strRelease = fileVersion.ToString(3);
        }

        return new Version(strRelease);
      }
      catch (Exception ex)
      {
        throw new RealTimeTestManagerCoreException(Resources.ERR_GET_FILE_VERSION, ex);
      }
    }
  }
}
