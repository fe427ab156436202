// Stand-in for the host's shared resource strings. AffxResource holds every string; the name
// IxmelorResource reaches the same constants.
namespace Utilities
{
    public class AffxResource
    {
        protected AffxResource()
        {
        }

        public const string TotalRecords = "Total records: {0}";
        public const string LogFormat = "{0}: {1}\nSource: {2}\nStack trace: {3}";
        public const string LogFormat2 = "{0}: {1}";
        public const string RefModelExt = ".REF_MODEL";
        public const string CelFileExt = ".CEL";
        public const string ARRSearchPattern = "*.ARR";
        public const string WFDot = ".";
        public const string UserSettingsAlleleFreqFileKey = "AlleleFrequencyFile";
        public const string UserSettingReferenceModelFileKey = "ReferenceModelFile";
        public const string UserSettingCytoRegionsFileKey = "CytoRegionsFile";
        public const string UserSettingOverlapMapFileKey = "OverlapMapFile";
    }

    public class IxmelorResource : AffxResource
    {
    }
}
