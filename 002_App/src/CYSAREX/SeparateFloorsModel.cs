/*
 * Holds the data of a floor-splitting run: options with defaults, one report row per created or
 * flagged slab, a result that counts and lists those rows, and a static store that keeps the last
 * result in memory for later display. The result's constructor creates both lists and stamps the
 * current time, so a new result is ready to fill at once. SeparateFloorsReportManager keeps only a
 * reference, so later changes to a stored result remain visible through it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Autodesk.Revit.DB;

namespace CYSAREX
{
    /// <summary>
    /// 智能拆分楼板参数配置
    /// </summary>
    public class SeparateFloorsOptions
    {
        /// <summary>执行选择作用域</summary>
        public SelectionScope Scope { get; set; }

        /// <summary>是否删除原始楼板</summary>
        public bool DeleteOriginalElements { get; set; }

        /// <summary>是否刷新梁板自动接合</summary>
        public bool AutoJoinWithFraming { get; set; }

        /// <summary>是否为新生成楼板自动赋值编号</summary>
        public bool AutoAssignMark { get; set; }

        /// <summary>编号前缀</summary>
        public string MarkPrefix { get; set; }

        /// <summary>默认编号起始值</summary>
        public int MarkStartNumber { get; set; }

        /// <summary>
        /// Defaults: active-view scope, originals deleted, joins with framing refreshed, and marks
        /// assigned from 1 with an empty prefix.
        /// </summary>
        public SeparateFloorsOptions()
        {
            Scope = SelectionScope.ActiveView;
            DeleteOriginalElements = true;
            AutoJoinWithFraming = true;
            AutoAssignMark = true;
            MarkPrefix = "";
            MarkStartNumber = 1;
        }
    }

    /// <summary>
    /// 单个生成楼板方块的结果/预警项（可绑定到 WPF UI）
    /// </summary>
    public class FloorItemReport : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>序列索引 (如 1, 2, 3...)</summary>
        public int Index { get; set; }

        /// <summary>Revit 楼板ID文本</summary>
        public string ElementIdText { get; set; }

        /// <summary>Revit 楼板 ID 整数值（用于跳转与选择过滤）</summary>
        public long ElementIdVal { get; set; }

        /// <summary>Revit 楼板 Mark 编号</summary>
        public string MarkName { get; set; }

        /// <summary>Revit 楼板类别名称</summary>
        public string CategoryName { get; set; }

        /// <summary>Revit 楼板 类型/族名称</summary>
        public string FloorTypeName { get; set; }

        /// <summary>Revit 楼板所在参考标高名称</summary>
        public string LevelName { get; set; }

        /// <summary>Revit 楼板面积 (单位: 平方米)</summary>
        public double AreaSqM { get; set; }

        /// <summary>UI 展示用的字符串面积 (如 82.26m²)</summary>
        public string AreaDisplay => $"{AreaSqM:F2}m²";

        /// <summary>结果处理状态</summary>
        public string Status { get; set; }

        /// <summary>是否解析并生成成功（用于 UI 颜色高亮区分）</summary>
        public bool IsSuccess { get; set; }

        /// <summary>楼板点击跳转的原点或中心坐标</summary>
        public XYZ Coordinate { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the named property; nothing happens when there are no
        /// subscribers.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// 批量智能拆分处理结果统计对象
    /// </summary>
    public class SeparateFloorsResult
    {
        /// <summary>被处理的原始楼板数</summary>
        public int SlabsProcessedCount { get; set; }
        
        /// <summary>成功新建的独立楼板总块数</summary>
        public int SlabsCreatedCount { get; set; }
        
        /// <summary>成功从文档删除的原始楼板数</summary>
        public int SlabsDeletedCount { get; set; }
        
        /// <summary>分割预警数量（等于UnsplitReports的项总数）</summary>
        public int SlabsUnsplitCount => UnsplitReports.Count;
        
        /// <summary>合计拆分楼板总面积 (单位: 平方米)</summary>
        public double TotalAreaSqM { get; set; }

        /// <summary>被成功拆分并生成的楼板列表详情</summary>
        public List<FloorItemReport> CreatedReports { get; set; }
        
        /// <summary>产生预警的楼板列表详情</summary>
        public List<FloorItemReport> UnsplitReports { get; set; }

        /// <summary>WPF UI 绑定别名，映射到 UnsplitReports</summary>
        public List<FloorItemReport> WarningReports 
        { 
            // Getter and setter share the UnsplitReports reference. Items added under either name
            // therefore appear under both and in SlabsUnsplitCount.
            get => UnsplitReports; 
            set => UnsplitReports = value; 
        }

        /// <summary>本次执行时间（记录最近一次生成报告的精确时间）</summary>
        public DateTime? ExecutionTimestamp { get; set; }

        /// <summary>格式化的执行时间文本（如 "2026/5/28 14:03:40"）</summary>
        public string FormattedTimestamp => ExecutionTimestamp.HasValue 
            ? ExecutionTimestamp.Value.ToString("yyyy/M/d HH:mm:ss") 
            : "未知";

        public SeparateFloorsResult()
        {
            // Both lists start empty rather than null, so counts and bindings work before any item
            // is added.
            CreatedReports = new List<FloorItemReport>();
            UnsplitReports = new List<FloorItemReport>();
            // Stamped at construction, so FormattedTimestamp shows the creation time unless it is
            // overwritten.
            ExecutionTimestamp = DateTime.Now;
        }
    }

    /// <summary>
    /// 报告浏览器的内存状态管理中心 (静态持久化)
    /// </summary>
    public static class SeparateFloorsReportManager
    {
        /// <summary>
        /// Kept in memory for the session only; nothing here writes it to the document or to disk.
        /// </summary>
        private static SeparateFloorsResult _lastResult;

        /// <summary>
        /// 获取或设置最近一次执行拆分后的结果报告
        /// </summary>
        public static SeparateFloorsResult LastResult
        {
            get => _lastResult;
            set => _lastResult = value;
        }

        /// <summary>
        /// 获取最近一次报告的生成时间（无报告时返回 null）
        /// </summary>
        public static DateTime? LastExecutionTime => _lastResult?.ExecutionTimestamp;

        /// <summary>
        /// 手动存储一份拆分记录（自动附带当前时间戳）
        /// </summary>
        public static void SetLastResult(SeparateFloorsResult result)
        {
            // A null result is ignored; clearing goes through ClearLastResult or the LastResult
            // setter.
            if (result != null)
            {
                // Fills in only a missing timestamp. Results built by the constructor already
                // carry their creation time, and an existing time is kept.
                if (!result.ExecutionTimestamp.HasValue)
                {
                    result.ExecutionTimestamp = DateTime.Now;
                }
                // Stores the reference, not a copy.
                _lastResult = result;
            }
        }

        /// <summary>
        /// 清除记录
        /// </summary>
        public static void ClearLastResult() => _lastResult = null;

        /// <summary>
        /// 检查是否有存储记录
        /// </summary>
        public static bool HasReport => _lastResult != null && 
                                       ((_lastResult.CreatedReports != null && _lastResult.CreatedReports.Count > 0) || 
                                        (_lastResult.UnsplitReports != null && _lastResult.UnsplitReports.Count > 0));
    }
}
