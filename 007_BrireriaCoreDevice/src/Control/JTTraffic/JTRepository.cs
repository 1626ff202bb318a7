/*
 * Sends JT traffic commands to one device and turns the replies into typed results for callers.
 * Each request is a JTData whose TrafficData starts with a command byte. It goes out through
 * GetJTData or GetJTudpData, and the reply callback checks SuccessData and the expected first
 * reply byte before decoding the bytes after it. Results reach the caller only through the
 * onResult callback, either via SetResultInvoke or as a new ResultData that copies Sn and
 * OriginalMessage from the raw reply. Setting program content chains three requests, each started
 * from the previous reply's callback. The log-socket commands run on a pool task, try a direct UDP
 * send to the device first, and fall back to the gateway path.
 */
using Newtonsoft.Json;
using brireria.Core.Device.Model.Device;
using Brireria.Core.Device.Model.JTTraffic;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;
using System.Text;
using Brireria.Base.Log;

namespace Brireria.Core.Device.Control.JTTraffic
{
    /// <summary>
    /// Holds no fields of its own; every command targets the DeviceModel given to the base
    /// constructor, and every outcome, including failures detected in reply callbacks, is delivered
    /// through onResult rather than returned.
    /// </summary>
    public class JTRepository : JtBaseRepository, IJTRepository
    {
        /// <summary>
        /// The deviceModel passed here later supplies the download target for partial content and
        /// the IpAddress and TrafficPort used by the direct UDP log commands.
        /// </summary>
        public JTRepository(DeviceModel deviceModel) : base(deviceModel)
        {
        }

        #region 下载内容

        /// <summary>
        /// 获取文件列表，下载次数有限(5次)，切换就会消耗一次次数
        /// </summary>
        /// <param name="jtFileNameType">JT文件名类型</param>
        /// <param name="onResult">返回结果</param>
        public void GetFileNameList(JtFileType jtFileNameType, Action<ResultData<JtFileInfo>> onResult)
        {
            // The file type is the only payload byte; the reply is accepted only when its first
            // traffic byte repeats the GetFileNameList code.
            var tData = new JTData(InstructionCode.GetFileNameList, null, [(byte)jtFileNameType]);
            GetJTData(tData, res =>
            {
                JTData jr = res.Data!;
                if (jr != null && SuccessData(res, jr) && jr.TrafficData[0] == (byte)InstructionCode.GetFileNameList)
                {
                    try
                    {
                        // Drops the leading command byte; the remaining bytes are read as UTF-8
                        // JSON text for a string array, e.g. the payload ["a.lst"] gives FileNames
                        // = { "a.lst" }, and a JSON null gives an empty array.
                        byte[] trafficData = new byte[jr.TrafficData.Length - 1];
                        Array.Copy(jr.TrafficData, 1, trafficData, 0, trafficData.Length);
                        var jsonData = Encoding.UTF8.GetString(trafficData);
                        JtFileInfo info = new()
                        {
                            FileNames = JsonConvert.DeserializeObject<string[]>(jsonData) ?? [],
                            IsSuccess = true
                        };
                        SetResultInvoke(res, onResult, info);
                    }
                    catch
                    {
                        // A malformed JSON payload lands here and is reported as a null result
                        // instead of escaping from the reply callback.
                        SetResultInvoke(res, onResult, null);
                    }
                }
                else
                {
                    // Covers a missing reply, a failed SuccessData check, or a reply answering a
                    // different command.
                    SetResultInvoke(res, onResult, null);
                }
            });
        }
        /// <summary>
        /// 获得局部下载的部分数据
        /// </summary>
        /// <param name="index"></param>
        /// <param name="action"></param>
        public void GetPartialUpdateContent(int index, Action<byte[]> action)
        {
            // The URL is DOWNLOAD_URL with the index appended as text, e.g. index 3 requests
            // DOWNLOAD_URL + "3"; the downloaded bytes go straight to action without any checks
            // here.
            GatewayProtocol.Instance.DownloadBytesAsync(DeviceModel, $"{DOWNLOAD_URL}{index}", action);
        }

        public void RemovePartialUpdate(int index, Action<ResultData<bool>> onResult)
        {
            // Removal and sending share PartialUpdate and differ only in the operation type and
            // whether a payload is passed.
            PartialUpdate(index, PartialUpdateOperationType.Remove, onResult);
        }

        public void SendPartialUpdate(int index, byte[] palyData, Action<ResultData<bool>> onResult)
        {
            // The payload bytes are handed on as given; this method does not check them.
            PartialUpdate(index, PartialUpdateOperationType.Send, onResult, palyData);
        }
        #endregion

