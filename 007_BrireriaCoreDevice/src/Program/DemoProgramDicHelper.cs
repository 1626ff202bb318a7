/*
 * Holds per-device, in-memory data for virtual devices in static concurrent dictionaries keyed by
 * serial number, and that data lasts for the life of the process. Program records sit in one list
 * per device. Adding a program or changing its status sets every program with a different
 * identifier to status 0, so through these methods only programs that share a single identifier
 * keep a non-zero status. Partial-update images and full-screen background templates are byte
 * arrays stored under an integer id within each device. A nullable id/content pair records the
 * background currently on screen. The remaining dictionaries hold one settings object per device,
 * and their add methods keep the first value stored for a serial number.
 */
using Brireria.Core.Device.Model.JTTraffic;
using Brireria.Core.Device.Program.Model;
using brireria.Core.Device.Model.Publish;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;

namespace Brireria.Core.Device.Program
{
    /// <summary>
    /// 节目缓存池
    /// 
    /// 这个类是用来作为虚拟设备用的数据缓存池
    /// 用在if判断设备为虚拟设备的情况下
    /// </summary>
    public static class DemoProgramDicHelper
    {
        //节目缓存池 //key:sn  value：已经下载的节目
        private static readonly ConcurrentDictionary<string, List<ProgramInfo>> _programDic = new ConcurrentDictionary<string, List<ProgramInfo>>();

        /// <summary>
        /// 缓存池，存局部更新的图片
        /// </summary>
        private static readonly ConcurrentDictionary<string, ConcurrentDictionary<int, Byte[]>> _partialUpdateDics = new ConcurrentDictionary<string, ConcurrentDictionary<int, Byte[]>>();


        /// <summary>
        /// 背景全屏显示临时缓存池
        /// </summary>
        private static readonly ConcurrentDictionary<string, ConcurrentDictionary<int, Byte[]>> _jtProgramDics = new ConcurrentDictionary<string, ConcurrentDictionary<int, Byte[]>>();


        /// <summary>
        /// 正在显示的背景全屏节目 临时缓存池
        /// </summary>
        private static readonly ConcurrentDictionary<string, KeyValuePair<int, Byte[]>?> _currentJtProgramDic = new ConcurrentDictionary<string, KeyValuePair<int, Byte[]>?>();

        /// <summary>
        /// TextBox
        /// </summary>
        private static readonly ConcurrentDictionary<string, TextBoxInfo> _textBoxInfoDics = new ConcurrentDictionary<string, TextBoxInfo>();

        /// <summary>
        /// VirtualConnection
        /// </summary>
        private static readonly ConcurrentDictionary<string, VirtualConnection> _virtualConnectionDics = new ConcurrentDictionary<string, VirtualConnection>();

        /// <summary>
        /// SwitchingProtocol
        /// </summary>
        private static readonly ConcurrentDictionary<string, SwitchingProtocol> _switchingProtocolDics = new ConcurrentDictionary<string, SwitchingProtocol>();

        /// <summary>
        /// Encryption
        /// </summary>
        private static readonly ConcurrentDictionary<string, Encryption> _encryptionDics = new ConcurrentDictionary<string, Encryption>();

        /// <summary>
        /// PublicSdk
        /// </summary>
        private static readonly ConcurrentDictionary<string, PublicSdk> _publicSdkDics = new ConcurrentDictionary<string, PublicSdk>();

        /// <summary>
        /// 添加一个节目缓存进入池
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="programInfo"></param>
        public static void AddProgramInfo(string sn, ProgramInfo programInfo)
        {
            // The device's existing list is changed in place, so any list already returned by
            // GetProgramList for this serial number shows the change.
            if (_programDic.TryGetValue(sn, out List<ProgramInfo>? tempList))
            {
                // Removing by name before adding makes a program with the same name replace the
                // old entry instead of duplicating it, even when the identifiers differ.
                tempList.RemoveAll(x => x.name == programInfo.name);
                tempList.Add(programInfo);

                // Programs whose identifier differs from the new one drop to status 0, and entries
                // that share its identifier keep theirs. Example: A (identifier a, status 1) and B
                // (identifier b, status 0); adding C (identifier c, status 1) sets A to 0, leaves
                // B at 0 and keeps C at 1.
                tempList.ForEach(x =>
                {
                    if (x.identifier != programInfo.identifier)
                    {
                        x.statusCode = 0;
                    }
                });
            }
            else
            {
                // For the first program of a serial number the list holds it alone, and its status
                // is left as given.
                tempList = new List<ProgramInfo>();
                tempList.Add(programInfo);
                _programDic.TryAdd(sn, tempList);
            }
        }

