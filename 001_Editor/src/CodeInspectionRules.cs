/*
 * Supplies the rules for the code inspection as a JSON array embedded in the class. GetRules
 * parses that text with Newtonsoft.Json into InspectionRule objects on every call, so each
 * inspection gets a new list and an edit to the array takes effect with no other change. Each rule
 * pairs a pattern with the message reported for a match and a RuleType label.
 */
using CodeInspection.Library.Models;
using System.Collections.Generic;
using Newtonsoft.Json;

public class CodeInspectionRules
{
    /// <summary>
    /// Inside this verbatim string "" is one quote character, and \\ reaches the JSON parser as an
    /// escape, so ""Thread\\.Sleep\\("" becomes the pattern Thread\.Sleep\( with a single backslash
    /// before the dot and the parenthesis. The // lines are JSON comments that Newtonsoft.Json
    /// skips, which keeps the directive entries at the end switched off; to enable one, the
    /// PlayerPrefs entry before it needs a trailing comma.
    /// </summary>
    private static string rulesJson = @"
    [
        // .Net Standard 2.1
        {
            ""Pattern"": ""Thread\\.Sleep\\("",
            ""Message"": ""禁止使用Thread.Sleep，請使用非阻塞延遲方法"",
            ""RuleType"": ""Method""
        },
        {
            ""Pattern"": ""using\\s+System\\.Reflection"",
            ""Message"": ""禁止直接使用System.Reflection命名空間，請使用安全的替代方案"",
            ""RuleType"": ""Namespace""
        },
        {
            ""Pattern"": ""using\\s+System\\.Runtime\\.InteropServices"",
            ""Message"": ""禁止直接使用System.Runtime.InteropServices命名空間，存在潛在安全風險"",
            ""RuleType"": ""Namespace""
        },
        {
            ""Pattern"": ""using\\s+System\\.IO"",
            ""Message"": ""禁止使用System.IO命名空間，請使用安全的替代方案"",
            ""RuleType"": ""Namespace""
        },
        {
            ""Pattern"": ""using\\s+System\\.Net"",
            ""Message"": ""禁止直接使用System.Net命名空間，請使用安全的替代方案"",
            ""RuleType"": ""Namespace""
        },
        {
            ""Pattern"": ""\\bSystem\\.(Reflection|Runtime\\.InteropServices|IO|Net)\\."",
            ""Message"": ""禁止以完整名稱使用System.Reflection、System.Runtime.InteropServices、System.IO或System.Net，請使用安全的替代方案"",
            ""RuleType"": ""Method""
        },
        // Unity
        {
            ""Pattern"": ""UnityWebRequest\\("",
            ""Message"": ""不允許使用UnityWebRequest建構函式"",
            ""RuleType"": ""Method""
        },
        {
            ""Pattern"": ""UnityWebRequest\\.Get\\("",
            ""Message"": ""不允許使用UnityWebRequest.Get靜態方法"",
            ""RuleType"": ""Method""
        },
        {
            ""Pattern"": ""UnityWebRequest\\.Post\\("",
            ""Message"": ""不允許使用UnityWebRequest.Post靜態方法"",
            ""RuleType"": ""Method""
        },
        {
            ""Pattern"": ""UnityWebRequest\\.Put\\("",
            ""Message"": ""不允許使用UnityWebRequest.Put靜態方法"",
            ""RuleType"": ""Method""
        },
        {
            ""Pattern"": ""Application\\.OpenURL\\("",
            ""Message"": ""禁用Application.OpenURL，存在潛在安全風險"",
            ""RuleType"": ""Method""
        },
        {
            ""Pattern"": ""^(\\s+|\\n)QualitySettings"",
            ""Message"": ""禁用QualitySettings"",
            ""RuleType"": ""Classname""
        },
        {
            ""Pattern"": ""using\\s+UnityEngine\\.SceneManagement"",
            ""Message"": ""禁止UnityEngine.SceneManagement命名空間"",
            ""RuleType"": ""Namespace""
        },
        {
            ""Pattern"": ""^(\\s+|\\n)SceneManager\\."",
            ""Message"": ""禁用SceneManager類別"",
            ""RuleType"": ""Classname""
        },
        {
            ""Pattern"": ""^(\\s+|\\n)Scene\\."",
            ""Message"": ""禁用Scene類別"",
            ""RuleType"": ""Classname""
        },
        {
            ""Pattern"": ""^(\\s+|\\n)PlayerPrefs\\."",
            ""Message"": ""禁用PlayerPrefs類別"",
            ""RuleType"": ""Classname""
        }
        // Others
        // {
        //     ""Pattern"": ""#if"",
        //     ""Message"": ""禁用巨集指令#if"",
        //     ""RuleType"": ""Method""
        // },
        // {
        //     ""Pattern"": ""#else"",
        //     ""Message"": ""禁用巨集指令#else"",
        //     ""RuleType"": ""Method""
        // },
        // {
        //     ""Pattern"": ""#elif"",
        //     ""Message"": ""禁用巨集指令#elif"",
        //     ""RuleType"": ""Method""
        // },
        // {
        //     ""Pattern"": ""#endif"",
        //     ""Message"": ""禁用巨集指令#endif"",
        //     ""RuleType"": ""Method""
        // },
        // {
        //     ""Pattern"": ""#define"",
        //     ""Message"": ""禁用巨集指令#define"",
        //     ""RuleType"": ""Method""
        // },
    ]";
    /// <summary>
    /// Patterns are written as regular expressions. The Namespace rules match by prefix, so using
    /// System.IO also catches System.IO.Compression and using System.Net catches System.Net.Http.
    /// The Classname rules need whitespace or a newline between ^ and the class name, so a use that
    /// follows other text on the line, such as an assignment, is not matched by them.
    /// </summary>
    public static List<InspectionRule> GetRules()
    {
        return ParseRulesFromJson(rulesJson);
    }

    /// <summary>
    /// Throws on malformed JSON; since GetRules is called inside RunInspection's try block, that
    /// error makes the inspection fail.
    /// </summary>
    private static List<InspectionRule> ParseRulesFromJson(string json)
    {
        return JsonConvert.DeserializeObject<List<InspectionRule>>(json);
    }
}