        #region TextBoxInfo 文本框信息
        /// <summary>
        /// 获取文本信息
        /// </summary>
        /// <returns></returns>
        public void GetTextBoxInfo(Action<ResultData<TextBoxInfo>> onResult)
        {
            // One-byte query with command 230; the reply must start with the same byte.
            var tData = new JTData()
            {
                TrafficData = new byte[1]
            };
            tData.TrafficData[0] = 230;
            GetJTData(tData, res =>
            {
                JTData jr = res.Data!;
                if (jr != null &&
                    SuccessData(res, jr) &&
                    jr.TrafficData[0] == 230)
                {
                    // BitConverter.ToString writes the bytes as dash-separated hex, e.g.
                    // E6-01-00-01.
                    NLogHelper.LogDebug("Get TextBoxInfo Success：" + BitConverter.ToString(res.Data.TrafficData));

                    // Rewraps the reply as ResultData<TextBoxInfo>, keeping its code, Sn and
                    // original message so callers can match it to the request.
                    var newRes = new ResultData<TextBoxInfo>(res.Code)
                    {
                        Sn = res.Sn,
                        OriginalMessage = res.OriginalMessage,
                    };
                    // Everything after the command byte is given to TextBoxInfo.ByteArrayToObject,
                    // so the decoder never sees the 230.
                    byte[] trafficData = new byte[jr.TrafficData.Length - 1];
                    Array.Copy(jr.TrafficData, 1, trafficData, 0, trafficData.Length);
                    newRes.Data = TextBoxInfo.ByteArrayToObject(trafficData);
                    onResult?.Invoke(newRes);
                }
                else
                {
                    NLogHelper.LogDebug("Get TextBoxInfo Error：" + res.Message);
                    // Every failed check is reported with DEVICE_RESPONSE_CODE_NOT_RECOGNIZED,
                    // whatever the code of the original reply.
                    var newRes = new ResultData<TextBoxInfo>(ErrorCodes.DEVICE_RESPONSE_CODE_NOT_RECOGNIZED)
                    {
                        Sn = res.Sn,
                        OriginalMessage = res.OriginalMessage,
                        Data = null,
                    };
                    onResult?.Invoke(newRes);
                }
            });
        }
        /// <summary>
        /// 设置文本信息
        /// </summary>
        /// <returns></returns>
        public void SetTextBoxInfo(TextBoxInfo textBoxInfo, Action<ResultData<TextBoxInfo>> onResult)
        {
            var tData = new JTData()
            {
                TrafficData = new byte[4]
            };
            // Frame is command 229 followed by three flags, 1 for true and 0 for false. For
            // example, anti-aliasing on, adaptation off and streaming on gives E5-01-00-01.
            tData.TrafficData[0] = 229;
            tData.TrafficData[1] = (byte)(textBoxInfo.IsTextAntiAliasing ? 1 : 0);
            tData.TrafficData[2] = (byte)(textBoxInfo.IsTextAdaptation ? 1 : 0);
            tData.TrafficData[3] = (byte)(textBoxInfo.IsStreamingPlayback ? 1 : 0);

            NLogHelper.LogDebug("Set TextBoxInfo" + BitConverter.ToString(tData.TrafficData));

            GetJTData(tData, res =>
            {
                JTData jr = res.Data!;
                // Success needs a reply of exactly two bytes, 229 then 1; any other length or
                // status goes to the error branch.
                if (jr != null &&
                    SuccessData(res, jr) &&
                    jr.TrafficData[0] == 229 &&
                    jr.TrafficData.Length == 2 &&
                    jr.TrafficData[1] == 1)
                {
                    NLogHelper.LogDebug("Set TextBoxInfo Success：" + BitConverter.ToString(res.Data.TrafficData));

                    // On success only the code, Sn and original message are returned; Data is not
                    // assigned here.
                    var newRes = new ResultData<TextBoxInfo>(res.Code)
                    {
                        Sn = res.Sn,
                        OriginalMessage = res.OriginalMessage,
                    };
                    byte[] trafficData = new byte[jr.TrafficData.Length - 1];
                    Array.Copy(jr.TrafficData, 1, trafficData, 0, trafficData.Length);
                    onResult?.Invoke(newRes);
                }
                else
                {
                    NLogHelper.LogDebug("Set TextBoxInfo Error：" + res.Message);
                    var newRes = new ResultData<TextBoxInfo>(ErrorCodes.DEVICE_RESPONSE_CODE_NOT_RECOGNIZED)
                    {
                        Sn = res.Sn,
                        OriginalMessage = res.OriginalMessage,
                        Data = null,
                    };
                    onResult?.Invoke(newRes);
                }
            });
        }
        #endregion

