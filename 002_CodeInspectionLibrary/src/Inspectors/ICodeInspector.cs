using System.Collections.Generic;
using CodeInspection.Library.Models;

namespace CodeInspection.Library.Inspectors
{
    /// <summary>
    /// 代碼檢查器介面，InspectionService 透過它使用不同的檢查器
    /// </summary>
    public interface ICodeInspector
    {
        /// <summary>
        /// 檢查指定檔案
        /// </summary>
        InspectionResult InspectFile(string filePath, List<InspectionRule> rules);

        /// <summary>
        /// 檢查提供的內容
        /// </summary>
        InspectionResult InspectContent(string content, List<InspectionRule> rules);
    }
}
