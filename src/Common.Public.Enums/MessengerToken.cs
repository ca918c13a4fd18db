namespace Common.Public.Enums
{
    /// <summary>
    /// Messenger 消息令牌
    /// </summary>
    public enum MessengerToken
    {
        /// <summary>
        /// 当前帧率变化
        /// </summary>
        CurrentFrameRate
    }
}