        #region VirtualConnection 虚拟连接信息
        /// <summary>
        /// 获取虚拟链接信息
        /// </summary>
        /// <returns></returns>
        public void GetVirtualConnection(Action<ResultData<VirtualConnection>> onResult)
        {
            var tData = new JTData()
            {
                TrafficData = new byte[1]
            };
            // One-byte query with command 211; the reply must start with 211 and the rest is
            // decoded by VirtualConnection.ByteArrayToObject.
            tData.TrafficData[0] = 211;


            GetJTData(tData, res =>
            {
                JTData jr = res.Data!;
                if (jr != null &&
                    SuccessData(res, jr) &&
                    jr.TrafficData[0] == 211)
                {
                    NLogHelper.LogDebug("GetVirtualConnection Success：" + BitConverter.ToString(res.Data.TrafficData));

                    var newRes = new ResultData<VirtualConnection>(res.Code)
                    {
                        Sn = res.Sn,
                        OriginalMessage = res.OriginalMessage,
                    };
                    byte[] trafficData = new byte[jr.TrafficData.Length - 1];
                    Array.Copy(jr.TrafficData, 1, trafficData, 0, trafficData.Length);
                    newRes.Data = VirtualConnection.ByteArrayToObject(trafficData);
                    onResult?.Invoke(newRes);
                }
                else
                {
                    NLogHelper.LogDebug("GetVirtualConnection Error：" + res.Message);
                    var newRes = new ResultData<VirtualConnection>(ErrorCodes.DEVICE_RESPONSE_CODE_NOT_RECOGNIZED)
                    {
                        Sn = res.Sn,
                        OriginalMessage = res.OriginalMessage,
                        Data = null,
                    };
                    onResult?.Invoke(newRes);
                }
            });
        }
        /// <summary>
        /// 设置虚拟链接信息
        /// </summary>
        /// <returns></returns>
        public void SetVirtualConnection(VirtualConnection virtualConnection, Action<ResultData<VirtualConnection>> onResult)
        {
            var tData = new JTData()
            {
                TrafficData = new byte[5]
            };
            // Frame is command 243, the on/off flag, TimeThreshold as two bytes with the low byte
            // first, then PlayProgramNumber.
            tData.TrafficData[0] = 243;
            tData.TrafficData[1] = (byte)(virtualConnection.IsVirtualConnection ? 1 : 0);
            // Little-endian split: a TimeThreshold of 300 (0x012C) is written as 0x2C then 0x01;
            // bits above 16 are dropped.
            tData.TrafficData[2] = (byte)(virtualConnection.TimeThreshold & 0xFF);
            tData.TrafficData[3] = (byte)(virtualConnection.TimeThreshold >> 8 & 0xFF);
            // Only the low 8 bits are kept, e.g. program number 257 is sent as 1.
            tData.TrafficData[4] = (byte)(virtualConnection.PlayProgramNumber);

            NLogHelper.LogDebug("Set VirtualConnection" + BitConverter.ToString(tData.TrafficData));

            GetJTData(tData, res =>
            {
                JTData jr = res.Data!;
                // The accepted reply is exactly two bytes, 244 then 1, which is not the 243 the
                // request started with.
                if (jr != null &&
                    SuccessData(res, jr) &&
                    jr.TrafficData[0] == 244 &&
                    jr.TrafficData.Length == 2 &&
                    jr.TrafficData[1] == 1)
                {
                    NLogHelper.LogDebug("Success：" + BitConverter.ToString(res.Data.TrafficData));

                    var newRes = new ResultData<VirtualConnection>(res.Code)
                    {
                        Sn = res.Sn,
                        OriginalMessage = res.OriginalMessage,
                    };
                    onResult?.Invoke(newRes);
                }
                else
                {
                    NLogHelper.LogDebug("Error：" + res.Message);
                    var newRes = new ResultData<VirtualConnection>(ErrorCodes.DEVICE_RESPONSE_CODE_NOT_RECOGNIZED)
                    {
                        Sn = res.Sn,
                        OriginalMessage = res.OriginalMessage,
                        Data = null,
                    };
                    onResult?.Invoke(newRes);
                }
            });
        }
        #endregion
        #region SwitchingProtocol 传输协议
        /// <summary>
        /// 获取传输协议
        /// </summary>
        /// <returns></returns>
        public void GetSwitchingProtocol(Action<ResultData<SwitchingProtocol>> onResult)
        {
            var tData = new JTData()
            {
                TrafficData = new byte[1]
            };
            // Query 6 goes through GetJTudpData rather than GetJTData, and the answer is
            // recognised by first byte 7.
            tData.TrafficData[0] = 6;

            GetJTudpData(tData, res =>
            {
                JTData jr = res.Data!;
                if (jr != null &&
                    SuccessData(res, jr) &&
                    jr.TrafficData[0] == 7)
                {
                    NLogHelper.LogDebug("Success：" + BitConverter.ToString(res.Data.TrafficData));
                    // The protocol value is taken from the second reply byte; reply length is only
                    // checked through SuccessData.
                    var newRes = new ResultData<SwitchingProtocol>(res.Code)
                    {
                        Sn = res.Sn,
                        OriginalMessage = res.OriginalMessage,
                        Data = new SwitchingProtocol()
                        {
                            Protocol = jr.TrafficData[1]
                        }
                    };
                    onResult?.Invoke(newRes);
                }
                else
                {
                    NLogHelper.LogDebug("Error：" + res.Message);
                    var newRes = new ResultData<SwitchingProtocol>(ErrorCodes.DEVICE_RESPONSE_CODE_NOT_RECOGNIZED)
                    {
                        Sn = res.Sn,
                        OriginalMessage = res.OriginalMessage,
                        Data = null,
                    };
                    onResult?.Invoke(newRes);
                }
            });
        }
        /// <summary>
        /// 设置传输协议
        /// </summary>
        /// <returns></returns>
        public void SetSwitchingProtocol(SwitchingProtocol switchingProtocol, Action<ResultData<SwitchingProtocol>> onResult)
        {
            var tData = new JTData()
            {
                TrafficData = new byte[2]
            };
            // Frame is command 4 and the protocol as one byte; success needs the two-byte reply 5,
            // 1.
            tData.TrafficData[0] = 4;
            tData.TrafficData[1] = (byte)switchingProtocol.Protocol;

            NLogHelper.LogDebug("Set SwitchingProtocol" + BitConverter.ToString(tData.TrafficData));

            GetJTudpData(tData, res =>
            {
                JTData jr = res.Data!;
                if (jr != null &&
                    SuccessData(res, jr) &&
                    jr.TrafficData[0] == 5 &&
                    jr.TrafficData.Length == 2 &&
                    jr.TrafficData[1] == 1)
                {
                    NLogHelper.LogDebug("Success：" + BitConverter.ToString(res.Data.TrafficData));
                    var newRes = new ResultData<SwitchingProtocol>(res.Code)
                    {
                        Sn = res.Sn,
                        OriginalMessage = res.OriginalMessage,
                    };
                    onResult?.Invoke(newRes);
                }
                else
                {
                    NLogHelper.LogDebug("Error：" + res.Message);
                    var newRes = new ResultData<SwitchingProtocol>(ErrorCodes.DEVICE_RESPONSE_CODE_NOT_RECOGNIZED)
                    {
                        Sn = res.Sn,
                        OriginalMessage = res.OriginalMessage,
                        Data = null,
                    };
                    onResult?.Invoke(newRes);
                }
            });
        }
        #endregion
        #region 加密管理
        /// <summary>
        /// 获取加密方式
        /// </summary>
        /// <returns></returns>
        public void GetEncryption(Action<ResultData<Encryption>> onResult)
        {
            var tData = new JTData()
            {
                TrafficData = new byte[4]
            };
            // Fixed four-byte query EF-0C-01-01; the reply must be exactly four bytes repeating
            // the first three, and the fourth carries the value.
            tData.TrafficData[0] = 0xEF;
            tData.TrafficData[1] = 12;
            tData.TrafficData[2] = 1;
            tData.TrafficData[3] = 1;

            GetJTData(tData, res =>
            {
                JTData jr = res.Data!;
                if (jr != null &&
                    SuccessData(res, jr) &&
                    jr.TrafficData.Length == 4 &&
                    jr.TrafficData[0] == 0xEF &&
                    jr.TrafficData[1] == 12 &&
                    jr.TrafficData[2] == 1)
                {
                    NLogHelper.LogDebug("Success：" + BitConverter.ToString(res.Data.TrafficData));
                    var newRes = new ResultData<Encryption>(res.Code)
                    {
                        Sn = res.Sn,
                        OriginalMessage = res.OriginalMessage,
                    };

                    var encryData = jr.TrafficData[3];

                    // Device values above 1 are lowered by one before being stored, so 0 stays 0,
                    // 1 and 2 both become 1, and 3 becomes 2.
                    if (encryData > 1) encryData--;

                    newRes.Data = new Encryption() { Encry = encryData };

                    onResult?.Invoke(newRes);
                }
                else
                {
                    NLogHelper.LogDebug("Error：" + res.Message);
                    var newRes = new ResultData<Encryption>(ErrorCodes.DEVICE_RESPONSE_CODE_NOT_RECOGNIZED)
                    {
                        Sn = res.Sn,
                        OriginalMessage = res.OriginalMessage,
                        Data = null,
                    };
                    onResult?.Invoke(newRes);
                }
            });
        }