        /// <summary>
        /// 获取节目缓存列表
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        public static List<ProgramInfo> GetProgramList(string sn)
        {
            // Returns the live cached list rather than a copy. For an unknown serial number it
            // returns a fresh empty list that is not stored, so adding to that list caches
            // nothing.
            if (_programDic.TryGetValue(sn, out List<ProgramInfo>? tempList))
            {
                return tempList;
            }
            return new List<ProgramInfo>();
        }



        /// <summary>
        /// 获取节目详情
        /// </summary>
        /// <param name="programId"></param>
        /// <returns></returns>
        public static ProgramInfoData GetProgramInfo(string programId)
        {
            return new ProgramInfoData();
        }


        /// <summary>
        /// 删除节目缓存
        /// </summary>
        /// <param name="deviceModelSn"></param>
        /// <param name="deleteListSolutions"></param>
        public static void DeleteProgramInfo(string deviceModelSn, List<brireria.Core.Device.Model.Publish.SolutionData> deleteListSolutions)
        {
            // Programs are matched by identifier only. Identifiers that are not cached, or an
            // unknown serial number, change nothing.
            if (_programDic.TryGetValue(deviceModelSn, out List<ProgramInfo>? tempList))
            {
                tempList.RemoveAll(x => deleteListSolutions.Any(y => y.identifier == x.identifier));
            }
        }

        /// <summary>
        /// 删除所有节目
        /// </summary>
        /// <param name="deviceModelSn"></param>
        public static void DeleteAllProgramInfo(string deviceModelSn)
        {
            if (_programDic.TryGetValue(deviceModelSn, out List<ProgramInfo>? tempList))
            {
                // Empties the list but keeps the serial number's entry, so later AddProgramInfo
                // calls take the in-place branch.
                tempList.Clear();
            }
        }

        /// <summary>
        /// 删除未播放的节目
        /// </summary>
        /// <param name="deviceModelSn"></param>
        public static void DeleteAllNotPlayingProgramInfo(string deviceModelSn)
        {
            //保留播放中的节目，清理所有非播放状态的节目（statusCode != 1）
            if (_programDic.TryGetValue(deviceModelSn, out List<ProgramInfo>? tempList))
            {
                tempList.RemoveAll(x => x.statusCode != 1);//0不想用的清理，1播放中的
            }
        }

        /// <summary>
        /// 更改节目状态
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="identifier"></param>
        /// <param name="status"></param>
        public static void UpdateProgramStatus(string sn, string identifier, int status)
        {
            // An unknown serial number is ignored, and no list is created for it.
            if (_programDic.TryGetValue(sn, out List<ProgramInfo>? tempList))
            {
                tempList.ForEach(x =>
                {
                    // The program with the matching identifier takes the new status and every
                    // other program becomes 0. Example: programs a and b, UpdateProgramStatus(sn,
                    // "b", 1) gives a 0 and b 1. If nothing matches, every program ends at 0.
                    x.statusCode = x.identifier == identifier ? status : 0;
                });
            }
        }

        /// <summary>
        /// 添加一个局部更新的节目缓存进入池
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="id"></param>
        /// <param name="content"></param>
        public static void AddPartialUpdate(string sn, int id, byte[] content)
        {
            // An existing inner dictionary is reused for the device. TryAdd leaves an id that is
            // already stored untouched, so new content for that id is dropped unless
            // DeletePartialUpdate runs first.
            if (_partialUpdateDics.TryGetValue(sn, out ConcurrentDictionary<int, Byte[]>? tempDic))
            {
                tempDic.TryAdd(id, content);
            }
            else
            {
                // The device's inner dictionary is created on the first image added for that
                // serial number.
                tempDic = new ConcurrentDictionary<int, Byte[]>();
                tempDic.TryAdd(id, content);
                _partialUpdateDics.TryAdd(sn, tempDic);
            }
        }

        /// <summary>
        /// 得到一个局部更新的节目缓存
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="id"></param>
        public static byte[] GetPartialUpdate(string sn, int id)
        {
            if (_partialUpdateDics.TryGetValue(sn, out ConcurrentDictionary<int, Byte[]>? tempDic))
            {
                // TryGetValue leaves result null when the id is missing, so null comes back both
                // for an unknown device and for an unknown id.
                tempDic.TryGetValue(id, out byte[]? result);
                return result;
            }
            return null;
        }

