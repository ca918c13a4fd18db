namespace Singleton
{
    /// <summary>
    /// 服务基类：服务以单例方式提供
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class AbstractService<T> : NormalSingleton<T> where T : class, new()
    {
    }
}
