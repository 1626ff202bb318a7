using Brireria.Core.Device.Control.Power.Model;
using brireria.Core.Device.Model.Protocol;
using System;
using System.Collections.Generic;

namespace Brireria.Core.Device.Control.Power
{
    /// <summary>
    /// Power, relay and timed on/off settings. Most setters take a list and echo the same list type
    /// in the result, so one call can change several entries.
    /// </summary>
    public interface IPowerRepository
    {
        /// <summary>
        /// 获取电源模式
        /// </summary>
        /// <param name="onResult"></param>
        void GetPowerMode(Action<ResultData<PowerMode>> onResult);

        /// <summary>
        /// 设置电源模式
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="onResult"></param>
        void SetPowerMode(PowerMode mode,Action<ResultData<PowerMode>> onResult);

        /// <summary>
        /// 获取定时开关机
        /// </summary>
        /// <param name="onResult"></param>
        void GetRelayPowerInfo(Action<ResultData<RelayPowerInfo>> onResult);

        /// <summary>
        /// 设置功放备注名
        /// </summary>
        /// <param name="info"></param>
        /// <param name="onResult"></param>
        void SetRelayPowerLable(RelayPowerInfo info, Action<ResultData<RelayPowerInfo>> onResult);

        /// <summary>
        /// 设置功放配置
        /// </summary>
        /// <param name="info"></param>
        /// <param name="onResult"></param>
        void SetRelayPowerInfo(List<RelayPower> info,Action<ResultData<List<RelayPower>>> onResult);

        /// <summary>
        /// 获取 继电器的配置策略
        /// </summary>
        /// <param name="onResult"></param>
        void GetRelayPowerPolicy(Action<ResultData<RelayPowerPolicy>> onResult);

        /// <summary>
        /// 设置 继电器的配置策略
        /// </summary>
        /// <param name="policy"></param>
        /// <param name="onResult"></param>
        void SetRelayPowerPolicy(List<ConditionForRelay> policy, Action<ResultData<List<ConditionForRelay>>> onResult);

        /// <summary>
        /// 获取功能菜单延时开关机
        /// </summary>
        /// <param name="onResult"></param>
        void GetFunDelayTime(Action<ResultData<FunctionDelayTime>> onResult);

        /// <summary>
        /// 设置功能菜单延时开关机
        /// </summary>
        /// <param name="time"></param>
        /// <param name="onResult"></param>
        void SetFunDelayTime(FunctionDelayTime time, Action<ResultData<FunctionDelayTime>> onResult);

        /// <summary>
        /// 获取定时开关机
        /// </summary>
        /// <param name="onResult"></param>
        void GetFunpowerInfo(Action<ResultData<FunPowerInfo>> onResult);

        /// <summary>
        /// 设置定时开关机
        /// </summary>
        /// <param name="info"></param>
        /// <param name="onResult"></param>
        void SetFunpowerInfo(List<FunPowerDataForSet> info, Action<ResultData<List<FunPowerDataForSet>>> onResult);

        /// <summary>
        /// 修改定时配置的备注名称
        /// </summary>
        /// <param name="dataSet"></param>
        /// <param name="onResult"></param>
        void SetFunPowerLable(List<FunPowerLableSet> dataSet, Action<ResultData<List<FunPowerLableSet>>> onResult);

        /// <summary>
        /// 设置定时配置
        /// </summary>
        /// <param name="dataSet"></param>
        /// <param name="onResult"></param>
        void SetFunPowerInfoByPowerIndex(List<FunPowerInfoSet> dataSet, Action<ResultData<List<FunPowerInfoSet>>> onResult);

        /// <summary>
        /// 获取 LCT 定时配置
        /// </summary>
        void GetFunPowerInfoFromLCT(Action<ResultData<FunPowerInfoForLCT>> onResult);

        /// <summary>
        /// 修改LCT数控器 设置备注名称
        /// </summary>
        /// <param name="info"></param>
        /// <param name="onResult"></param>
        void SetFunPowerLable(FunPowerInfoForLCT info, Action<ResultData<FunPowerInfoForLCT>> onResult);

        /// <summary>
        /// 获取数控器配置策略
        /// </summary>
        /// <param name="onResult"></param>
        void GetFunpowerPolicy(Action<ResultData<FunPowerPolicy>> onResult);

        /// <summary>
        /// 设置数控器配置策略
        /// </summary>
        /// <param name="policy"></param>
        /// <param name="onResult"></param>
        void SetFunPowerPolicy(List<FunPowerCondition> policy, Action<ResultData<List<FunPowerCondition>>> onResult);

        /// <summary>
        /// 获取os自动生成功率配置
        /// </summary>
        /// <param name="onResult"></param>
        void GetPowerLabelConfigPolicy(Action<ResultData<PowerLabelConfigPolicy>> onResult);

        /// <summary>
        /// 设置os自动生成功率配置
        /// </summary>
        /// <param name="policy"></param>
        /// <param name="onResult"></param>
        void SetPowerLabelConfigPolicy(PowerLabelConfigPolicy policy, Action<ResultData<PowerLabelConfigPolicy>> onResult);
    }
}