        /// <summary>
        /// 删除一个局部更新的节目缓存
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="id"></param>
        public static void DeletePartialUpdate(string sn, int id)
        {
            if (_partialUpdateDics.TryGetValue(sn, out ConcurrentDictionary<int, Byte[]>? tempDic))
            {
                // The removed bytes are discarded. A missing id or device is ignored.
                tempDic.TryRemove(id, out byte[]? result);
            }
        }

        /// <summary>
        /// 删除全部局部更新的节目缓存
        /// </summary>
        /// <param name="sn"></param>
        public static void DeleteAllPartialUpdate(string sn)
        {
            if (_partialUpdateDics.TryGetValue(sn, out ConcurrentDictionary<int, Byte[]>? tempDic))
            {
                // Clears only the images. The device entry stays, so later adds reuse the same
                // inner dictionary.
                tempDic.Clear();
            }
        }

        /// <summary>
        /// 得到所有局部更新的节目缓存
        /// </summary>
        /// <param name="sn"></param>
        public static List<int> GetPartialUpdateIds(string sn)
        {
            // Returns null for an unknown device but an empty list for a device whose images have
            // all been deleted.
            if (_partialUpdateDics.TryGetValue(sn, out ConcurrentDictionary<int, Byte[]>? tempDic))
            {
                // ConcurrentDictionary.Keys returns a snapshot copy, so its Count matches the
                // number of ids enumerated below even while other threads add or remove images.
                ICollection<int> keys = tempDic.Keys;
                List<int> ids = new List<int>();
                // SetCount sizes the list first, and AsSpan writes straight into its backing
                // array, which fills it without Add calls. The span is valid only while the list's
                // size stays unchanged.
                CollectionsMarshal.SetCount(ids, keys.Count);

                Span<int> idSpan = CollectionsMarshal.AsSpan(ids);

                int idIndex = 0;
                foreach (int id in keys)
                {
                    idSpan[idIndex] = id;
                    ++idIndex;
                }

                return ids;
            }

            return null;
        }

        /// <summary>
        /// 添加一个背景全屏节目缓存进入池
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="id"></param>
        /// <param name="content">图片模板数据</param>
        public static void AddJtProgram(string sn, int id, byte[] content)
        {
            if (_jtProgramDics.TryGetValue(sn, out ConcurrentDictionary<int, Byte[]>? tempDic))
            {
                // The same first-write-wins rule as for partial updates applies here: an id that
                // already exists keeps its old template data.
                tempDic.TryAdd(id, content);
            }
            else
            {
                tempDic = new ConcurrentDictionary<int, Byte[]>();
                tempDic.TryAdd(id, content);
                _jtProgramDics.TryAdd(sn, tempDic);
            }
        }

        /// <summary>
        /// 得到一个背景全屏节目缓存
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="id"></param>
        public static byte[] GetJtProgram(string sn, int id)
        {
            // Returns null when either the device or the template id is unknown.
            if (_jtProgramDics.TryGetValue(sn, out ConcurrentDictionary<int, Byte[]>? tempDic))
            {
                tempDic.TryGetValue(id, out byte[]? result);
                return result;
            }
            return null;
        }

        /// <summary>
        /// 删除一个背景全屏节目缓存
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="id"></param>
        public static void DeleteJtProgram(string sn, int id)
        {
            if (_jtProgramDics.TryGetValue(sn, out ConcurrentDictionary<int, Byte[]>? tempDic))
            {
                // Only the stored template is removed. Any on-screen entry in the
                // current-background dictionary is separate and stays until RemoveCurrentJtProgram
                // removes it.
                tempDic.TryRemove(id, out byte[]? result);
            }
        }






        /// <summary>
        /// 添加一个正在显示的背景全屏节目内容
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="id"></param>
        /// <param name="content">图片数据</param>
        public static void AddCurrentJtProgram(string sn, int id, byte[] content)
        {
            // Only one on-screen background is tracked per device. A call made while an entry
            // exists leaves the stored pair as it is, so the old entry has to be removed with its
            // id before a new one can be recorded.
            if (!_currentJtProgramDic.TryGetValue(sn, out KeyValuePair<int, byte[]>? tempKey))
            {
                // The pair keeps a reference to the caller's array, so later changes to that array
                // show up in GetCurrentJtProgram.
                KeyValuePair<int, Byte[]>? entry = new KeyValuePair<int, Byte[]>(id, content);

                _currentJtProgramDic.TryAdd(sn, entry);
            }
            else
            {
                _currentJtProgramDic.TryAdd(sn, null);
            }
        }

