using System;
using System.Globalization;
using System.Threading;
using Telrevex.XmlPackageProcessor;

namespace Tvsu.Gur
{
    /// <summary>
    /// The detection methods of DetectionMethodEvaluator that read BIOS, programs, files, disk, memory and language.
    /// </summary>
    public partial class DetectionMethodEvaluator
    {
        private const string DATE_FORMAT = "yyyy-MM-dd";

        private bool EvalAddRemovePrograms(IRule addRemovePrograms)
        {
            _AddRemoveProgramsElement element = (_AddRemoveProgramsElement)addRemovePrograms;
            return egatherDetectionMethods.EvalAddRemovePrograms(element.Id);
        }

        private bool EvalBios(IRule bios)
        {
            _BiosElement element = (_BiosElement)bios;
            return egatherDetectionMethods.EvalBiosByLevel(element.Level);
        }

        private bool EvalBiosDate(IRule biosDate)
        {
            _BiosDateElement element = (_BiosDateElement)biosDate;
            return egatherDetectionMethods.EvalBiosDate(ToDateStrings(element.Date));
        }

        private bool EvalEmbeddedControllerVersion(IRule embeddedControllerVersion)
        {
            _EmbeddedControllerVersionElement element = (_EmbeddedControllerVersionElement)embeddedControllerVersion;
            if (element.Level != null)
            {
                return egatherDetectionMethods.EvalEmbeddedControllerVersionByLevel(element.Level);
            }
            return egatherDetectionMethods.EvalEmbeddedControllerVersionByVersion(element.Version);
        }

        /// <summary>
        /// Runs the package's detection program, one at a time with the command launcher's requests.
        /// </summary>
        private bool EvalExternalDetection(IRule externalDetection)
        {
            _ExternalDetectionElement element = (_ExternalDetectionElement)externalDetection;
            bool owned = false;
            try
            {
                if (commandLauncherMutex == null)
                {
                    commandLauncherMutex = new Mutex(false, "TvsuCommandLauncher");
                }
                try
                {
                    owned = commandLauncherMutex.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                    owned = true;
                }
                return NoEgatherDetectionMethods.evalExternalDetection(element.Value, element.RC);
            }
            finally
            {
                if (owned)
                {
                    commandLauncherMutex.ReleaseMutex();
                }
            }
        }

        private bool EvalFileDate(IRule fileDate)
        {
            _FileDateElement element = (_FileDateElement)fileDate;
            int[] timeZones = null;
            if (element.TimeZone != null)
            {
                timeZones = Array.ConvertAll(element.TimeZone, zone => (int)zone);
            }
            return NoEgatherDetectionMethods.evalFileDate(element.File, element.OperatorDT, ToDateStrings(element.Date), timeZones);
        }

        private bool EvalFreeSpace(IRule freeSpace)
        {
            _FreeSpaceElement element = (_FreeSpaceElement)freeSpace;
            return NoEgatherDetectionMethods.evalFreeSpace(element.OperatorFS, element.DiskSpace);
        }

        private bool EvalMemDetect(IRule memDetect)
        {
            _MemDetectElement element = (_MemDetectElement)memDetect;
            return NoEgatherDetectionMethods.evalMemDetect(element.OperatorMD, element.Memory);
        }

        private bool EvalOsLang(IRule osLang)
        {
            _OSLangElement element = (_OSLangElement)osLang;
            return egatherDetectionMethods.EvalOsLangs(Array.ConvertAll(element.Langs, lang => lang.ToString()));
        }

        private bool EvalWindowsBuildVersion(IRule windowsBuildVersion)
        {
            _WindowsBuildVersionElement element = (_WindowsBuildVersionElement)windowsBuildVersion;
            if (element.Level != null)
            {
                return egatherDetectionMethods.EvalWindowsBuildVersionByLevel(element.Level);
            }
            return egatherDetectionMethods.EvalWindowsBuildVersionByVersion(element.Version);
        }

        private static string[] ToDateStrings(DateTime[] dates)
        {
            if (dates == null)
            {
                return new string[0];
            }
            return Array.ConvertAll(dates, date => date.ToString(DATE_FORMAT, CultureInfo.InvariantCulture));
        }
    }
}
