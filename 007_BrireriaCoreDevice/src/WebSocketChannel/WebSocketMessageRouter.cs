/*
 * Routes incoming WebSocket messages to callbacks by topic and device serial number. Subscriptions
 * sit in a concurrent dictionary keyed by (topic, SN, tag), so several callers can listen to the
 * same topic and device under different tags. A second map holds one global handler per topic,
 * which is called for every SN. Every stored callback is a wrapper that logs and drops empty
 * payloads and passes the rest to UiDispatcherHelper.Post.
 */
using System.Collections.Concurrent;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Device.WebSocketChannel.Model;
using static Brireria.Core.Device.WebSocketChannel.WebSocketMessageRouter;

namespace Brireria.Core.Device.WebSocketChannel
{
    /// <summary>
    /// Value-equality key: instances with the same Topic, SN and Tag compare equal (ordinal string
    /// ==) and hash alike, which lets the dictionary find and replace entries.
    /// </summary>
    public class RegisterKey 
    {
        public string Topic { get; }
        public string SN { get; }

        public string Tag { get; }

        public RegisterKey(string topic, string sn,string tag)
        {
            Topic = topic;
            SN = sn;
            Tag =tag;
        }

        public override bool Equals(object obj)
        {
            if (obj is not RegisterKey other) 
                return false;
            return Topic == other.Topic && SN == other.SN && Tag == other.Tag;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Topic, SN, Tag);
        }
    }


    public class WebSocketMessageRouter
    {
        public delegate void MessageHandler(string topic, string sn, ReadOnlyMemory<byte> data);

        /// <summary>
        /// 订阅处理器源。Topic相同可以有多个
        /// </summary>
        private readonly ConcurrentDictionary<RegisterKey, MessageHandler> _handlers;
        /// <summary>
        /// 消息全局处理器源。每个Topic只有一个
        /// </summary>
        private readonly ConcurrentDictionary<string, MessageHandler> _globalHandlers = new();
        public WebSocketMessageRouter()
        {
            _handlers = new ConcurrentDictionary<RegisterKey, MessageHandler>();
        }
        /// <summary>
        /// Scans every key on each call and deduplicates topic names across all SNs and tags.
        /// </summary>
        public List<string> GetTopics()
        {
            return _handlers.Keys.Select(k=>k.Topic.ToString()).Distinct().ToList();
        }
        public List<string> GetTopicsBySn(string sn)
        {
            return _handlers.Keys.Where(x=>x.SN == sn).Select(k => k.Topic.ToString()).Distinct().ToList();
        }

        /// <summary>
        /// 获取指定设备和主题的订阅数量（不区分Tag）。
        /// </summary>
        public int GetHandlerCountForSnAndTopic(MessageTopic messageTopic, string sn)
        {
            var topicStr = messageTopic.ToString();
            return CountHandlersForSnAndTopic(topicStr, sn);
        }

        /// <summary>
        /// Linear scan that ignores Tag. For example, keys (T,A,""), (T,A,"ui") and (T,B,"ui") give
        /// 2 for SN A and topic T.
        /// </summary>
        private int CountHandlersForSnAndTopic(string topicStr, string sn)
        {
            return _handlers.Keys.Count(k => k.Topic == topicStr && k.SN == sn);
        }
        /// <summary>
        /// 注册消息处理器（带Topic和SN）
        /// </summary>
        public void RegisterHandler(MessageTopic messageTopic, string sn,MessageHandler handler,string tag="")
        {
            // The topic string is the enum member name, so DispatchMessage matches only incoming
            // topics that equal that name exactly, case included.
            var key = new RegisterKey(messageTopic.ToString(), sn,tag);
            _handlers.TryAdd(key, handler);
            // The indexer overwrites whatever TryAdd stored, so the wrapper ends up in the map.
            // Registering the same topic, SN and tag again replaces the earlier handler rather
            // than adding another one.
            _handlers[key] = (topic, snInner, data) =>
            {
                // The check runs once per wrapper, so an empty payload reaching two tagged
                // subscribers and a global handler logs three errors.
                if (data.Length == 0)
                {
                    NLogHelper.LogError(LogModuleType.Websocket, $"[WS] sn = {snInner} Empty message payload topic = {topic}");
                    return;
                }
                // The closure captures the caller's handler, not the map entry, so storing the
                // wrapper under the same key causes no recursion.
                UiDispatcherHelper.Post(() =>
                {
                    handler(topic, snInner, data);
                });
            };
        }

        /// <summary>
        /// 取消注册处理器（SN或Tag为null时不按该项过滤）
        /// </summary>
        /// <returns>
        /// 取消注册后已没有任何订阅者的 (SN, Topic) 列表，可据此判断是否需要取消服务端订阅。
        /// </returns>
        public IReadOnlyList<(string Sn, string Topic)> UnregisterHandler(MessageTopic messageTopic, string sn,string tag="")
        {
            // The null pattern of sn and tag picks one of four removal scopes. The default tag ""
            // is a real value, so a call that omits tag removes only the handler registered with
            // that default, not every tag for the SN.
            var topicStr = messageTopic.ToString();
            var unregisteredPairs = new List<(string Sn, string Topic)>();
            //没有SN 没有标签 Topic下所有的
            if (sn == null &&  tag== null)
            {
                // Every handler for the topic is removed, so each SN that had one is reported
                // without recounting.
                var removedKeys1 = _handlers.Keys.Where(k => k.Topic == topicStr).ToList();
                var affectedSns = removedKeys1.Select(k => k.SN).Distinct().ToList();
                foreach (var k in removedKeys1)
                {
                    _handlers.TryRemove(k, out _);
                }
                foreach (var item in affectedSns)
                {
                      unregisteredPairs.Add((item,topicStr));   
                }
                return unregisteredPairs;
            }

            //没有SN 有标签: 当前Topic下设置Tag指定所有的订阅源 职位业务类
            if (sn == null)
            {
                // With keys (T,A,""), (T,A,"ui") and (T,B,"ui"), tag "ui" removes two keys, but
                // only (B,T) is returned because A keeps its default-tag handler.
                var removedKeys2 = _handlers.Keys.Where(k => k.Topic == topicStr && k.Tag == tag).ToList();
                var affectedSns = removedKeys2.Select(k => k.SN).Distinct().ToList();
                foreach (var k in removedKeys2)
                {
                    _handlers.TryRemove(k, out _);
                }
                foreach (var item in affectedSns)
                {
                    if (CountHandlersForSnAndTopic(topicStr, item) == 0)
                    {
                        unregisteredPairs.Add((item,topicStr));
                    }
                }
                return unregisteredPairs;
            }
            //有SN 没有标签: 当前Topic下设置SN指定所有的订阅源 设备业务类
            if (tag == null)
            {
                var keysToRemove = _handlers.Keys.Where(k => k.Topic == topicStr && k.SN == sn).ToList();
                // An early return when nothing matched keeps an SN that had no subscribers out of
                // the result.
                if (keysToRemove.Count == 0)
                {
                    return unregisteredPairs;
                }
                foreach (var k in keysToRemove)
                {
                    _handlers.TryRemove(k, out _);
                }
                if (CountHandlersForSnAndTopic(topicStr, sn) == 0)
                {
                    unregisteredPairs.Add((sn, topicStr));
                }

                return unregisteredPairs;
            }
                
            //有SN 有标签: 当前Topic下设置SN/Tag指定一个订阅源
            var key = new RegisterKey(topicStr, sn,tag);
            // A false TryRemove means no handler existed under this exact triple, so nothing is
            // reported.
            if (!_handlers.TryRemove(key, out _))
            {
                return unregisteredPairs;
            }
            // Other tags for the same SN and topic keep the pair subscribed; it is reported only
            // when none remain.
            if (CountHandlersForSnAndTopic(topicStr, sn) == 0)
            {
                unregisteredPairs.Add((sn, topicStr));
            }

            return unregisteredPairs;
        }

        /// <summary>
        /// 注册全局消息处理器（不带SN）
        /// </summary>
        public void RegisterGlobalHandler(MessageTopic messageTopic, MessageHandler handler)
        {
            var topicKey = messageTopic.ToString();
            // Assignment replaces any earlier global handler for the topic. The wrapper applies
            // the same empty-payload check and Post as per-SN handlers.
            _globalHandlers[topicKey] = (topic, sn, data) =>
            {
                if (data.Length == 0)
                {
                    NLogHelper.LogError(LogModuleType.Websocket, $"[WS] sn = {sn} Empty message payload topic = {topic}");
                    return;
                }
                UiDispatcherHelper.Post(() =>
                {
                    handler(topic, sn, data);
                });
            };
        }

        /// <summary>
        /// 分发消息到对应处理器
        /// </summary>
        public void DispatchMessage(string sn, string topic, ReadOnlyMemory<byte> data)
        {
            // The matching keys are copied into a list so the loop can't be disturbed by
            // concurrent registration changes. Note that the argument order here is (sn, topic),
            // while handlers receive (topic, sn).
            var keys = _handlers.Keys
                .Where(k => k.Topic == topic && k.SN == sn)
                .ToList();

            foreach (var key in keys)
            {
                // A key removed after the snapshot is skipped.
                if (_handlers.TryGetValue(key, out var handler))
                {
                    handler(topic, sn, data);
                }
            }

            // The global handler runs after the per-SN ones. The debug log fires only when the
            // topic has no global handler and no subscriber for this SN.
            if (_globalHandlers.TryGetValue(topic, out var globalHandler))
            {
                globalHandler(topic, sn, data);
            }
            else if (keys.Count == 0)
            {
                NLogHelper.LogDebug(
                    LogModuleType.Websocket, 
                    $"[WS] sn = {sn} 未注册的消息类型: {topic}"
                );
            }
        }
    }
}