        /// <summary>
        /// 设置加密方式
        /// </summary>
        /// <returns></returns>
        public void SetEncryption(Encryption encryption, Action<ResultData<Encryption>> onResult)
        {
            // Frame layout is 0x70, the Encry value, a zero byte, the password's UTF-8 bytes if
            // any, 0x91 0x21, eight new-key bytes, 0x91 0x21, and eight old-key bytes.
            var sData = new List<byte>(3)
            {
                0x70,
                (byte)encryption.Encry,
                0
            };
            // With no password nothing is added here, so the frame is 23 bytes. A two-byte
            // password makes it 25, since the bytes added are 3 + 2 + 2 + 8 + 2 + 8.
            if (!string.IsNullOrEmpty(encryption.Password))
                sData.AddRange(Encoding.UTF8.GetBytes(encryption.Password));
            sData.Add(0x91);
            sData.Add(0x21);

            var newKey = string.IsNullOrEmpty(encryption.PasswordKey) ? []
                : Encoding.UTF8.GetBytes(encryption.PasswordKey);
            // Each key is fitted to exactly eight bytes: shorter keys are zero-padded, e.g. "k"
            // becomes 6B followed by seven zeros, and longer ones keep only their first eight
            // UTF-8 bytes, not characters.
            var tempKey8 = new byte[8];
            if (newKey.Length < 8) newKey.CopyTo(tempKey8, 0);
            else Array.Copy(newKey, tempKey8, 8);
            sData.AddRange(tempKey8);

            sData.Add(0x91);
            sData.Add(0x21);

            var oldKey = string.IsNullOrEmpty(encryption.OldPasswordKey) ? []
                : Encoding.UTF8.GetBytes(encryption.OldPasswordKey);
            // The old key is fitted the same way; an empty or null OldPasswordKey sends eight zero
            // bytes.
            var tempOldKey8 = new byte[8];
            if (oldKey.Length < 8) oldKey.CopyTo(tempOldKey8, 0);
            else Array.Copy(oldKey, tempOldKey8, 8);
            sData.AddRange(tempOldKey8);

            var tData = new JTData()
            {
                TrafficData = [.. sData]
            };

            GetJTData(tData, res =>
            {
                JTData jr = res.Data!;
                // Success needs the two-byte reply 0x71, 1.
                if (jr != null &&
                    SuccessData(res, jr) &&
                    jr.TrafficData.Length == 2 &&
                    jr.TrafficData[0] == 0x71 &&
                    jr.TrafficData[1] == 1)
                {
                    NLogHelper.LogDebug("Success：" + BitConverter.ToString(res.Data.TrafficData));
                    var newRes = new ResultData<Encryption>(res.Code)
                    {
                        Sn = res.Sn,
                        OriginalMessage = res.OriginalMessage,
                    };
                    onResult?.Invoke(newRes);
                }
                else
                {
                    NLogHelper.LogDebug("Error：" + res.Message);
                    // On failure Data still carries the reply's second byte as Encry, or 0 when
                    // there is no reply data.
                    var newRes = new ResultData<Encryption>(ErrorCodes.DEVICE_RESPONSE_CODE_NOT_RECOGNIZED)
                    {
                        Sn = res.Sn,
                        OriginalMessage = res.OriginalMessage,
                        Data = new Encryption() { Encry = res.Data?.TrafficData?[1] ?? 0 },
                    };
                    onResult?.Invoke(newRes);
                }
            });
        }

