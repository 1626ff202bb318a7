/*
 * Two platform kinds: ThirdPartPlantform has the value 0 and NovaPlanform the value 1.
 */
namespace Brireria.Core.Device.Model.Upgrade
{
    public enum PlantformType
    {
        ThirdPartPlantform,
        NovaPlanform
    }
}
