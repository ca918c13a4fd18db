using System;
using Singleton;

namespace SI.ControllerMode.Event
{
    /// <summary>
    /// 事件类型
    /// </summary>
    public enum CustomEventEnum
    {
        /// <summary>
        /// 快速连接时已发现控制器
        /// </summary>
        QuickConnectControllerDiscovedComplete,

        /// <summary>
        /// 控制器和接收卡已添加
        /// </summary>
        EquipmentChanged
    }

    /// <summary>
    /// 事件
    /// </summary>
    public class CustomEvent
    {
        public CustomEventEnum EventType { get; set; }
    }

    /// <summary>
    /// 事件中心：TriggerEvent 通知所有注册的处理者
    /// </summary>
    public class CustomEventCenter : NormalSingleton<CustomEventCenter>
    {
        /// <summary>
        /// 注册处理者
        /// </summary>
        public event Action<CustomEvent> EventTriggered;

        public void TriggerEvent(CustomEvent customEvent)
        {
            EventTriggered?.Invoke(customEvent);
        }
    }
}
