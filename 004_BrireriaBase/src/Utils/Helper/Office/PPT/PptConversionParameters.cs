namespace Brireria.Base.Utils.Helper.Office.PPT
{
    /// <summary>
    /// Slide conversion settings: slides are exported at the presentation's own size.
    /// </summary>
    public class PptConversionParameters : IOfficeConversionParameters
    {
    }
}
