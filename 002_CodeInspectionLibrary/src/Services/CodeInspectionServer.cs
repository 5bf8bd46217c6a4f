/*
 * Holds a host, a port and an in-process rule registry, and exposes start, stop and dispose calls
 * for a gRPC server. Start logs and rethrows NotSupportedException, StopAsync completes at once,
 * and Dispose blocks on StopAsync. TimeoutAfter races any task against a delay and raises
 * TimeoutException if the delay finishes first.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CodeInspection.Library.Models;
using CodeInspection.Library.Utils;

namespace CodeInspection.Library.Services
{
    /// <summary>
    /// 代碼檢查服務 gRPC 伺服器 (存根實現)
    /// </summary>
    public class CodeInspectionServer : IDisposable
    {
        private readonly string _host;
        private readonly int _port;
        /// <summary>
        /// Only the constructor assigns this field, and it sets it to false. So IsRunning reports
        /// false and the guard in Start does not return early.
        /// </summary>
        private bool _isRunning;

        // 實現服務邏輯的實例
        private readonly CodeInspectionServiceImpl _service;

        /// <summary>
        /// 初始化 CodeInspectionServer 的新實例
        /// </summary>
        public CodeInspectionServer(
            string host = "0.0.0.0",
            int port = 50051,
            List<InspectionRule> initialRules = null)
        {
            _host = host;
            _port = port;
            _isRunning = false;

            // 創建服務實現
            _service = new CodeInspectionServiceImpl();

            // 如果提供了初始規則，則註冊它們
            if (initialRules != null && initialRules.Count > 0)
            {
                _service.RegisterRulesDirectly(initialRules);
            }
        }

        /// <summary>
        /// 啟動 CodeInspection gRPC 服務器
        /// </summary>
        public void Start()
        {
            if (_isRunning)
            {
                return;
            }

            try
            {
                // The throw is caught only so that the failure is logged through Logger.Error. The
                // bare throw keeps the original stack trace for the caller.
                throw new NotSupportedException("gRPC functionality is not enabled in this build");
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to start CodeInspection gRPC server: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// 異步啟動 CodeInspection gRPC 服務器
        /// </summary>
        public Task StartAsync(CancellationToken cancellationToken = default)
        {
            // The exception from Start surfaces when the returned task is awaited. The token only
            // has an effect if it is cancelled before Start begins running.
            return Task.Run(() => Start(), cancellationToken);
        }

        /// <summary>
        /// 停止 CodeInspection gRPC 服務器
        /// </summary>
        public Task StopAsync(int shutdownTimeoutMs = 5000)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// 獲取伺服器是否正在運行
        /// </summary>
        public bool IsRunning => _isRunning;

        /// <summary>
        /// 獲取伺服器地址
        /// </summary>
        public string ServerAddress => $"{_host}:{_port}";

        /// <summary>
        /// 釋放資源
        /// </summary>
        public void Dispose()
        {
            StopAsync().Wait();
        }
    }

    internal static class TaskExtensions
    {
        public static async Task TimeoutAfter(this Task task, TimeSpan timeout)
        {

            using var timeoutCancellationTokenSource = new CancellationTokenSource();

            // On timeout the original task keeps running; it is not cancelled. Example: a 1500 ms
            // timeout produces a message saying 1.5 seconds.
            var completedTask = await Task.WhenAny(task, Task.Delay(timeout, timeoutCancellationTokenSource.Token));
            if (completedTask == task)
            {
                timeoutCancellationTokenSource.Cancel();
                // Awaiting the finished task rethrows its exception if it faulted.
                await task;  // Task completed within timeout.
            }
            else
            {
                throw new TimeoutException($"The operation timed out after {timeout.TotalSeconds} seconds");
            }
        }
    }
} 