        #endregion

        #region 公共SDK
        /// <summary>
        /// 获取公共SDK配置
        /// </summary>
        /// <returns></returns>
        public void GetPublicSDK(Action<ResultData<PublicSdk>> onResult)
        {
            var tData = new JTData()
            {
                TrafficData = new byte[1]
            };
            // Query 2 goes through GetJTudpData; the answer starts with 3, and the bytes after it
            // are given to PublicSdk.ByteArrayToObject.
            tData.TrafficData[0] = 2;

            GetJTudpData(tData, res =>
            {

                JTData jr = res.Data!;
                if (jr != null &&
                    SuccessData(res, jr) &&
                    jr.TrafficData[0] == 3)
                {
                    NLogHelper.LogDebug("Success：" + BitConverter.ToString(res.Data.TrafficData));
                    var newRes = new ResultData<PublicSdk>(res.Code)
                    {
                        Sn = res.Sn,
                        OriginalMessage = res.OriginalMessage,
                    };
                    byte[] trafficData = new byte[jr.TrafficData.Length - 1];
                    Array.Copy(jr.TrafficData, 1, trafficData, 0, trafficData.Length);
                    newRes.Data = PublicSdk.ByteArrayToObject(trafficData);
                    onResult?.Invoke(newRes);
                }
                else
                {
                    NLogHelper.LogDebug("Error：" + res.Message);
                    var newRes = new ResultData<PublicSdk>(ErrorCodes.DEVICE_RESPONSE_CODE_NOT_RECOGNIZED)
                    {
                        Sn = res.Sn,
                        OriginalMessage = res.OriginalMessage,
                        Data = null,
                    };
                    onResult?.Invoke(newRes);
                }
            });
        }
        /// <summary>
        /// 设置公共SDK配置
        /// </summary>
        /// <returns></returns>
        public void SetPublicSDK(PublicSdk encryption, Action<ResultData<PublicSdk>> onResult)
        {
            var tData = new JTData()
            {
                TrafficData = new byte[8]
            };

            tData.TrafficData[0] = 0;
            tData.TrafficData[1] = (byte)encryption.IsClient;

            // IP地址(4字节)
            byte[] ipBytes = System.Net.IPAddress.Parse(encryption.IP).GetAddressBytes();
            // An IPv6 address yields 16 bytes and takes the throw below. IPAddress.Parse already
            // throws on malformed text. Either way the exception reaches the caller directly
            // before anything is sent, not through onResult.
            if (ipBytes.Length == 4)
            {
                tData.TrafficData[2] = ipBytes[0];
                tData.TrafficData[3] = ipBytes[1];
                tData.TrafficData[4] = ipBytes[2];
                tData.TrafficData[5] = ipBytes[3];
            }
            else
            {
                throw new ArgumentException("Invalid IP address format");
            }

            // 端口(2字节,低字节在前)
            tData.TrafficData[6] = (byte)(encryption.Port & 0xFF);
            // High byte of the port; 8080 is 0x1F90, so the bytes are 0x90 then 0x1F.
            tData.TrafficData[7] = (byte)((encryption.Port >> 8) & 0xFF);

            GetJTudpData(tData, res =>
            {
                JTData jr = res.Data!;
                // Success needs the two-byte reply 1, 1.
                if (jr != null &&
                    SuccessData(res, jr) &&
                    jr.TrafficData.Length == 2 &&
                    jr.TrafficData[0] == 1 &&
                    jr.TrafficData[1] == 1)
                {
                    NLogHelper.LogDebug("Success：" + BitConverter.ToString(res.Data.TrafficData));
                    var newRes = new ResultData<PublicSdk>(res.Code)
                    {
                        Sn = res.Sn,
                        OriginalMessage = res.OriginalMessage,
                    };
                    onResult?.Invoke(newRes);
                }
                else
                {
                    NLogHelper.LogDebug("Error：" + res.Message);
                    // Unlike the other setters, this failure result does not set Data explicitly.
                    var newRes = new ResultData<PublicSdk>(ErrorCodes.DEVICE_RESPONSE_CODE_NOT_RECOGNIZED)
                    {
                        Sn = res.Sn,
                        OriginalMessage = res.OriginalMessage,
                    };
                    onResult?.Invoke(newRes);
                }
            });
        }

