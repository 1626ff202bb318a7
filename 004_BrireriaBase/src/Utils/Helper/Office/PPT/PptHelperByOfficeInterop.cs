namespace Brireria.Base.Utils.Helper.Office.PPT
{
    /// <summary>
    /// The same slide export as PptHelperByWps, through Microsoft PowerPoint's automation.
    /// </summary>
    public class PptHelperByOfficeInterop : PptHelperByWps
    {
        protected override string ProgId => "PowerPoint.Application";
    }
}
