/*
 * Expands a short OS wildcard name into the fixed list of OS names it covers. Matching is exact
 * and case-sensitive, and the first matching branch builds the array.
 */
using System;

namespace Telrevex.Util
{
    public class Wildcard
    {
        /// <summary>
        /// Translate a wildcard OS to a cluster of compatible OSs.
        /// </summary>
        /// <param name="wildcardOS">The original OS.</param>
        /// <returns>An array of String represent a cluster of compatible OSs.</returns>
        public static String[] TransToCompatibleOSs(String wildcardOS)
        {
            String[] OSs = null;

            // Example: "2K.SP2" returns {"W2K-ADVSRV.SP2", "W2K-SRV.SP2", "W2K-PRO.SP2"}. The 2K
            // family always yields three entries and the XP family yields two.
            if (String.Compare(wildcardOS, "2K") == 0)
            {
                OSs = new String[3];
                OSs[0] = "W2K-ADVSRV";
                OSs[1] = "W2K-SRV";
                OSs[2] = "W2K-PRO";
            }
            else if (String.Compare(wildcardOS, "2K.SP1") == 0)
            {
                OSs = new String[3];
                OSs[0] = "W2K-ADVSRV.SP1";
                OSs[1] = "W2K-SRV.SP1";
                OSs[2] = "W2K-PRO.SP1";
            }
            else if (String.Compare(wildcardOS, "2K.SP2") == 0)
            {
                OSs = new String[3];
                OSs[0] = "W2K-ADVSRV.SP2";
                OSs[1] = "W2K-SRV.SP2";
                OSs[2] = "W2K-PRO.SP2";
            }
			else if (String.Compare(wildcardOS, "2K.SP3") == 0)
			{
				OSs = new String[3];
				OSs[0] = "W2K-ADVSRV.SP3";
				OSs[1] = "W2K-SRV.SP3";
				OSs[2] = "W2K-PRO.SP3";
			}
			else if (String.Compare(wildcardOS, "2K.SP4") == 0)
			{
				OSs = new String[3];
				OSs[0] = "W2K-ADVSRV.SP4";
				OSs[1] = "W2K-SRV.SP4";
				OSs[2] = "W2K-PRO.SP4";
			}
            else if (String.Compare(wildcardOS, "2K.*") == 0 || String.Compare(wildcardOS, "2K*") == 0)
            {
                OSs = new String[3];
                OSs[0] = "W2K-ADVSRV.*";
                OSs[1] = "W2K-SRV.*";
                OSs[2] = "W2K-PRO.*";
            }
            else if (String.Compare(wildcardOS, "XP") == 0)
            {
                OSs = new String[2];
                OSs[0] = "WXP-HOME";
                OSs[1] = "WXP-PRO";
            }
            else if (String.Compare(wildcardOS, "XP.SP1") == 0)
            {
                OSs = new String[2];
                OSs[0] = "WXP-HOME.SP1";
                OSs[1] = "WXP-PRO.SP1";
            }
            else if (String.Compare(wildcardOS, "XP.SP2") == 0)
            {
                OSs = new String[2];
                OSs[0] = "WXP-HOME.SP2";
                OSs[1] = "WXP-PRO.SP2";
            }
            else if (String.Compare(wildcardOS, "XP.*") == 0 || String.Compare(wildcardOS, "XP*") == 0)
            {
                OSs = new String[2];
                OSs[0] = "WXP-HOME.*";
                OSs[1] = "WXP-PRO.*";
            }

            // Any input that matches no branch, including null, returns null rather than an empty
            // array.
            return OSs;
        }
    }
}
