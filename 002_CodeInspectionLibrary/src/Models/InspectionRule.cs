namespace CodeInspection.Library.Models
{
    /// <summary>
    /// 常式檢查規則類別
    /// </summary>
    public class InspectionRule
    {
        /// <summary>
        /// 規則ID
        /// </summary>
        public string Id { get; set; } = string.Empty;

        /// <summary>
        /// 規則名稱
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// 規則說明
        /// </summary>
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// 規則正則表達式
        /// </summary>
        public string Pattern { get; set; } = string.Empty;

        /// <summary>
        /// 警告訊息
        /// </summary>
        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// 嚴重性 (Info, Warning, Error)
        /// </summary>
        public string Severity { get; set; } = "Error";

        /// <summary>
        /// 規則類型: Method, Namespace, Classname 等
        /// </summary>
        public string RuleType { get; set; } = "Method";
    }
} 
