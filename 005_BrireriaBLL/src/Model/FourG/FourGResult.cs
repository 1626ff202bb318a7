/*
 * Result shapes for a 4G info query, told apart by runtime type: an empty abstract base, a result
 * holding only module info, and one that adds configuration info and a flag on top of it.
 */
using Brireria.Core.Device.Model.FourG;

namespace Brireria.Bll.Model.FourG
{
    public abstract class GetFourGInfoBaseResult
    {
    }

    public class SimCardNotRecognizedResult : GetFourGInfoBaseResult
    {
        public SimCardNotRecognizedResult(MobileNetworkModuleInfo mobileNetworkModuleInfo)
        {
            MobileNetworkModuleInfo = mobileNetworkModuleInfo;
        }

        public MobileNetworkModuleInfo MobileNetworkModuleInfo { get; set; }
    }

    /// <summary>
    /// Because this inherits the module-only result, an is-SimCardNotRecognizedResult check also
    /// matches it, so callers must test for AllInfoResult first.
    /// </summary>
    public class AllInfoResult : SimCardNotRecognizedResult
    {
        public AllInfoResult(MobileNetworkModuleInfo moduleInfo, MobileNetworkConfigInfo mobileNetworkConfigInfo, bool isEntitySim)
            :base(moduleInfo)
        {
            MobileNetworkConfigInfo = mobileNetworkConfigInfo;
            IsEntitySim = isEntitySim;
        }

        public MobileNetworkConfigInfo MobileNetworkConfigInfo { get; set; }

        public bool IsEntitySim { get; set; }
    }
}
