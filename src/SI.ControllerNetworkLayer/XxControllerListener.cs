/*
 * Keeps a WebSocket4Net connection open to port 19000 on the first selected device at
 * /api/v1/xcenter/ws and turns its JSON events into Messenger broadcasts. StartListener starts
 * StartListenerAsync on the thread pool. That method lets one attempt run at a time, and only
 * while disconnected. It drops any old socket, wires up the handlers, calls Open, then polls until
 * the socket is Open or 15 seconds pass. The socket events set the static ConnectionState and, on
 * close or failure, schedule a new attempt 5 seconds later unless CloseWebSocket is running.
 * Incoming messages are filtered by the host in deviceKey and sent on by data.eventType to the
 * frame-rate and port-link handlers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common.Log;
using Common.Params;
using Common.Public.Enums;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Singleton;
using SI.ControllerMode.Equipment;
using WebSocket4Net;

namespace SI.ControllerNetworkLayer
{
    public enum XxControllerConnectionState
    {
        Unknown,
        Connecting,           // 连接进行中
        Connected,           // 已确认连接（收到握手响应）
        Disconnecting,
        Disconnected,        // 没有连接
    }

    public class XxControllerListener
    {
        public static Uri serverUri;
        private WebSocket _webSocket;
        /// <summary>
        /// Used only in EventTriggers: a message whose deviceKey contains this text anywhere is
        /// accepted whatever device is selected.
        /// </summary>
        private readonly string ip = "127.0.0.1"; 
        private readonly int port = 19000; 
        /// <summary>
        /// Captured in the constructor; when set, every state change is marshalled onto that
        /// context.
        /// </summary>
        private SynchronizationContext _syncContext;
        /// <summary>
        /// True only while CloseWebSocket runs, so a Closed event raised during that close does not
        /// trigger the offline notice or a reconnect.
        /// </summary>
        private bool _toClose = false;
        /// <summary>
        /// Guarded by _lock; true while a connect attempt is in flight, so overlapping
        /// StartListener calls collapse into one.
        /// </summary>
        private bool _isReconnecting;
        private readonly object _lock = new object();
        public const string CURRENT_FRAMERATE_CHANGE = "currentFrameRateChange";
        public const string OUTPUT_PORTLINK_CHANGE = "outputPortLinkChange";
         

        /// <summary>
        /// Static, so all instances share one state.
        /// </summary>
        public static XxControllerConnectionState ConnectionState { get; private set; }
        
        public XxControllerListener()
        {
            _syncContext = SynchronizationContext.Current;
            ConnectionState = XxControllerConnectionState.Disconnected;
        }

        

        #region 连接管理
        /// <summary>
        /// 开始监听
        /// </summary>
        public void StartListener()
        {
            Task.Run(StartListenerAsync);    
        }
        /// <summary>
        /// 开启异步webSocket监听
        /// </summary>
        /// <returns></returns>
        public async Task StartListenerAsync()
        {
            lock (_lock)
            {
                // A call made while Connecting or Connected, or during another attempt, does
                // nothing; this early return skips the finally below, so the running attempt keeps
                // its flag.
                if (ConnectionState != XxControllerConnectionState.Disconnected || _isReconnecting)
                    return;
                _isReconnecting = true;
            }

            try
            {
                // Returns without scheduling a reconnect; StartListener must be called again once
                // a device is selected.
                if (!SelectedEquipmentManager.Instance.SelectedEquipmentList.Any())
                {
                    LogHelper.WriteLog(new MsgInfo() { Caption = "WebSocket启动监听：", Content = "无可用设备", ErrLevel = ErrLevel.Error });
                    return;
                }
                 
                LogHelper.WriteLog(new MsgInfo() { Caption = "WebSocket启动监听：", Content = "开始连接...", ErrLevel = ErrLevel.Info });
                string webSocketUrl = $"ws://{SelectedEquipmentManager.Instance.SelectedEquipmentList[0].IpAddress}:{port}/api/v1/xcenter/ws";

                serverUri = new Uri(webSocketUrl);
                 
                // The old socket is dropped first, so its late events fail the sender check in the
                // handlers.
                CloseWebSocket();

                _webSocket = new WebSocket(webSocketUrl);
                SetupEventHandlers();
                UpdateConnectionState(XxControllerConnectionState.Connecting);
                // 添加连接超时处理
                using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(15))) 
                    try
                    {
                        // Open does not wait for the handshake; WaitForState polls for the Opened
                        // state instead.
                        _webSocket.Open();

                        // 等待连接建立或超时
                        await WaitForState(WebSocketState.Open, TimeSpan.FromSeconds(15), cts.Token); // WebSocket4Net 不支持异步操作，直接等待
                        LogHelper.WriteLog(new MsgInfo() { Caption = "WebSocket启动监听：", Content = "连接成功", ErrLevel = ErrLevel.Info });
                        //设置为正常
                        lock (_lock)
                            _isReconnecting = false; 

                    }
                    catch (OperationCanceledException)
                    {
                        LogHelper.WriteLog(new MsgInfo() { Caption = "WebSocket启动监听：", Content = "连接超时", ErrLevel = ErrLevel.Error }); 
                        // Rethrown so the outer catch logs it, sets Disconnected and schedules a
                        // reconnect.
                        throw new TimeoutException("连接超时");
                    } 
                 
            }
            catch (Exception ex) 
            {
                LogHelper.WriteLog(new MsgInfo() { Caption = "WebSocket启动监听：", Content = $"连接失败: {ex.Message}", ErrLevel = ErrLevel.Error }); 
                UpdateConnectionState(XxControllerConnectionState.Disconnected);
                AttemptReconnect();
            }
            finally
            {
                lock (_lock)
                    _isReconnecting = false;
            }
        }

        private void SetupEventHandlers()
        {
            // Opened is the only place that sets Connected.
            _webSocket.Opened += (sender, e) => {

                LogHelper.WriteLog(new MsgInfo() { Caption = "WebSocket连接：", Content = "已打开连接", ErrLevel = ErrLevel.Info }); 
                UpdateConnectionState(XxControllerConnectionState.Connected);
            };

            _webSocket.Closed += (sender, e) => {
                // Once CloseWebSocket has replaced or nulled _webSocket, events from the old
                // instance are ignored.
                if (sender != _webSocket) return; // 已关闭替换的旧连接

                LogHelper.WriteLog(new MsgInfo() { Caption = "WebSocket连接：", Content = $"连接关闭: {e}", ErrLevel = ErrLevel.Error });

                HandleDisconnection(e.ToString());
            };

            _webSocket.Error += (sender, e) => {
                if (sender != _webSocket) return; // 已关闭替换的旧连接
                LogHelper.WriteLog(new MsgInfo() { Caption = "WebSocket错误：", Content = $"连接错误: {e.Exception.Message}", ErrLevel = ErrLevel.Error });
                HandleWebSocketError(e.Exception);
            };

            // Parse and handling errors are logged and swallowed, so a bad message never affects
            // the connection; bool.Parse, double.Parse and missing keys in the handlers end up
            // here.
            _webSocket.MessageReceived += (sender, e) =>
            {
                try
                {

                    var message = e.Message;
                    if (!string.IsNullOrEmpty(message))
                    {
                        // 处理接收到的消息
                        Console.WriteLine("Received: " + message);
                        // Throws for text that is not a JSON object, for example an array.
                        var jObject = JObject.Parse(message);
                        EventTriggers(jObject);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog(new MsgInfo() { Caption = "WebSocket消息处理：", Content = $"处理消息失败: {ex.Message}", ErrLevel = ErrLevel.Error });
                }
            };
        }

        /// <summary>
        /// Only InvalidOperationException and InvalidDataException tear the socket down and restart
        /// at once, with no 5-second delay; other errors are only logged here.
        /// </summary>
        private void HandleWebSocketError(Exception exception)
        {
            if (exception is System.Net.WebSockets.WebSocketException wsEx)
            {
                // 处理 WebSocket 异常
                LogHelper.WriteLog(new MsgInfo() { Caption = "WebSocket错误详情：", Content = $"错误代码: {wsEx}", ErrLevel = ErrLevel.Error });
            }
            if (exception is InvalidOperationException || exception is InvalidDataException)
            {
                CloseWebSocket();
                UpdateConnectionState(XxControllerConnectionState.Disconnected);
                // Works because the state was just set to Disconnected; if an attempt is already
                // in flight, the guard at the top of StartListenerAsync turns this into a no-op.
                StartListener();
            }
        }

        /// <summary>
        /// Marks the link as down; unless closing on purpose, it tells subscribers the sender card
        /// is offline and queues a reconnect.
        /// </summary>
        private void HandleDisconnection(string reason)
        {
            UpdateConnectionState(XxControllerConnectionState.Disconnected);
            //发送sender卡脱机状态
            if (!_toClose)
            {
                
                CoexSenderCardOfflineChange();
                AttemptReconnect();
            }
            else
            {
                LogHelper.WriteLog(nameof(XxControllerListener), "已强制断开连接", ErrLevel.Info);
            }

        }
        /// <summary>
        /// 尝试重新连接
        /// </summary>
        private void AttemptReconnect()
        {
            if (_toClose)
                return;
            // Fire-and-forget. Several queued reconnects merge into one attempt because
            // StartListenerAsync checks state and _isReconnecting.
            Task.Run(async () =>
            { 
                await Task.Delay(TimeSpan.FromSeconds(5));
                StartListener();
            }); 
        }
        /// <summary>
        /// 关闭当前 WebSocket 连接并清理所有相关资源
        /// </summary>
        private void CloseWebSocket()
        {
            // With no socket, _toClose is left untouched.
            if (_webSocket == null) return;
            _toClose = true;
            try
            {
                // 1. 尝试优雅关闭连接
                if (_webSocket.State == WebSocketState.Open)
                {
                    
                    // A socket that is not Open, such as one still connecting, is only disposed.
                    _webSocket.Close("正常关闭");
                }

                // 2. 释放资源
                _webSocket.Dispose();
            }
            catch (Exception ex)
            {
                // 记录关闭时发生的任何错误
                LogHelper.WriteLog(new MsgInfo() { Caption = "WebSocket关闭：", Content = $"关闭时出错: {ex.Message}", ErrLevel = ErrLevel.Error });
            }
            finally
            {
                // 3. 无论如何清除引用
                _webSocket = null;
                // Cleared so that later unexpected closes reconnect again.
                _toClose = false;
            }

        }

        /// <summary>
        /// Sets Disconnected after the close; any reconnect already queued by AttemptReconnect
        /// still runs.
        /// </summary>
        public void ForceDisconnect()
        {
            LogHelper.WriteLog(nameof(XxControllerListener), "强制断开连接", ErrLevel.Info);
            CloseWebSocket();
            UpdateConnectionState(XxControllerConnectionState.Disconnected);
        }
        

        /// <summary>
        /// Polls every 100 ms. When the timeout fires, Task.Delay throws TaskCanceledException, an
        /// OperationCanceledException, which StartListenerAsync catches. A socket that closes
        /// instead of opening keeps the loop waiting until the timeout. The loop also ends without
        /// error if _webSocket becomes null.
        /// </summary>
        private async Task WaitForState(WebSocketState targetState, TimeSpan timeout, CancellationToken cancellationToken)
        {
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                cts.CancelAfter(timeout);

                while (_webSocket != null && _webSocket.State != targetState)
                {
                    await Task.Delay(100, cts.Token);
                    if (cts.Token.IsCancellationRequested)
                        throw new OperationCanceledException($"未在指定时间内进入 {targetState} 状态");
                }
            }
        }

        #endregion

        private void UpdateConnectionState(XxControllerConnectionState state)
        {
            if (_syncContext != null)
            {
                // Send is synchronous, so the calling socket thread blocks until the context has
                // run the assignment.
                _syncContext.Send(_ => ConnectionState = state, null);
            }
            else
            {
                ConnectionState = state;
            }
        }
        #region 业务逻辑
        private void EventTriggers(JObject jObject)
        {
            if (jObject == null) return;
            // 是否过滤其他IP发来的消息
            var deviceKey = jObject.GetValue("deviceKey")?.ToString();
            var idx = deviceKey?.IndexOf(":") ?? -1;
            if (deviceKey == null || idx < 0 || deviceKey.Substring(0, idx) != SelectedEquipmentManager.Instance.SelectedEquipmentList?.ElementAtOrDefault(0)?.IpAddress && !deviceKey.Contains(ip)
               )
            {
                // 非选中设备IP发来的数据过滤
                return;
            }
            var jToken = jObject["data"];
            if (jToken is null) return;
            var eventType = jToken["eventType"]?.ToString();
            // Unknown event types are ignored.
            switch (eventType)
            {
                case CURRENT_FRAMERATE_CHANGE:
                    CurrentFrameRateChange(jObject);
                    break;

                case OUTPUT_PORTLINK_CHANGE:
                    OutputPortLinkChange(jObject);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 图像处理sender卡离线消息
        /// </summary> 
        private void CoexSenderCardOfflineChange()
        {
            // Same list-of-dictionaries shape and token as the port-link broadcast, so subscribers
            // handle both with one type.
            var dicS = new List<Dictionary<string, string>>
            {
                    new Dictionary<string, string>{
                        { "deviceType", "COEX_SenderCard"}
                    }
            };
            Messenger.Default.Send(dicS, "Notify.Device.LinkState");
        }


        /// <summary>
        /// 端口联通消息事件
        /// </summary>
        /// <param name="jObject"></param>
        private void OutputPortLinkChange(JObject jObject)
        {
            
            // 获取 eventData 字段
            var eventDataToken = jObject["data"]?["eventData"]?["portLinkState"];
            if (eventDataToken == null) return;
            var portLinkListStr = eventDataToken.ToString();
            // Every value is read as a string, which is why linkState goes through bool.Parse
            // below.
            var portLinkStates = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(portLinkListStr);
            if (portLinkStates == null || !portLinkStates.Any()) return;

            var linkStateKey = "linkState";
            var portKey = "port";


            // Entries without linkState are dropped before the all-up check.
            portLinkStates.RemoveAll(r => !r.Keys.Contains(linkStateKey));

            // Nothing is sent when every remaining link is up, and also when none remain, since
            // All on an empty list is true.
            if (portLinkStates.All(a => bool.Parse(a[linkStateKey]))) return;
            //过滤其他设备端口联通信息
            if (SelectedEquipmentManager.Instance.SelectedEquipmentList==null || !SelectedEquipmentManager.Instance.SelectedEquipmentList.Any()) return;
            var deviceIdList = SelectedEquipmentManager.Instance.SelectedEquipmentList.Select(s => s.OutputId.ToString());
            // Matches selected OutputIds against the port values. An entry without "port" throws
            // KeyNotFoundException when Any runs this lazy query.
            var dIdsList = deviceIdList.Intersect(portLinkStates.Select(s => s[portKey]));
            

            if (dIdsList == null || !dIdsList.Any()) return; ;
            // Sends the whole list, including up links and ports of unselected devices. For
            // example, [{"port":"1","linkState":"false"},{"port":"2","linkState":"true"}] with
            // OutputId 1 selected is sent as is.
            Messenger.Default.Send(portLinkStates, "Notify.Device.LinkState");
        }

        private void CurrentFrameRateChange(JObject jObject)
        {
            // 获取 eventData 字段
            var eventDataToken = jObject["data"]?["eventData"]?["currentFrameRateList"];
            if (eventDataToken == null) return;
            LogHelper.WriteLog("XxControllerListener.CurrentFrameRateChange", jObject.ToString(), ErrLevel.Info);
            var keyValuePairs = new List<KeyValuePair<string, string>>();
            // Flattens the nested JSON into key/value pairs, depth first.
            GetJsonKeyValue(eventDataToken.ToString(), ref keyValuePairs);
            var currentFrameRateKey = "currentFrameRate";
            // The key match is a case-insensitive substring test, and the first matching pair
            // wins. For example, [{"port":1,"currentFrameRate":59.94}] gives 59.94.
            if (keyValuePairs.Count > 0 && keyValuePairs.Exists(r => r.Key.ToLower().Contains(currentFrameRateKey.ToLower())))
            {
                var frameRateStr = keyValuePairs.Find(r => r.Key.ToLower().Contains(currentFrameRateKey.ToLower())).Value;
                UpdateFrameRate(double.Parse(frameRateStr));
            }

        }

        /// <summary>
        /// 获取json数据 键值对
        /// </summary>
        /// <param name="json"></param>
        /// <param name="strList"></param>
        private static void GetJsonKeyValue(string json, ref List<KeyValuePair<string, string>> strList)
        {
            var parsed = JsonConvert.DeserializeObject(json);
            // A single object is wrapped into a one-element array, so both shapes go through the
            // same loop.
            JArray objArray = parsed as JArray ?? new JArray(parsed);
            foreach (var item in objArray)
            {
                // The cast throws if an array element is not an object, such as a bare number in a
                // nested array.
                JObject jsonObj = (JObject)item;
                foreach (var items in jsonObj)
                {
                    if (items.Value.GetType() == typeof(JObject) || items.Value.GetType() == typeof(JArray))
                    {

                        // Nested values are re-serialised and recursed into, and their keys are
                        // flattened into the same list, so keys can repeat.
                        GetJsonKeyValue(items.Value.ToString(), ref strList);
                    }
                    else
                    {
                        KeyValuePair<string, string> keyValuePair = new KeyValuePair<string, string>(items.Key, items.Value.ToString());
                        strList.Add(keyValuePair);
                    }
                }
            }
        }

        /// <summary>
        /// 更新帧率
        /// </summary>
        /// <param name="frameRate"></param>
        private void UpdateFrameRate(double frameRate)
        {
            // Stored on the shared ConstValue singleton first, so later readers see the new rate,
            // then broadcast on the CurrentFrameRate token.
            ConstValue.Instance.CurrentFrame = frameRate;
            Messenger.Default.Send(ConstValue.Instance.CurrentFrame, MessengerToken.CurrentFrameRate); 
        }

        #endregion
    }

}
