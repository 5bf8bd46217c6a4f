/*
 * Presents a client for a remote inspection service. With gRPC off, every request method throws
 * NotSupportedException and the availability probe reports false. The constructor itself throws,
 * so no instance can be created through it. Dispose only records that disposal happened.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CodeInspection.Library.Models;
using CodeInspection.Library.Utils;

namespace CodeInspection.Library.Services
{
    /// <summary>
    /// 代碼檢查 gRPC 客戶端
    /// </summary>
    public class CodeInspectionClient : IDisposable
    {
        /// <summary>
        /// 初始化 CodeInspectionClient
        /// </summary>
        /// <param name="host">服務端主機地址</param>
        /// <param name="port">服務端口</param>
        public CodeInspectionClient(string host, int port)
        {
            // Because this throws, host and port are never stored or used.
            throw new NotSupportedException("gRPC functionality is not enabled in this build");
        }

        /// <summary>
        /// 檢查服務是否可用
        /// </summary>
        /// <param name="timeoutMilliseconds">超時時間（毫秒）</param>
        /// <returns>如果服務可用且響應正常，則返回true</returns>
        public async Task<bool> IsServerAvailableAsync(int timeoutMilliseconds = 2000)
        {
            // 不支援返回false
            return await Task.FromResult(false);
        }

        /// <summary>
        /// 發送規則註冊請求
        /// </summary>
        public Task<object> RegisterRulesAsync(IEnumerable<InspectionRule> rules)
        {
            // The methods are not async, so callers get the exception at the call itself, not from
            // a returned task.
            throw new NotSupportedException("gRPC functionality is not enabled in this build");
        }

        /// <summary>
        /// 發送獲取規則請求
        /// </summary>
        public Task<object> GetRulesAsync()
        {
            // Same behaviour as RegisterRulesAsync: the exception is thrown before any task is
            // returned.
            throw new NotSupportedException("gRPC functionality is not enabled in this build");
        }

        /// <summary>
        /// 發送檢查代碼請求
        /// </summary>
        public Task<object> InspectContentAsync(string content, IEnumerable<string> ruleIds = null)
        {
            throw new NotSupportedException("gRPC functionality is not enabled in this build");
        }

        /// <summary>
        /// 檢查文件
        /// </summary>
        public Task<object> InspectFileAsync(string filePath, IEnumerable<string> ruleIds = null)
        {
            throw new NotSupportedException("gRPC functionality is not enabled in this build");
        }

        /// <summary>
        /// 釋放資源
        /// </summary>
        public void Dispose()
        {
            // Follows the standard dispose pattern: the shared cleanup runs with disposing set to
            // true, and then the runtime is told that no finalizer call is needed.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 釋放資源實現
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls return at once. Setting the flag is the only effect, since the class
            // holds no resources.
            if (_disposed) return;

            _disposed = true;
        }

        private bool _disposed = false;
    }
} 
