namespace Brireria.Core.Program.ProgramCheck.Models
{
    /// <summary>
    /// One kind of publish error on a page, with every widget it was found in.
    /// </summary>
    public class ErrorContent
    {
        public PublishErrorType PublishErrorType { get; set; }

        /// <summary>The page the error belongs to.</summary>
        public PageErrorData PageErrorData { get; set; }

        public List<SingleErrorData> ErrorDataLists { get; set; } = new();
    }
}
