namespace TelriDor.MiniAppService.Descriptor
{
    /// <summary>
    /// 服务生命周期
    /// </summary>
    public enum LifeStyle
    {
        Singleton
    }
}
