/*
 * Serves JT traffic device operations from DemoProgramDicHelper, keyed by the device serial number
 * DeviceModel.Sn, and most methods hand a ResultData with the caller's callback to ToUiThread.
 * Write calls report success unconditionally, returning either true or the object passed in.
 * Getters that find nothing either build defaults (text box, virtual connection) or pass the
 * helper's result through as is. Programs are written to both a program store and a
 * current-program slot, and GetCurProgramContent reads the same slot as GetAllProgramContent. The
 * two log commands only report success.
 */
global using System;
global using System.Collections.Generic;
global using System.Linq;
global using System.Text;
global using System.Threading.Tasks;
global using brireria.Core.Device.Control;
global using brireria.Core.Device.Model.Device;
global using brireria.Core.Device.Model.Protocol;
using Brireria.Core.Device.Model.JTTraffic;
using Brireria.Core.Device.Program;
 

namespace Brireria.Core.Device.Control.JTTraffic
{
    /// <summary>
    /// 演示的设备数据操作
    /// </summary>
    public class DemoJTRepository : JtBaseRepository, IJTRepository
    {
        /// <summary>
        /// The device model goes to the base constructor; its Sn is the key for every helper call
        /// below.
        /// </summary>
        public DemoJTRepository(DeviceModel deviceModel) : base(deviceModel)
        {
        }

        /// <inheritdoc/>
        public void GetPartialUpdateContent(int index,Action<byte[]> action)
        {
            // The callback runs synchronously on the calling thread, not through ToUiThread like
            // the other methods.
            action.Invoke(DemoProgramDicHelper.GetPartialUpdate(DeviceModel.Sn,index));
        }

        /// <inheritdoc/>
        public void GetFileNameList(JtFileType jtFileNameType, Action<ResultData<JtFileInfo>> onResult)
        {
            // Starts as success with an empty name array, so any file type other than
            // PartialUpdate, or a missing id list, yields an empty list rather than null.
            JtFileInfo info = new JtFileInfo { IsSuccess=true,FileNames=[]};
            if(jtFileNameType== JtFileType.PartialUpdate)
            {
                var list = DemoProgramDicHelper.GetPartialUpdateIds(DeviceModel.Sn);
                if (list!=null)
                {
                    // Each stored id becomes its string form; ids 2 and 5 give ["2", "5"].
                    info.FileNames = list.Select(x => ($"{x}")).ToArray();
                }
            }

            ToUiThread(onResult, ResultData<JtFileInfo>.Success(info));
        }

        /// <inheritdoc/>
        public void RemovePartialUpdate(int index,Action<ResultData<bool>> onResult)
        {
            // Nothing the helper returns is read, so success is reported whatever the deletion
            // did.
            DemoProgramDicHelper.DeletePartialUpdate(DeviceModel.Sn,index);

            ToUiThread(onResult, ResultData<bool>.Success(true));
        }

        /// <inheritdoc/>
        public void SendPartialUpdate(int index,byte[] palyData, Action<ResultData<bool>> onResult)
        {
            // Stores palyData under the same serial and index that GetPartialUpdateContent and
            // RemovePartialUpdate take; success is unconditional.
            DemoProgramDicHelper.AddPartialUpdate(DeviceModel.Sn, index,palyData);

            ToUiThread(onResult, ResultData<bool>.Success(true));
        }



        /// <inheritdoc/>
        public void GetTextBoxInfo(Action<ResultData<TextBoxInfo>> onResult)
        {
            var info= DemoProgramDicHelper.GetTextBoxInfo(DeviceModel.Sn);

            // With nothing saved, a fresh TextBoxInfo with all three switches off is returned; it
            // is not saved here, so later calls rebuild it until SetTextBoxInfo stores one.
            if(info == null)
            {
                info=new TextBoxInfo();
                info.IsTextAntiAliasing=false;
                info.IsTextAdaptation=false;
                info.IsStreamingPlayback=false;
            }

            ToUiThread(onResult, ResultData<TextBoxInfo>.Success(info));
        }

        /// <inheritdoc/>
        public void SetTextBoxInfo(TextBoxInfo textBoxInfo, Action<ResultData<TextBoxInfo>> onResult)
        {
            // Stores the settings under the serial and echoes the same instance back as the
            // result.
            DemoProgramDicHelper.AddTextBoxInfo(DeviceModel.Sn,textBoxInfo);

            ToUiThread(onResult, ResultData<TextBoxInfo>.Success(textBoxInfo));
        }

        /// <inheritdoc/>
        public void GetVirtualConnection(Action<ResultData<VirtualConnection>> onResult)
        {


            var virtualConnection = DemoProgramDicHelper.GetVirtualConnection(DeviceModel.Sn);
            // Defaults when nothing is stored: virtual connection off, TimeThreshold 60 and
            // PlayProgramNumber 1; as with the text box, the default is not saved.
            if (virtualConnection == null)
            {
                virtualConnection = new VirtualConnection();
                virtualConnection.IsVirtualConnection = false;
                virtualConnection.TimeThreshold = 60;
                virtualConnection.PlayProgramNumber= 1;
            }



            ToUiThread(onResult, ResultData<VirtualConnection>.Success(virtualConnection));
        }

        /// <inheritdoc/>
        public void SetVirtualConnection(VirtualConnection virtualConnection, Action<ResultData<VirtualConnection>> onResult)
        {
            DemoProgramDicHelper.AddVirtualConnection(DeviceModel.Sn, virtualConnection);
            ToUiThread(onResult, ResultData<VirtualConnection>.Success(virtualConnection));
        }

