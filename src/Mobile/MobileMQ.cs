using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Configuration;
using System.Threading.Tasks;
using System.Threading;
using WebSocketSharp;
using Newtonsoft.Json;

namespace Branebex.Common.Mobile
{
    /// <summary>
    /// 消息类实体
    /// </summary>
    public class MessageBody
    {
        /// <summary>
        /// 消息类型
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// 信息唯一标识KEY
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// 消息
        /// </summary>
        public string Message { get; set; }
    }

    /// <summary>
    /// 手机消息队列（采用WebSocket协议）
    /// </summary>
    public static class MobileMQ
    {
        private const string CONFIG_HEARTBEAT_INTERVAL_NAME = "MobileMQ_Heartbeat_Interval";

        /// <summary>
        /// Shared by the heartbeat loop and by callers on other threads; Regist changes the
        /// MQAddress of an existing key in place.
        /// </summary>
        private static ConcurrentDictionary<string, MQAddress> _ipPool = new ConcurrentDictionary<string, MQAddress>();

        /// <summary>
        /// 消息发送类型
        /// </summary>
        private enum SendType
        {
            HeartBeat,
            Message
        }

        #region Tool
        class MQAddress
        {
            internal string IPAddress { get; set; }
            internal int Port { get; set; }
        }

        private static void OnInit()
        {
            int hbInterval;
            try
            {
                // Convert.ToInt32 turns a missing setting (null) into 0 and throws FormatException
                // on non-numeric text; both cases, like any negative value, end at the 120000 ms
                // (two-minute) default.
                hbInterval = Convert.ToInt32(ConfigurationManager.AppSettings[CONFIG_HEARTBEAT_INTERVAL_NAME]);
            }
            catch
            {
                hbInterval = 2 * 60 * 1000;
            }
            if (hbInterval <= 0) hbInterval = 2 * 60 * 1000;

            // The registry is rechecked only after each sleep, so after the last Remove the loop
            // exits up to one interval later.
            while (_ipPool.Count > 0)
            {
                Thread.Sleep(hbInterval);
                HeartBeat();
            }
        }
        #endregion
        /// <summary>
        /// 注册移动终端的IP
        /// </summary>
        /// <param name="key">信息唯一标识KEY</param>
        /// <param name="ip">IP</param>
        /// <param name="port">Port</param>
        public static void Regist(string key, string ip, int port)
        {
            if (!_ipPool.ContainsKey(key))
            {
                _ipPool.TryAdd(key, new MQAddress()
                {
                    IPAddress = ip,
                    Port = port
                });

                // Count is read right after this add; only an add that leaves exactly one entry
                // starts a loop, which assumes the previous loop exited when the registry emptied.
                if (_ipPool.Count == 1)
                {
                    Task.Factory.StartNew(OnInit);
                }
            }
            else
            {
                // Changing the existing MQAddress keeps the same object, so a snapshot already
                // taken by sendMessage sees the new address.
                _ipPool[key].IPAddress = ip;
                _ipPool[key].Port = port;
            }
        }

        /// <summary>
        /// 移除移动终端IP
        /// </summary>
        /// <param name="key">信息唯一标识KEY</param>
        public static void Remove(string key)
        {
            _ipPool.TryRemove(key, out _);
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="keys">消息对象数组 即KEY</param>
        /// <param name="message">消息内容</param>
        public static void SendMessage(string[] keys, MessageBody message)
        {
            // Only entries whose key appears in keys are targeted; keys that are not in the
            // registry are ignored.
            sendMessage(SendType.Message, message, x => keys.Contains(x.Key));
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="message">消息内容</param>
        public static void SendMessage(MessageBody message)
        {
            sendMessage(SendType.Message, message);
        }


        

        /// <summary>
        /// 消息发送
        /// </summary>
        /// <param name="sendType">发送类型 心跳包或者信息</param>
        /// <param name="message">消息实体</param>
        /// <param name="predicate">指定发送对象的判断条件</param>
        private static void sendMessage(SendType sendType, MessageBody message = null, Func<KeyValuePair<string, MQAddress>, bool> predicate = null)
        {
            List<KeyValuePair<string, MQAddress>> ipPool;
            if (predicate == null)
            {
                // ToList takes a snapshot of the registry, so Remove can run while the loop below
                // is iterating.
                ipPool = _ipPool.ToList();
            }
            else
            {
                ipPool = _ipPool.Where(predicate).ToList();
            }
            ipPool.ForEach(x =>
            {
                var socket = new WebSocket(string.Format("ws://{0}:{1}", x.Value.IPAddress, x.Value.Port));
                socket.Connect();
                if (sendType == SendType.HeartBeat)
                {
                    // A failed ping removes the endpoint from the registry; the socket is closed
                    // in both cases.
                    if (!socket.Ping())
                    {
                        Remove(x.Key);
                    }
                    socket.Close();
                }
                else
                {
                    if (message != null)
                    {
                        var data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message));
                        // The send is asynchronous and the socket is closed from its completion
                        // callback, so this loop does not wait for delivery.
                        socket.SendAsync(data, res =>
                        {
                            socket.Close();
                        });
                    }
                }
            });
        }

        /// <summary>
        /// 发送心跳包
        /// </summary>
        private static void HeartBeat()
        {
            // Runs the full-pool heartbeat once for each entry in the snapshot, so with three
            // registered endpoints each one is pinged three times per cycle.
            _ipPool.ToList().ForEach(x => {
                sendMessage(SendType.HeartBeat);
            });
        }
    }
}
