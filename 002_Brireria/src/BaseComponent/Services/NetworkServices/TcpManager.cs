/*
 * Hands out one shared TcpManager through Instance and, from it, two SessionManager objects,
 * MainBusinessSessionManager and SyssetSessionManager. Each is built on first access and returned
 * unchanged afterwards. All three lazy getters take the same static plock, so concurrent first
 * calls build one object apiece.
 */
namespace BaseComponent.Services.NetworkServices
{
    using System;

    public sealed class TcpManager
    {
        static TcpManager _sessionGroupManager;
        /// <summary>
        /// Static lock shared by every getter here, so the per-instance session manager fields of
        /// any TcpManager are also guarded by it.
        /// </summary>
        static readonly Object plock = new Object();

        /// <summary>
        /// Public, so callers can still create separate instances that do not share the session
        /// managers held by Instance.
        /// </summary>
        public TcpManager()
        {

        }

        public static TcpManager Instance
        {
            get
            {
                lock (plock)
                {
                    if (_sessionGroupManager == null)
                        _sessionGroupManager = new TcpManager();

                    return _sessionGroupManager;
                }
            }
        }

        private Brireria.Base.Network.Tcp.SessionManager _mainBusinessSessionManager;
        public Brireria.Base.Network.Tcp.SessionManager MainBusinessSessionManager
        {
            get
            {
                lock (plock)
                {
                    if (_mainBusinessSessionManager == null)
                        _mainBusinessSessionManager = new Brireria.Base.Network.Tcp.SessionManager();
                    return _mainBusinessSessionManager;
                }
            }
        }

        private Brireria.Base.Network.Tcp.SessionManager _syssetSessionManager;
        public Brireria.Base.Network.Tcp.SessionManager SyssetSessionManager
        {
            get
            {
                lock (plock)
                {
                    if (_syssetSessionManager == null)
                        _syssetSessionManager = new Brireria.Base.Network.Tcp.SessionManager();
                    return _syssetSessionManager;
                }
            }
        }
    }
}
