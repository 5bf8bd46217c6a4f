using System.Collections.Generic;

namespace CodeInspection.Library.Models
{
    /// <summary>
    /// 檢查結果，包含檔案路徑和違規列表
    /// </summary>
    public class InspectionResult
    {
        /// <summary>
        /// 檔案路徑
        /// </summary>
        public string FilePath { get; set; } = string.Empty;

        /// <summary>
        /// 違規列表
        /// </summary>
        public List<Violation> Violations { get; set; } = new List<Violation>();

        /// <summary>
        /// 違規記錄
        /// </summary>
        public class Violation
        {
            /// <summary>
            /// 行號
            /// </summary>
            public int LineNumber { get; set; }

            /// <summary>
            /// 違規的規則
            /// </summary>
            public InspectionRule Rule { get; set; } = new InspectionRule();

            /// <summary>
            /// 該行內容
            /// </summary>
            public string LineContent { get; set; } = string.Empty;

            /// <summary>
            /// 違規訊息
            /// </summary>
            public string Message { get; set; } = string.Empty;
        }
    }
} 
