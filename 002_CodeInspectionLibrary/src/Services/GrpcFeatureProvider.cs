namespace CodeInspection.Library.Services
{
    /// <summary>
    /// 提供 gRPC 功能是否啟用的資訊
    /// </summary>
    public static class GrpcFeatureProvider
    {
        /// <summary>
        /// gRPC 功能是否啟用
        /// </summary>
        public static bool IsGrpcEnabled => false;
    }
}
