/*
 * Keeps an ordered, in-memory list of rules keyed by Id. Registration is an upsert, and reads
 * return copies. GetApplicableRules selects a subset by Id, and the class also holds an
 * InspectionService instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CodeInspection.Library.Models;
using CodeInspection.Library.Utils;

namespace CodeInspection.Library.Services
{
    /// <summary>
    /// 代碼檢查 gRPC 服務的實現類
    /// </summary>
    public class CodeInspectionServiceImpl
    {
        private readonly InspectionService _inspectionService;
        private readonly List<InspectionRule> _registeredRules;

        /// <summary>
        /// 默認構造函數
        /// </summary>
        public CodeInspectionServiceImpl()
        {
            _inspectionService = new InspectionService();
            _registeredRules = new List<InspectionRule>();
        }

        /// <summary>
        /// 使用指定的檢查服務初始化
        /// </summary>
        /// <param name="inspectionService">檢查服務實例</param>
        /// <param name="initialRules">預設規則列表</param>
        public CodeInspectionServiceImpl(InspectionService inspectionService, List<InspectionRule> initialRules = null)
        {
            _inspectionService = inspectionService ?? throw new ArgumentNullException(nameof(inspectionService));
            // The given list is stored by reference, so later changes the caller makes to it show
            // up in the registry, and the other way round.
            _registeredRules = initialRules ?? new List<InspectionRule>();
        }

        /// <summary>
        /// 獲取適用的檢查規則
        /// </summary>
        private List<InspectionRule> GetApplicableRules(IEnumerable<string> ruleIds)
        {
            // A null or empty Id list means every registered rule applies. Otherwise only rules
            // whose Id appears in the list are returned, in registration order, and Ids with no
            // matching rule are ignored.
            if (ruleIds == null || ruleIds.Count() == 0)
            {
                return _registeredRules.ToList();
            }

            return _registeredRules.Where(rule => ruleIds.Contains(rule.Id)).ToList();
        }

        /// <summary>
        /// 直接註冊規則 (不通過 gRPC)
        /// </summary>
        /// <param name="rules">規則列表</param>
        /// <returns>已註冊規則ID列表</returns>
        public List<string> RegisterRulesDirectly(IEnumerable<InspectionRule> rules)
        {
            var ruleIds = new List<string>();

            foreach (var rule in rules)
            {
                // 檢查是否已經存在相同ID的規則
                var existingRuleIndex = _registeredRules.FindIndex(r => r.Id == rule.Id);
                // A rule with a matching Id is replaced in place and keeps its position. Example:
                // registry [A, B] with input [B2, C] becomes [A, B2, C], and the Ids of B2 and C
                // are returned. If the input repeats an Id, the later rule wins, but that Id is
                // returned twice.
                if (existingRuleIndex >= 0)
                {
                    // 如果存在，替換掉舊規則
                    _registeredRules[existingRuleIndex] = rule;
                }
                else
                {
                    // 添加到註冊規則列表
                    _registeredRules.Add(rule);
                }

                // 將註冊的規則ID添加到返回列表
                ruleIds.Add(rule.Id);
            }

            return ruleIds;
        }

        /// <summary>
        /// 獲取所有已註冊的規則 (直接訪問方式)
        /// </summary>
        /// <returns>已註冊規則列表</returns>
        public List<InspectionRule> GetRegisteredRules()
        {
            // A new list is returned, so callers cannot reorder or resize the registry, but the
            // rule objects themselves are shared.
            return _registeredRules.ToList();
        }
    }
} 