        /// <inheritdoc/>
        public void GetSwitchingProtocol(Action<ResultData<SwitchingProtocol>> onResult)
        {
            // No default here: whatever the helper returns is wrapped as success without a null
            // check, unlike GetTextBoxInfo and GetVirtualConnection.
            ToUiThread(onResult, ResultData<SwitchingProtocol>.Success(DemoProgramDicHelper.GetSwitchingProtocol(DeviceModel.Sn)));
        }

        /// <inheritdoc/>
        public void SetSwitchingProtocol(SwitchingProtocol switchingProtocol, Action<ResultData<SwitchingProtocol>> onResult)
        {
            DemoProgramDicHelper.AddSwitchingProtocol(DeviceModel.Sn,switchingProtocol);

            ToUiThread(onResult, ResultData<SwitchingProtocol>.Success(switchingProtocol));
        }

        /// <inheritdoc/>
        public void GetEncryption(Action<ResultData<Encryption>> onResult)
        {
            // Same as GetSwitchingProtocol: the stored Encryption is returned with no default.
            ToUiThread(onResult, ResultData<Encryption>.Success(DemoProgramDicHelper.GetEncryption(DeviceModel.Sn)));
        }

        /// <inheritdoc/>
        public void SetEncryption(Encryption encryption, Action<ResultData<Encryption>> onResult)
        {
            DemoProgramDicHelper.AddEncryption(DeviceModel.Sn, encryption);
            ToUiThread(onResult, ResultData<Encryption>.Success(encryption));
        }

        /// <inheritdoc/>
        public void GetPublicSDK(Action<ResultData<PublicSdk>> onResult)
        {
            ToUiThread(onResult, ResultData<PublicSdk>.Success(DemoProgramDicHelper.GetPublicSdk(DeviceModel.Sn)));
        }

        /// <inheritdoc/>
        public void SetPublicSDK(PublicSdk publicSdk, Action<ResultData<PublicSdk>> onResult)
        {
            DemoProgramDicHelper.AddPublicSdk(DeviceModel.Sn, publicSdk);
            ToUiThread(onResult, ResultData<PublicSdk>.Success(publicSdk));
        }

        /// <inheritdoc/>
        public void GetAllProgramContent(Action<ResultData<DeviceNowPlayItem>> onResult)
        {
            // k is an optional key/value pair whose key is the program id and whose value is the
            // UTF-8 bytes of the content.
            var k = DemoProgramDicHelper.GetCurrentJtProgram(DeviceModel.Sn);

            // Without a current program the item is null and still reported as success; key 3 with
            // the bytes of "Hi" gives PlayId 3 and Content "Hi".
            DeviceNowPlayItem? item= k.HasValue ? new DeviceNowPlayItem { Content = Encoding.UTF8.GetString(k.Value.Value), PlayId = k.Value.Key } : null;
     
            ToUiThread(onResult, ResultData<DeviceNowPlayItem>.Success(item));
        }

        /// <inheritdoc/>
        public void GetCurProgramContent(Action<ResultData<DeviceNowPlayItem>> onResult)
        {
            // Delegates, so current and full content are the same single current program.
            this.GetAllProgramContent(onResult);
        }

        /// <inheritdoc/>
        public void SetProgramContent(int id, string content, Action<ResultData<bool>> onResult)
        {
            // The content is encoded once for the program store and once for the current slot, so
            // the latest call becomes the program the getters return.
            DemoProgramDicHelper.AddJtProgram(DeviceModel.Sn,id,Encoding.UTF8.GetBytes(content));
            DemoProgramDicHelper.AddCurrentJtProgram(DeviceModel.Sn, id, Encoding.UTF8.GetBytes(content));

            ToUiThread(onResult, ResultData<bool>.Success(true));
        }


        /// <inheritdoc/>
        public void RemovePlaylist(int id, Action<ResultData<bool>> onResult)
        {
            // Clears the id from both stores that SetProgramContent fills; success is reported
            // regardless.
            DemoProgramDicHelper.DeleteJtProgram(DeviceModel.Sn,id);
            DemoProgramDicHelper.RemoveCurrentJtProgram(DeviceModel.Sn, id);

            ToUiThread(onResult, ResultData<bool>.Success(true));
        }

 

       

        /// <summary>
        /// 发送打开日志上传指令[V1]
        /// </summary>
        /// <param name="serverIp">日志服务器ip[非Null代表只传送固定配置]
        ///                                      [null代表传本地配置]</param>
        /// <param name="serverPort">日志服务器端口端口</param>
        /// <param name="onResult">回调</param>
        public void SendStartLogSocketCommand(string serverIp, int serverPort, Action<ResultData<bool>>? onResult = null)
        {
            // serverIp and serverPort are not used; the call only reports success, and onResult
            // may be null as the signature allows.
            ToUiThread(onResult, ResultData<bool>.Success(true));
        }

        /// <summary>
        /// 发送关闭日志上传指令[V1]
        /// </summary>
        /// <param name="onResult">回调</param>
        public void SendStopLogSocketCommand(Action<ResultData<bool>>? onResult = null)
        {
            // Likewise only reports success.
            ToUiThread(onResult, ResultData<bool>.Success(true));
        }

     

    }
}
