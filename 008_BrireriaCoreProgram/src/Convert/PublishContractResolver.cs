using Newtonsoft.Json.Serialization;

namespace Brireria.Core.Program.Convert;

/// <summary>
/// Names properties of the files sent to the terminal in camel case ("sceneItems"); names given by
/// JsonProperty stay as written.
/// </summary>
public class PublishContractResolver : DefaultContractResolver
{
    public PublishContractResolver()
    {
        NamingStrategy = new CamelCaseNamingStrategy { ProcessDictionaryKeys = false, OverrideSpecifiedNames = false };
    }
}
