/*
 * Permission strings compared against entries of a cloud user's AuthList.
 */
namespace Config.Models
{
    public static class CloudUserAuthNames
    {
        public const string AiCreate = "aigc_generateImage";
    }
}