        #endregion

        #region 节目内容
        /// <summary>
        /// 获取播放节目
        /// </summary>
        /// <param name="onResult">返回结果</param>
        public void GetAllProgramContent(Action<ResultData<DeviceNowPlayItem>> onResult)
        {
            // Query with an empty payload; the extra argument 2 passed to SuccessData applies only
            // to this reply check.
            var tData = new JTData(InstructionCode.AllPlayIngContent, null, []);
            GetJTData(tData, res =>
            {
                JTData jr = res.Data!;
                if (jr != null && SuccessData(res, jr, 2) && jr.TrafficData[0] == (byte)InstructionCode.AllPlayIngContent)
                {
                    // The second reply byte is the play id and the rest is UTF-8 text. For
                    // example, the reply bytes code, 5, 'h', 'i' give PlayId 5 and Content "hi".
                    DeviceNowPlayItem node = new()
                    {
                        PlayId = jr.TrafficData[1],
                        Content = Encoding.UTF8.GetString(jr.TrafficData, 2, jr.TrafficData.Length - 2),
                    };
                    SetResultInvoke(res, onResult, node);
                }
                else
                {
                    SetResultInvoke(res, onResult, null);
                }
            });
        }

        /// <summary>
        /// 获取当前节目内容
        /// </summary>
        /// <param name="onResult">返回结果</param>
        public void GetCurProgramContent(Action<ResultData<DeviceNowPlayItem>> onResult)
        {
            var tData = new JTData()
            {
                TrafficData = new byte[1]
            };
            // Query 45; the answer is recognised by first byte 46, not by repeating 45.
            tData.TrafficData[0] = 45;
            GetJTData(tData, res =>
            {
                JTData jr = res.Data!;
                if (jr != null &&
                    SuccessData(res, jr) &&
                    jr.TrafficData[0] == 46)
                {
                    try
                    {
                        // Byte 1 equal to 1 means open, byte 3 is the play id, byte 2 is not read,
                        // and text starts at byte 4.
                        var dtype = new DeviceNowPlayItem()
                        {
                            IsOpen = jr.TrafficData[1] == 1,
                            PlayId = jr.TrafficData[3],
                            Content = Encoding.UTF8.GetString(jr.TrafficData, 4, jr.TrafficData.Length - 4)
                        };
                        SetResultInvoke(res, onResult, dtype);
                    }
                    catch
                    {
                        // A reply shorter than four bytes makes the indexing or GetString throw,
                        // and it is reported here as a null result.
                        SetResultInvoke(res, onResult, null);
                    }
                }
                else
                {
                    SetResultInvoke(res, onResult, null);
                }
            });
        }

