// Stand-in for the native media library behind CbbOfSpecMedia (probing, over-spec rules,
// transcoding, splitting and merging of videos), which is not available here. Every media call
// answers at once with NotAvailable, so the callers take their own fallbacks (for the over-spec
// rules: the local 1920x1080 check); cancelling succeeds.
using System;

namespace Brireria.Base.Overspec
{
    /// <summary>
    /// Result callback of the media library: a code (0 success) and a UTF-8 text.
    /// </summary>
    public delegate void CbbCallback(int code, IntPtr data);

    public class CbbOfSpecMedia
    {
        /// <summary>
        /// Code of a call the stand-in cannot carry out.
        /// </summary>
        public const int NotAvailable = -1;

        public static CbbOfSpecMedia Instance { get; } = new();

        public void nGetSpecMediaInfoParseExp(string filePath, CbbCallback callback) => NotSupported(callback);

        public void nOverSpecProgramRulingExp(string programJson, CbbCallback callback) => NotSupported(callback);

        public void nSpecMediaTranscodingExp(string mediaInfoJson, CbbCallback callback) => NotSupported(callback);

        public void nCheckSplitVideoMediaInfo(string requestJson, CbbCallback callback) => NotSupported(callback);

        public void nCalcSplitVideoInfoExp(string requestJson, CbbCallback callback) => NotSupported(callback);

        public void nSplitVideoByInfoExp(string inputPath, string outputDir, string splitInfoJson, CbbCallback callback) => NotSupported(callback);

        public void nMergeVideosByInfoExp(string segmentsJson, string outputPath, CbbCallback callback) => NotSupported(callback);

        public void nCancelMediaTranscoding(bool cancel, CbbCallback callback) => callback?.Invoke(0, IntPtr.Zero);

        private static void NotSupported(CbbCallback callback) => callback?.Invoke(NotAvailable, IntPtr.Zero);
    }
}
