/*
 * Builds CloudAiCreationProperties for AI-creation tracking. The program name comes from the
 * caller's value, or failing that from a process-wide resolver delegate. A host registers the
 * resolver with SetProgramContext and removes it with ClearProgramContext. ResolveProgramName,
 * TryCreateProperties and CreateProperties all read that single static field, so every caller
 * shares the same context. The distinct id is read from CommonAppConfig.CloudUserInfo and stays
 * null when that object is null.
 */
using Config;
using Brireria.Base.TrackingPoint.Models.Properties;

namespace Brireria.Base.TrackingPoint.Helper
{
    /// <summary>
    /// AI 创作埋点工具类
    /// </summary>
    public static class AiCreationTrackingHelper
    {
        /// <summary>
        /// Shared by all callers. Null means no context is set, and the latest SetProgramContext
        /// call replaces any earlier resolver.
        /// </summary>
        private static Func<string>? _programNameResolver;

        /// <summary>
        /// 设置当前业务可用的节目名称获取器
        /// </summary>
        public static void SetProgramContext(Func<string>? programNameResolver)
        {
            _programNameResolver = programNameResolver;
        }

        /// <summary>
        /// 清理节目名称上下文
        /// </summary>
        public static void ClearProgramContext()
        {
            _programNameResolver = null;
        }

        /// <summary>
        /// 解析节目名称
        /// </summary>
        public static string ResolveProgramName(string? programNameFromHost)
        {
            if (!string.IsNullOrWhiteSpace(programNameFromHost))
            {
                return programNameFromHost;
            }

            // A non-blank host value wins. Otherwise the resolver's result is returned as is, even
            // if blank, and a missing resolver or a null result gives an empty string.
            return _programNameResolver?.Invoke() ?? string.Empty;
        }

        /// <summary>
        /// 创建 AI 创作埋点属性
        /// </summary>
        /// <param name="programName">节目名称</param>
        /// <param name="value">埋点 value</param>
        /// <param name="requireProgramName">true：无法获取节目名称时返回 null；false：按空字符串上报</param>
        public static CloudAiCreationProperties? TryCreateProperties(
            string? programName = null,
            string? value = null,
            bool requireProgramName = true)
        {
            var fullProgramName = ResolveProgramName(programName);
            // Example: the host passes "  " and no resolver is set, so the name is empty and the
            // default call returns null instead of an object.
            if (requireProgramName && string.IsNullOrWhiteSpace(fullProgramName))
            {
                return null;
            }

            return new CloudAiCreationProperties
            {
                DistinctId = CommonAppConfig.CloudUserInfo?.DistinctId,
                ProgramName = fullProgramName,
                Value = value ?? string.Empty
            };
        }

        /// <summary>
        /// 创建 AI 创作埋点属性（缺失节目名称将上报空字符串）
        /// </summary>
        public static CloudAiCreationProperties CreateProperties(string? programName = null, string? value = null)
        {
            // Value falls back to an empty string, matching the object built in
            // TryCreateProperties.
            return TryCreateProperties(programName, value, requireProgramName: false) ?? new CloudAiCreationProperties
            {
                DistinctId = CommonAppConfig.CloudUserInfo?.DistinctId,
                ProgramName = string.Empty,
                Value = value ?? string.Empty
            };
        }
    }
}