        /// <summary>
        /// Runs three requests in strict order: set the list name, send the content, then send the
        /// play list. Each step starts only after the previous one reports status 1, and the first
        /// failure ends the chain with false and that step's result.
        /// </summary>
        public void SetProgramContent(int id, string content, Action<ResultData<bool>> onResult)
        {
            // The id is zero-padded to at least three digits, so 7 gives "play007.lst" and 1234
            // gives "play1234.lst".
            string playLstName = $"play{id:000}.lst";
            var sendData = new JTData(InstructionCode.SetPlayProgramName, Encoding.UTF8.GetBytes(playLstName), [0xff, 0xff]);
            GetJTData(sendData, resInfo =>
            {
                JTData jr = resInfo.Data!;
                if (jr != null &&
                    SuccessData(resInfo, jr, 1) &&
                    jr.TrafficData[0] == (byte)InstructionCode.SetPlayProgramName &&
                    jr.TrafficData[1] == 1)
                {
                    // The content is sent as UTF-8 bytes with the fixed pair 1, 0 as the third
                    // argument.
                    sendData = new JTData(InstructionCode.SetPlayProgramSend, Encoding.UTF8.GetBytes(content), [1, 0]);
                    GetJTData(sendData, res =>
                    {
                        JTData jr1 = res.Data!;
                        if (jr1 != null &&
                            SuccessData(res, jr1, 1) &&
                            jr1.TrafficData[0] == (byte)InstructionCode.SetPlayProgramSend &&
                            jr1.TrafficData[1] == 1)
                        {

                            // The final true or false comes from SetPlayListSend, so the caller
                            // hears nothing until all three replies arrive.
                            SetPlayListSend(id, onResult);
                        }
                        else
                        {
                            SetResultInvoke(res, onResult, false);
                        }
                    });
                }
                else
                {
                    SetResultInvoke(resInfo, onResult, false);
                }
            });
        }

        /// <summary>
        /// 发送播放列表
        /// </summary>
        /// <param name="id"></param>
        /// <param name="onResult"></param>
        private void SetPlayListSend(int id, Action<ResultData<bool>> onResult)
        {
            // The id is cast to one byte, so values above 255 wrap, e.g. 300 is sent as 44; a
            // reply of the same code followed by 1 counts as success.
            var delData = new JTData(InstructionCode.SetPlayListSend, null, [(byte)id]);
            GetJTData(delData, resInfo =>
            {
                JTData jr = resInfo.Data!;
                if (jr != null &&
                    SuccessData(resInfo, jr, 1) &&
                    jr.TrafficData[0] == (byte)InstructionCode.SetPlayListSend &&
                    jr.TrafficData[1] == 1)
                {
                    SetResultInvoke(resInfo, onResult, true);
                }
                else
                {
                    SetResultInvoke(resInfo, onResult, false);
                }
            });
        }

        /// <summary>
        /// 移除播放列表
        /// 执行远程删除所指定的播放列表
        /// </summary>
        /// <param name="id"></param>
        /// <param name="onResult"></param>
        public void RemovePlaylist(int id, Action<ResultData<bool>> onResult)
        {
            // Same one-byte id encoding as SetPlayListSend; the playlist counts as removed only
            // when the reply repeats the code with status 1.
            var tData = new JTData(InstructionCode.RemovePlaylist, null, [(byte)id]);
            GetJTData(tData, res =>
            {
                JTData jr = res.Data!;
                if (jr != null &&
                    SuccessData(res, jr) &&
                    jr.TrafficData[0] == (byte)InstructionCode.RemovePlaylist &&
                    jr.TrafficData[1] == 1)
                {
                    SetResultInvoke(res, onResult, true);
                }
                else
                {
                    SetResultInvoke(res, onResult, false);
                }
            });
        }

        #endregion

        #region 终端检修

        /// <summary>
        /// 发送启动日志Socket命令（UDP）
        /// 用于指示终端应用程序向指定的IP和端口发送日志数据
        /// </summary>
        /// <param name="serverIp">服务器IP地址</param>
        /// <param name="serverPort">服务器端口</param>
        /// <param name="onResult">回调函数</param>
        public void SendStartLogSocketCommand(string serverIp, int serverPort, Action<ResultData<bool>>? onResult = null)
            // The direct attempt waits for the terminal's answer, so it runs off the caller's thread.
            => Task.Run(() => SendStartLogSocket(serverIp, serverPort, onResult));