        /// <summary>
        /// 得到一个正在显示的背景全屏节目内容
        /// </summary>
        /// <param name="sn"></param>
        public static KeyValuePair<int, byte[]>? GetCurrentJtProgram(string sn)
        {
            // Returns null both when the device has no entry and when the stored value is null, so
            // callers cannot tell the two apart.
            if (_currentJtProgramDic.TryGetValue(sn, out KeyValuePair<int, byte[]>? tempKey))
            {
                return tempKey;
            }
            return null;
        }

        /// <summary>
        /// 删除一个正在显示的背景全屏节目内容
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="id"></param>
        public static void RemoveCurrentJtProgram(string sn, int id)
        {
            if (_currentJtProgramDic.TryGetValue(sn, out KeyValuePair<int, byte[]>? tempKey))
            {
                // The entry is removed only when the id matches the one on screen, so removing an
                // earlier background does nothing. A stored null is compared as -1. Example: with
                // (5, bytes) stored, passing 4 keeps it and passing 5 removes it.
                if ((tempKey.HasValue ? tempKey.Value.Key : -1) == id)
                {
                    _currentJtProgramDic.TryRemove(sn, out KeyValuePair<int, byte[]>? tempVal);
                }
            }
        }




        #region TextBoxInfo

        /// <summary>
        /// 添加TextBoxInfo到字典池
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="textBoxInfo"></param>
        public static void AddTextBoxInfo(string sn, TextBoxInfo textBoxInfo)
        {
            // The first TextBoxInfo stored for a serial number wins, and later adds for the same
            // device are ignored.
            _textBoxInfoDics.TryAdd(sn, textBoxInfo);
        }

        /// <summary>
        /// 获取TextBoxInfo
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        public static TextBoxInfo GetTextBoxInfo(string sn)
        {
            // Returns null when no TextBoxInfo has been stored for the device.
            if (_textBoxInfoDics.TryGetValue(sn, out TextBoxInfo textBoxInfo))
            {
                return textBoxInfo;
            }
            return null;
        }

        #endregion TextBoxInfo

        #region VirtualConnection

        /// <summary>
        /// 添加VirtualConnection到字典池
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="virtualConnection"></param>
        public static void AddVirtualConnection(string sn, VirtualConnection virtualConnection)
        {
            // First value per serial number wins, and a second add is ignored.
            _virtualConnectionDics.TryAdd(sn, virtualConnection);
        }

        /// <summary>
        /// 获取VirtualConnection
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        public static VirtualConnection GetVirtualConnection(string sn)
        {
            if (_virtualConnectionDics.TryGetValue(sn, out VirtualConnection virtualConnection))
            {
                return virtualConnection;
            }
            // Returns null when the device has no stored connection.
            return null;
        }

        #endregion VirtualConnection

        #region SwitchingProtocol

        /// <summary>
        /// 添加SwitchingProtocol到字典池
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="switchingProtocol"></param>
        public static void AddSwitchingProtocol(string sn, SwitchingProtocol switchingProtocol)
        {
            // First value per serial number wins, and later adds are ignored.
            _switchingProtocolDics.TryAdd(sn, switchingProtocol);
        }

        /// <summary>
        /// 获取SwitchingProtocol
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        public static SwitchingProtocol GetSwitchingProtocol(string sn)
        {
            if (_switchingProtocolDics.TryGetValue(sn, out SwitchingProtocol switchingProtocol))
            {
                return switchingProtocol;
            }
            return null;
        }

        #endregion SwitchingProtocol

        #region Encryption

        /// <summary>
        /// 添加Encryption到缓存池
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="encryption"></param>
        public static void AddEncryption(string sn, Encryption encryption)
        {
            // Keeps the first Encryption stored for the device, and later adds are ignored.
            _encryptionDics.TryAdd(sn, encryption);
        }

        /// <summary>
        /// 获取Encryption
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        public static Encryption GetEncryption(string sn)
        {
            if (_encryptionDics.TryGetValue(sn, out Encryption encryption))
            {
                return encryption;
            }
            return null;
        }

        #endregion Encryption

        #region PublicSdk

        /// <summary>
        /// 添加PublicSdk到缓存池
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="publicSdk"></param>
        public static void AddPublicSdk(string sn, PublicSdk publicSdk)
        {
            // Keeps the first PublicSdk stored for the device, and later adds are ignored.
            _publicSdkDics.TryAdd(sn, publicSdk);
        }

        /// <summary>
        /// 获取PublicSdk
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        public static PublicSdk GetPublicSdk(string sn)
        {
            if (_publicSdkDics.TryGetValue(sn, out PublicSdk publicSdk))
            {
                return publicSdk;
            }
            return null;
        }

        #endregion PublicSdk
    }
}
