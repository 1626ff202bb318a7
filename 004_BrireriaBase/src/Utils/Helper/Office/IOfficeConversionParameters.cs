namespace Brireria.Base.Utils.Helper.Office
{
    /// <summary>
    /// Conversion settings handed to an IOfficeHelper; each helper checks for its own parameter
    /// type (WordConversionParameters, ExcelConversionParameters, PptConversionParameters).
    /// </summary>
    public interface IOfficeConversionParameters
    {
    }
}