        /// <summary>
        /// A true result from the direct UDP attempt ends the method with success, so the gateway
        /// is used only when that call returns false.
        /// </summary>
        private void SendStartLogSocket(string serverIp, int serverPort, Action<ResultData<bool>>? onResult)
        {
            try
            {
                // 优先使用直接 UDP 通信（不经过网关）
                if (JtUdpProtocolUtils.SendStartLogSocketCommandDirectUdp(DeviceModel.IpAddress, DeviceModel.TrafficPort, serverIp, serverPort))
                {
                    onResult?.Invoke(ResultData<bool>.Success(true));
                    return;
                }

                // 如果直接 UDP 不可用，回退到网关方式
                var tData = new JTData
                {
                    TrafficData = new byte[7]
                };
                tData.TrafficData[0] = 34; // DIAGNOSTICS_OPEN = 34

                // A malformed IP throws here and is reported by the catch below with code -1. An
                // IPv6 address parses but has 16 bytes, so it takes the explicit error branch.
                byte[] ipBytes = System.Net.IPAddress.Parse(serverIp).GetAddressBytes();
                if (ipBytes.Length == 4)
                {
                    tData.TrafficData[1] = ipBytes[0];
                    tData.TrafficData[2] = ipBytes[1];
                    tData.TrafficData[3] = ipBytes[2];
                    tData.TrafficData[4] = ipBytes[3];
                }
                else
                {
                    onResult?.Invoke(ResultData<bool>.Error(-1, "IP地址格式错误"));
                    return;
                }

                // Port is little-endian, e.g. 9000 (0x2328) is sent as 0x28 then 0x23.
                tData.TrafficData[5] = (byte)(serverPort & 0xFF);
                tData.TrafficData[6] = (byte)((serverPort >> 8) & 0xFF);

                // Success here depends only on result.IsSuccess; the reply bytes are not
                // inspected, unlike the other commands in this class.
                GetJTudpData(tData, result =>
                {
                    if (result.IsSuccess)
                    {
                        onResult?.Invoke(ResultData<bool>.Success(true));
                    }
                    else
                    {
                        NLogHelper.LogWarn($"StartLogSocket命令发送失败: {result.Message}");
                        onResult?.Invoke(ResultData<bool>.Error(result.Code, result.Message));
                    }
                });
            }
            catch (Exception ex)
            {
                // Exceptions thrown while sending, whether from the direct UDP call, address
                // parsing or starting the gateway request, reach the caller as Error(-1) with the
                // exception message.
                NLogHelper.LogError($"发送StartLogSocket命令失败: {ex.Message}", ex);
                onResult?.Invoke(ResultData<bool>.Error(-1, ex.Message));
            }
        }

        /// <summary>
        /// 发送停止日志Socket命令（UDP）
        /// 用于指示终端应用程序停止发送日志数据
        /// </summary>
        /// <param name="onResult">回调函数</param>
        public void SendStopLogSocketCommand(Action<ResultData<bool>>? onResult = null)
            => Task.Run(() => SendStopLogSocket(onResult));

        /// <summary>
        /// Follows the same direct-then-gateway order as SendStartLogSocket, with a one-byte
        /// gateway frame and no address to validate.
        /// </summary>
        private void SendStopLogSocket(Action<ResultData<bool>>? onResult)
        {
            try
            {
                // 优先使用直接 UDP 通信（不经过网关）
                if (JtUdpProtocolUtils.SendStopLogSocketCommandDirectUdp(DeviceModel.IpAddress, DeviceModel.TrafficPort))
                {
                    onResult?.Invoke(ResultData<bool>.Success(true));
                    return;
                }

                // 如果直接 UDP 不可用，回退到网关方式
                var tData = new JTData
                {
                    TrafficData = [35] // DIAGNOSTICS_CLOSE = 35
                };

                // As with the start command, only result.IsSuccess decides the outcome, and a
                // failure passes on the gateway's code and message unchanged.
                GetJTudpData(tData, result =>
                {
                    if (result.IsSuccess)
                    {
                        onResult?.Invoke(ResultData<bool>.Success(true));
                    }
                    else
                    {
                        NLogHelper.LogWarn($"StopLogSocket命令发送失败: {result.Message}");
                        onResult?.Invoke(ResultData<bool>.Error(result.Code, result.Message));
                    }
                });
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"发送StopLogSocket命令失败: {ex.Message}", ex);
                onResult?.Invoke(ResultData<bool>.Error(-1, ex.Message));
            }
        }

        #endregion
    }
}
