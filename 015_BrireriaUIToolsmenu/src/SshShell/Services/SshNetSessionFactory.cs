/*
 * Builds an unconnected Renci.SshNet SshClient from SshShellConnectionOptions. CreateClient sets
 * up password authentication and the connect timeout, narrows the key-exchange and host-key
 * algorithm tables of the ConnectionInfo to the single name given for each, and logs the resulting
 * settings. LockKeyExchangeTo and LockHostKeyTo run the same steps on different tables: find the
 * requested entry, remove every other entry, then add the requested one back if it is gone. When
 * the name is not in a table, or the table cannot be changed, that table keeps its defaults and a
 * warning is logged.
 */
using System;
using System.Collections.Generic;

using Brireria.UI.Toolsmenu.SshShell.ViewModel;
using Renci.SshNet;
using Brireria.Base.Log;

namespace Brireria.UI.Toolsmenu.SshShell.Services
{
    /// <summary>
    /// SshClient 工厂：将 SshShellConnectionOptions 转换为具体的 Renci.SshNet.SshClient。
    /// </summary>
    public static class SshNetSessionFactory
    {
        /// <summary>
        /// Null options throw ArgumentNullException; the caller owns the returned client and must
        /// connect and dispose it.
        /// </summary>
        public static SshClient CreateClient(SshShellConnectionOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            // The user name goes both to ConnectionInfo and to the password method; TimeoutMs is
            // read as milliseconds, so 5000 gives a five second connect timeout.
            ConnectionInfo connectionInfo = new ConnectionInfo(
                options.Host,
                options.Port,
                options.UserName,
                new PasswordAuthenticationMethod(options.UserName, options.Password))
            {
                Timeout = TimeSpan.FromMilliseconds(options.TimeoutMs),
            };

            // 把可用集合锁定为设备实际支持的算法
            LockKeyExchangeTo(connectionInfo, options.KexAlgorithm);

            // Runs after the key-exchange lock on the same ConnectionInfo; the two tables are
            // handled independently, so one can stay at its defaults while the other is narrowed.
            LockHostKeyTo(connectionInfo, options.HostKeyAlgorithm);

            // PubkeyAcceptedAlgorithm is only written to this log line; the password is not part
            // of it.
            NLogHelper.LogDebug(nameof(SshNetSessionFactory) +
                ": host=" + options.Host + ":" + options.Port +
                " user=" + options.UserName +
                " kex=" + options.KexAlgorithm +
                " hostKey=" + options.HostKeyAlgorithm +
                " pubkey=" + options.PubkeyAcceptedAlgorithm);

            SshClient client = new SshClient(connectionInfo);
            return client;
        }

        /// <summary>
        /// ConnectionInfo.KeyExchangeAlgorithms 是 IOrderedDictionary。
        /// 通过移除其他算法实现锁定；字典只读时记录日志并放弃。
        /// </summary>
        private static void LockKeyExchangeTo(ConnectionInfo connectionInfo, string algorithm)
        {
            var dictionary = connectionInfo.KeyExchangeAlgorithms;
            if (dictionary == null)
            {
                return;
            }

            Func<Renci.SshNet.Security.IKeyExchange> target = null;
            // This lookup uses the dictionary's own key comparison, while the removal loop below
            // keeps every key equal to the name when case is ignored.
            if (dictionary.ContainsKey(algorithm))
            {
                dictionary.TryGetValue(algorithm, out target);
            }

            // An unknown name leaves the default list as it is instead of removing everything,
            // which would leave no algorithm to negotiate.
            if (target == null)
            {
                NLogHelper.LogWarn(nameof(SshNetSessionFactory) +
                    ": Kex algorithm '" + algorithm + "' not in default list; negotiation may fail against old SSH daemons.");
                return;
            }

            try
            {
                // Keys are copied into a list first because removing entries while enumerating
                // Keys would throw InvalidOperationException.
                List<string> toRemove = new List<string>();
                foreach (string entryKey in dictionary.Keys)
                {
                    if (string.Equals(entryKey, algorithm, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    toRemove.Add(entryKey);
                }

                foreach (string key in toRemove)
                {
                    // The first failed removal ends the loop, so entries removed before it stay
                    // removed and the later ones remain.
                    if (!dictionary.Remove(key, out _))
                    {
                        NLogHelper.LogDebug(nameof(SshNetSessionFactory) +
                            ": could not remove algorithm '" + key + "' (read-only dictionary?)");
                        break;
                    }
                }

                // TryAdd inserts only when the requested key is no longer present, so an entry
                // that was kept is not replaced.
                dictionary.TryAdd(algorithm, target);
            }
            catch (NotSupportedException ex)
            {
                NLogHelper.LogWarn(nameof(SshNetSessionFactory) +
                    ": algorithm dictionary is read-only, cannot lock to '" + algorithm + "': " + ex.Message);
            }
        }

        /// <summary>
        /// Same steps as LockKeyExchangeTo, applied to HostKeyAlgorithms with its own factory type
        /// and log text.
        /// </summary>
        private static void LockHostKeyTo(ConnectionInfo connectionInfo, string algorithm)
        {
            var dictionary = connectionInfo.HostKeyAlgorithms;
            if (dictionary == null)
            {
                return;
            }

            Func<byte[], Renci.SshNet.Security.KeyHostAlgorithm> target = null;
            if (dictionary.ContainsKey(algorithm))
            {
                dictionary.TryGetValue(algorithm, out target);
            }

            if (target == null)
            {
                NLogHelper.LogWarn(nameof(SshNetSessionFactory) +
                    ": HostKey algorithm '" + algorithm + "' not in default list; negotiation may fail against old SSH daemons.");
                return;
            }

            try
            {
                List<string> toRemove = new List<string>();
                foreach (string entryKey in dictionary.Keys)
                {
                    if (string.Equals(entryKey, algorithm, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    toRemove.Add(entryKey);
                }

                foreach (string key in toRemove)
                {
                    if (!dictionary.Remove(key, out _))
                    {
                        NLogHelper.LogDebug(nameof(SshNetSessionFactory) +
                            ": could not remove hostKey '" + key + "' (read-only dictionary?)");
                        break;
                    }
                }

                dictionary.TryAdd(algorithm, target);
            }
            catch (NotSupportedException ex)
            {
                NLogHelper.LogWarn(nameof(SshNetSessionFactory) +
                    ": hostKey algorithm dictionary is read-only, cannot lock to '" + algorithm + "': " + ex.Message);
            }
        }
    }
}
